/*
 * Serializable data contract holding a success flag, one double and two double lists; the lists
 * stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class FindAutoLevelDataEx
    {
        [DataMember]
        public bool succeed;
        [DataMember]
        public double newDtheta;
        [DataMember]
        public List<double> oldToF;
        [DataMember]
        public List<double> newToF;
    }
}
