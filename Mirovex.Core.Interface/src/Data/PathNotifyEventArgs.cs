/*
 * Serializable event data carrying a notification text together with the axis and teach point it
 * concerns; all three strings start out null.
 */
using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class PathNotifyEventArgs : EventArgs
    {
        [DataMember]
        public String NotifyString { get; set; }
        [DataMember]
        public String AxisName { get; set; }
        [DataMember]
        public String TeachPoint { get; set; }

        public PathNotifyEventArgs()
        {
        }
    }
}
