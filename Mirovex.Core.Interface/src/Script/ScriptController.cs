using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using Mirovex.Core.IScript;

namespace Mirovex.Core.Script
{
    /// <summary>
    /// Compiles C# script source and runs it.
    /// </summary>
    public class ScriptController
    {
        /// <summary>
        /// Compiles code, then calls the static Main of the class named className with arguments
        /// (one element per parameter of Main). Compile errors and the exception a run throws go
        /// into the returned Errors.
        /// </summary>
        public ScriptRunInfo RunScript(string className, string code, object[] arguments, bool generateInMemory, string[] references)
        {
            ScriptRunInfo sri = new ScriptRunInfo { Name = className };
            CompilerParameters parameters = new CompilerParameters { GenerateInMemory = generateInMemory };
            parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", typeof(ScriptController).Assembly.Location });
            if (references != null)
            {
                parameters.ReferencedAssemblies.AddRange(references);
            }
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, code);
                sri.Errors.AddRange(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
                if (sri.Errors.Count > 0)
                {
                    return sri;
                }
                Type type = results.CompiledAssembly.GetTypes().FirstOrDefault(t => t.Name == className);
                MethodInfo main = type == null ? null : type.GetMethod("Main", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (main == null)
                {
                    sri.Errors.Add(String.Format("No static Main in class {0}", className));
                    return sri;
                }
                try
                {
                    main.Invoke(null, arguments);
                }
                catch (TargetInvocationException e)
                {
                    sri.Errors.Add(e.InnerException.ToString());
                }
            }
            return sri;
        }
    }
}
