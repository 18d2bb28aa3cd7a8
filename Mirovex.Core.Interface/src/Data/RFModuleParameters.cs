using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.Data
{
	/// <summary>
	/// System container for RF Module calibration constants.
	/// </summary>
	[Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RFModuleParameters : DataBase
    {
		/// <summary>
		/// The external (EEPROM) RFModule application format that the Core is expecting.
		/// To match with version 'n' because it is implemented in code, then
		/// CachedEEPROMApplicationFormat=-n indicates that a positive version exists in an EEPROM but needs to be re-written to an RF module with expected 'n' format version.
		/// CachedEEPROMApplicationFormat=0 indicates that a version has not been determined.
		/// CachedEEPROMApplicationFormat=n indicates that version 'n' was found in an EEPROM and the handler thereof specified in code.
		/// </summary>
		public const int VALID_APPLICATION_FORMAT = 1;

        /// <summary>
        /// Filename for the RF module configuration file
        /// </summary>
        public const string RFMODULE_NAME = "rfmodule.cfg";

        /// <summary>
        /// The RF module configuration data.
        /// </summary>
        [ParentNode("RFModule", 27)]
        [DataMember]
        [XmlElement("RFModule")]
        [Browsable(true)]
        [Description("The RF Module configuration")]
        public RFModule RFModule { get; set; }

		/// <summary>
		/// Gets the RF module configuration file name.
		/// </summary>
		[Browsable(false)]
        [XmlIgnore]
        public override string Filename
        {
            // Fixed per type, so every instance maps to the same file.
            get { return RFMODULE_NAME; }
        }

		/// <summary>
		/// Instance constructor
		/// </summary>
		public RFModuleParameters()
        {
            // A new container always holds a default module.
            this.RFModule = new RFModule();
        }

        /// <summary>
        /// Initialize this object with contained defaults, if necessary
        /// </summary>
        public override void Init()
        {
            // The constructor does not run on DataContract deserialization, so a missing module is
            // recreated here.
            if (this.RFModule == null)
            {
                this.RFModule = new RFModule();
            }
        }

        /// <summary>
        /// Resets the RFModule OutputVoltageGainLUT to factory/default settings.
        /// </summary>
        public void ResetRFModuleOutputVoltageGainLUT()
        {
            ResetRFModuleOutputVoltageGainLUT(this.RFModule);
        }

        /// <summary>
        /// Resets the RFModule OutputVoltageGainLUT to factory/default settings.
        /// </summary>
        private static void ResetRFModuleOutputVoltageGainLUT(RFModule rfModule)
        {
            // A null module is left untouched, with no error.
            if (rfModule != null)
            {
                if (rfModule.OutputVoltageGainLUT == null)
                {
                    rfModule.OutputVoltageGainLUT = new LUT1D();
                }

                // Returned to 0, "not determined", because the table no longer holds data read
                // from the EEPROM.
                rfModule.CachedEEPROMApplicationFormat = 0;
                // The list is replaced by two points, 0 V to 1 and 5 V to 1, which is a flat unit
                // gain across the 0 to 5 V range. The table's other properties are kept.
                rfModule.OutputVoltageGainLUT.Lut = new System.Collections.Generic.List<LUTItem1D>();
                rfModule.OutputVoltageGainLUT.Lut.Add(new LUTItem1D(0.0, 1.0));
                rfModule.OutputVoltageGainLUT.Lut.Add(new LUTItem1D(5.0, 1.0));
            }
        }

		/// <summary>
		/// Indicates whether or not a specific application format is valid when compared to the version that Core is expecting.
		/// </summary>
		/// <param name="rfModuleApplicationFormat">Specific format/version of RF module to check against what Core is expecting.</param>
		/// <returns>True if the RF module application format is the expected version.</returns>
		public static bool ApplicationFormatIsValid(int rfModuleApplicationFormat)
		{
			// Only an exact match with 1 passes. 0 (undetermined) and negative values (rewrite
			// needed) both return false.
			return RFModuleParameters.VALID_APPLICATION_FORMAT == rfModuleApplicationFormat;
		}
	}
}
