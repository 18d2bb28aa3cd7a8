/*
 * Stores one TahoeIO node as a configuration saved under a fixed file name. The constructor calls
 * Init, which builds a default node with its default sensor layout only when none is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Mirovex.Core.Interface.Attributes;


namespace Mirovex.Core.Interface.HardwareData
{
    [Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TahoeIOParameters : DataBase
    {
        public const string IO_NAME = "tahoeIO.cfg";
        public TahoeIOParameters() : base() { Init(); }

        [DataMember]
        [XmlElement("TahoeIOController")]
        [Browsable(true)]
        [Description("The available TahoeIO Node")]
        public TahoeIO TahoeIOController { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public override string Filename
        {
            get { return IO_NAME; }
        }

        /// <summary>
        /// An existing controller is left as it is; to reset its sensor layout, call
        /// TahoeIOController.Init directly.
        /// </summary>
        public override void Init()
        {
            if (this.TahoeIOController == null)
            {
                this.TahoeIOController = new TahoeIO();
                this.TahoeIOController.Init();
            }
        }
    }
}
