/*
 * Serializable lookup-table point carrying an order number and X, Y and Z coordinates, all zero by
 * default. Because each DefaultValue is zero, XmlSerializer omits attributes equal to zero, and
 * the constructor's zeros restore those same values when the XML is read back.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Look up table item
    /// </summary>
    [Serializable]
    [DataContract]
    public class LUTItem : CalibrationParameterBase
    {
        [DataMember]
        [XmlAttribute("Order")]
        [DefaultValue(0)]
        public int Order{ get; set; }

        [DataMember]
        [XmlAttribute("X")]
        [DefaultValue(0)]
        public double X { get; set; }

        [DataMember]
        [XmlAttribute("Y")]
        [DefaultValue(0)]
        public double Y { get; set; }

        [DataMember]
        [XmlAttribute("Z")]
        [DefaultValue(0)]
        public double Z { get; set; }

        public LUTItem()
        {
            Order = 0;
            X = 0;
            Y = 0;
            Z = 0;
        }
    }
}
