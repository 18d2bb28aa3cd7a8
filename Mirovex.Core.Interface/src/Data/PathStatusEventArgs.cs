/*
 * Serializable event data reporting a path's name, completion flag and error message. The
 * parameterless constructor sets both strings to empty, while the two-argument one stores them as
 * passed, null included. Neither constructor sets PathComplete, so it stays false.
 */
using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class PathStatusEventArgs : EventArgs
    {
        [DataMember]
        public String PathName { get; set; }
        [DataMember]
        public Boolean PathComplete { get; set; }
        [DataMember]
        public String ErrorMessage { get; set; }

        public PathStatusEventArgs()
        {
            PathName = String.Empty;
            ErrorMessage = String.Empty;
        }

        public PathStatusEventArgs(String pathName, String error)
        {
            PathName = pathName;
            ErrorMessage = error;
        }
    }
}
