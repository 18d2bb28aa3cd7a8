#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace Mirovex.Core.Interface.Data
{
    #region CalculateDestinationWell class

    /// <summary>
    /// Calculate Destination Well
    /// </summary>
    [Serializable]
    [DataContract]
    public class CalculateDestinationWell
    {
        #region CalculateDestinationWell members
        /// <summary>
        /// The Calculated X Location for Destination Plate in mm
        /// </summary>
        [DataMember]
        public double dXmm;
        /// <summary>
        /// The Calculated Y Location for Destination Plate in mm
        /// </summary>
        [DataMember]
        public double dYmm;
        #endregion


        #region public Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public CalculateDestinationWell()
        {
        }
        #endregion
    }
    #endregion
}
