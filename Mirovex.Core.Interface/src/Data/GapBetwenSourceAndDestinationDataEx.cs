/*
 * Serializable data contract holding two public double fields, with no logic, defaults or range
 * checks.
 */
using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class GapBetwenSourceAndDestinationDataEx
    {
        [DataMember]
        public double currentGap;
        [DataMember]
        public double plateOriginNewDzForRefGap;
    }
}
