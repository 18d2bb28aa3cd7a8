/*
 * Wraps a System.Drawing.Color as an ARGB integer so that XML and data contract serialization can
 * store it. Color is computed from ColorARGB and is never serialized itself. Implicit conversions
 * let it stand in for Color in either direction.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class XMLColor
    {
        /// <summary>
        /// Defaults to black.
        /// </summary>
        public XMLColor()
        {
            Color = Color.Black;
        }


        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public Color Color
        {
            get
            {
                // FromArgb yields an unnamed color, so a stored Color.Black comes back with the
                // same ARGB value but no known-color name.
                Color c = Color.FromArgb(ColorARGB);
                return c;
            }
            set
            {
                ColorARGB = value.ToArgb();
            }
        }

        [DataMember]
        [XmlElement("ColorARGB")]
        [System.ComponentModel.Browsable(true)]
        public Int32 ColorARGB
        {
            get;
            set;
        }

        public Color ToColor()
        {
            return Color;
        }

        public void FromColor( Color c)
        {
            Color = c;
        }

        /// <summary>
        /// Converting a null XMLColor throws, because ToColor is called on it.
        /// </summary>
        public static implicit operator System.Drawing.Color(Mirovex.Core.Interface.Data.XMLColor x)
        {
            return x.ToColor();
        }

        public static implicit operator XMLColor(System.Drawing.Color c)
        {
            XMLColor x= new XMLColor();
            x.Color = c;
            return x;
        }
    }
}
