using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// One transducer of transducers.cfg, with the values written to its EEPROM.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Transducer
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public double NominalApertureMm { get; set; }

        [DataMember]
        public double ToFFocus { get; set; }

        [DataMember]
        public double RelativeEfficiency { get; set; }

        /// <summary>
        /// Gain by frequency (MHz), sampled into the EEPROM equalization table.
        /// </summary>
        [DataMember]
        public LUT1D FrequencyEqualizationLUT { get; set; }

        public Transducer()
        {
            FrequencyEqualizationLUT = new LUT1D();
        }
    }
}
