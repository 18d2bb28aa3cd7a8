/*
 * Returns the available field options for a script object's named method.
 */
using System.Collections.Generic;

namespace Mirovex.Core.Interface.Data
{
    public interface IScriptFieldBrowserClient
    {
        List<string> GetCoreScriptFieldOptions(object scriptObject, string methodName);
    }
}
