using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Calibrated XY location information for 
    /// a given source plate.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class WellCenterDataEx
    {
        /// <summary>
        /// Calibration result; when error is set, the other fields may not be populated.
        /// </summary>
        [DataMember]
        public WellCenterData wellCenterData;

        [DataMember]
        public string error;

        /// <summary>Location of the Rows.</summary>
        [DataMember]
        public List<double> rowData;

        /// <summary>Location of the Cols.</summary>
        [DataMember]
        public List<double> colData;

        /// <summary>XY location of each well.</summary>
        [DataMember]
        public List<double> rowLocations;

        /// <summary>XY location of each well.</summary>
        [DataMember]
        public List<double> colLocations;

        /// <summary>
        /// Leaves every field null; readers must check before using them.
        /// </summary>
        public WellCenterDataEx()
        {
        }
    }
}
