/*
 * Holds the power LED settings as plain data classes that can be written both by DataContract
 * serializers and by XmlSerializer, and shown in a property grid through the Browsable and
 * Description attributes. PowerLedScene names one PowerLedConfig, which holds one
 * PowerLedColorConfig for each of the red, green and blue channels. Every constructor fills in
 * defaults, so a new scene starts with all three channels Off, a 2000 ms cycle and 25 %
 * brightness. ToString returns Name so lists and grids show the scene or channel name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable()]
    [DataContract]
    public class PowerLedColorConfig
    {
        [DataMember]
        [XmlElement("Name")]
        [Browsable(true)]
        [Description("Name of the color")]
        public string Name { get; set; }        

        [DataMember]
        [XmlElement("Mode")]
        [Browsable(true)]
        [Description("Mode of the color")]
        public PowerLedColorMode Mode { get; set; }

        [DataMember]
        [XmlElement("CycleTimeMs")]
        [Browsable(true)]
        [Description("Length length of a ramp or blink cycle in milliseconds")]
        public UInt32 CycleTimeMs { get; set; }
        
        /// <summary>
        /// The setter accepts any UInt32; the 0 to 100 range comes only from the description text.
        /// </summary>
        [DataMember]
        [XmlElement("MaxPercent")]
        [Browsable(true)]
        [Description("Maximum illumination expressed as an integer from 0 to 100")]
        public UInt32 MaxPercent { get; set; }

        [DataContract]
        public enum PowerLedColorMode
        {
            [EnumMember]
            [Browsable(true)]
            On = 0,
            [EnumMember]
            [Browsable(true)]
            Off = 1,            
            [EnumMember]
            [Browsable(true)]
            Blink = 2,
            [EnumMember]
            [Browsable(true)]
            Ramp = 3,
            /// <summary>
            /// Fade shares the value 2 with Blink and Hue shares 3 with Ramp, so at runtime the two
            /// names in each pair cannot be told apart, and ToString may return either name.
            /// </summary>
            [EnumMember]
            Fade = Blink,
            [EnumMember]
            Hue = Ramp
        }        

        
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// XmlSerializer runs this constructor before filling in the elements it finds, so missing
        /// elements keep these defaults. DataContractSerializer does not run constructors, so its
        /// missing members stay at zero or null instead.
        /// </summary>
        public PowerLedColorConfig()
        {
            Mode = PowerLedColorMode.Off;
            CycleTimeMs = 2000;
            MaxPercent = 25;
            Name = "";
        }
    }

    [Serializable()]    
    [DataContract]
    public class PowerLedConfig
    {
        [DataMember]
        [XmlElement("Red")]
        [Browsable(true)]
        [Description("Configuration for Red")]
        public PowerLedColorConfig Red { get; set; }

        [DataMember]
        [XmlElement("Green")]
        [Browsable(true)]
        [Description("Configuration for Green")]
        public PowerLedColorConfig Green { get; set; }

        [DataMember]
        [XmlElement("Blue")]
        [Browsable(true)]
        [Description("Configuration for Blue")]
        public PowerLedColorConfig Blue { get; set; }

        /// <summary>
        /// Each channel gets its own instance, named after the channel, so changing one channel
        /// never changes another.
        /// </summary>
        public PowerLedConfig()
        { 
            Red = new PowerLedColorConfig();
            Red.Name = "Red";
            Green = new PowerLedColorConfig();
            Green.Name = "Green";
            Blue = new PowerLedColorConfig();
            Blue.Name = "Blue";
        }
    }

    [Serializable()]
    [DataContract]
    public class PowerLedScene
    {
        [DataMember]
        [XmlElement("Name")]
        [Browsable(true)]
        [Description("Name of the power config")]
        public string Name { get; set; }

        [DataMember]
        [XmlElement("PowerLedConfig")]
        [Browsable(true)]
        [Description("The configi")]
        public PowerLedConfig config { get; set; }

        /// <summary>
        /// The nested config is created here so that a new scene never has a null config.
        /// </summary>
        public PowerLedScene()
        {            
            Name = "not set";
            config = new PowerLedConfig();        
        }

        public override string ToString()
        {
            return Name;
        }
    }
    // End Class Definition ========================================================
}
