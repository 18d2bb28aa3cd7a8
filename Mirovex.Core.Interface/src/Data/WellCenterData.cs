/*
 * Holds one calibrated well center as a serializable data contract: X, Y and Z coordinates, a
 * Dtheta value, and a row and column index.
 */
using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Calibration data required to make
    /// shots on a particular rack
    /// </summary>
    [Serializable]
    [DataContract]
    public class WellCenterData
    {
        [DataMember]
        public double XCenter { get; set; }

        [DataMember]
        public double YCenter { get; set; }

        [DataMember]
        public double ZCenter { get; set; }

        [DataMember]
        public double Dtheta { get; set; }

        [DataMember]
        public int Row { get; set; }

        [DataMember]
        public int Col { get; set; }

        public WellCenterData()
        {
        }

        /// <summary>
        /// Z and Dtheta keep their default of 0. Row and Col are set to 0 explicitly, the same as
        /// what the parameterless constructor leaves.
        /// </summary>
        public WellCenterData(double xCenter, double yCenter)
        {
            XCenter = xCenter;
            YCenter = yCenter;
            Row = 0;
            Col = 0;
        }
    }
}
