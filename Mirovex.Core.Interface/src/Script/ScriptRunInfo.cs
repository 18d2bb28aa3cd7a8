using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mirovex.Core.IScript
{
    /// <summary>
    /// Outcome of one script run: the script's name and the compile or run errors it gave.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScriptRunInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<string> Errors { get; set; }

        public ScriptRunInfo()
        {
            Errors = new List<string>();
        }
    }

    public class ScriptRunInfoArgs : EventArgs
    {
        public ScriptRunInfo Info { get; set; }
    }
}
