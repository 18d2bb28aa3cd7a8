/*
 * Holds the list of available transducers as a DataBase configuration object, whose Filename
 * override names it transducers.cfg. The list is created in the constructor and created again in
 * Init if it is null.
 */
using Mirovex.Core.Interface.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TransducerParameters : DataBase
    {
        public const string TRANSDUCERS_NAME = "transducers.cfg";

        #region Data Members

        [ParentNode("Transducers", 15)]
        [DataMember]
        [System.Xml.Serialization.XmlElement("Transducer")]
        [Browsable(true)]
        [Description("List of transducers available for use")]
        public List<Transducer> Transducers { get; set; }

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public override string Filename
        {
            get
            {
                return TRANSDUCERS_NAME;
            }
        }
        #endregion

        #region Constructors

        public TransducerParameters()
        {
            Transducers = new List<Transducer>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// DataContractSerializer does not call the constructor, so a stream without Transducers
        /// leaves the list null until Init runs. Calling Init again keeps any existing list and its
        /// entries.
        /// </summary>
        public override void Init()
        {
            if (Transducers == null)
            {
                Transducers = new List<Transducer>();
            }
        }
        #endregion
    }
}
