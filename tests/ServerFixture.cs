using System;
using System.IO;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Server;

namespace Mirovex.Tests
{
    /// <summary>
    /// The program's own start (CoreServer's Program.Start) on a copy of the shipped configuration,
    /// with Simulation on; Call runs a command through its dispatch as a client's command would.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mirovex-" + Guid.NewGuid().ToString("N"));
        public readonly Program Server = new Program();
        public readonly int Port;

        public ServerFixture()
        {
            string config = Path.Combine(Folder, "Config");
            Directory.CreateDirectory(config);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config")))
            {
                File.Copy(file, Path.Combine(config, Path.GetFileName(file)));
            }
            Port = Server.Start(config, Path.Combine(Folder, "Logs"), true, "127.0.0.1", 0);
        }

        /// <summary>
        /// Runs one command; an error result is thrown as the CoreException it carries.
        /// </summary>
        public object Call(string command, params object[] args)
        {
            CmdResult result = Server.Commands.Execute(new CmdObject(command, args));
            if (result.CommandResponse is Alert alert)
            {
                throw alert.GetCoreException();
            }
            return result.CommandResponse;
        }

        public void Dispose()
        {
            Server.Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
