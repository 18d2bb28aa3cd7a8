/*
 * Serializable one-dimensional lookup point that pairs an X with a Y, each written as an XML
 * attribute. The two-argument constructor chains to the default one, which zeroes both, before
 * assigning them.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class LUTItem1D : CalibrationParameterBase
    {
        [DataMember]
        [XmlAttribute("X")]
        public double X { get; set; }

        [DataMember]
        [XmlAttribute("Y")]
        public double Y { get; set; }

        public LUTItem1D()
        {
            X = 0;
            Y = 0;
        }

        public LUTItem1D(double x, double y)
            :this()
        {
            X = x;
            Y = y;
        }
    }
}
