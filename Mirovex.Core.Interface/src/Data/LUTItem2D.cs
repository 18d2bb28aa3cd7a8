/*
 * Serializable point that LUT2D stores in its Lut list: X and Y become the two lookup keys and Z
 * the value. CreateTransposedLUT builds these points with Y and Z swapped. The three-argument
 * constructor chains to the zeroing one before assigning.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class LUTItem2D : CalibrationParameterBase
    {
        [DataMember]
        [XmlAttribute("X")]
        public double X { get; set; }

        [DataMember]
        [XmlAttribute("Y")]
        public double Y { get; set; }

        [DataMember]
        [XmlAttribute("Z")]
        public double Z { get; set; }

        public LUTItem2D()
        {
            X = 0;
            Y = 0;
            Z = 0;
        }

        public LUTItem2D(double x, double y, double z)
            :this()
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
