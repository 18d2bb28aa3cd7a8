using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Describes the RF module configuration data.
    /// </summary>
    [Serializable]
    [DrillDown]
    [DataContract]
    public class RFModule
    {
        /// <summary>
		/// Gets or sets the RF module serial number.
		/// </summary>
		[DataMember]
        [XmlElement("SerialNumber")]
        [Category("Identification")]
        [Description("The serial number of the RF module hardware")]
        public string SerialNumber { get; set; }

		/// <summary>
		/// Gets or sets a flag indicating whether or not to prefer to use EEPROM data from RF module if available.
		/// </summary>
		[DataMember]
		[Category("Admin")]
		[XmlElement("UseEEPROMConfigData")]
		[Description("If true, automatically update configuration from EEPROM data if the serial numbers do not match.")]
		public bool UseEEPROMConfigData { get; set; }
		
		/// <summary>
		/// Gets or sets the format of the EEPROM where a corresponding RF module serial number and calibration data exist.
		/// To match with version 'x' because it is implemented in code, then
		/// Format=-x indicates that a positive version exists but needs to be re-written to the RF module with expected 'x' format version.
		/// Format=0 indicates that a version has not been determined.
		/// Format=x indicates that version 'x' was found in an RF module's EEPROM and the implementation of version 'x' exists in code.
		/// </summary>
		[DataMember]
		[Category("Voltage")]
		[XmlElement("CachedEEPROMApplicationFormat")]
		[Description("Updated when the OutputVoltageGainLUT is populated from the RF modules EEPROM.")]
		public int CachedEEPROMApplicationFormat { get; set; }

        /// <summary>
        /// The gain in signal level (in dB) presented at the entry point to the first analog transducer relative
        /// to the signal level sent from the waveform generator.
        /// </summary>
        [DataMember]
        [Category("Gain")]
        [XmlElement("T21Db")]
        [Description("The gain in signal level (in dB) from directional coupler input (Port 1) to transducer input")]
        public double T21Db { get; set; }

        /// <summary>
        /// The gain in signal level (in dB) produced between the signal sent from the waveform generator 
        /// and the final amplification stage prior to the directional coupler when the T/R module is in normal 
        /// transmit mode.
        /// </summary>
        [DataMember]
        [Category("Gain")]
        [XmlElement("T31Db")]
        [Description("The gain in signal level (in dB) from directional coupler input (Port 1) to A/D input, with the T/R module set to transmit mode")]
        public double T31Db { get; set; }

        /// <summary>
        /// The gain in signal level (in dB) presented at the entry point to the first analog transducer to 
        /// the received (reflected) signal level produced at the output of the final amplification stage 
        /// prior to the A/D converters (while the T/R module is set to receive mode). This gain should be accounted for by the analog signal
        /// processing electronics in the rf_module_fw firmware, and corrected for by the software 
        /// if the signal level is miscalculated or no gain is applied.
        /// </summary>
        [DataMember]
        [Category("Gain")]
        [XmlElement("T32Db")]
        [Description("The gain in signal level (in dB) from transducer input to A/D input, with the T/R module set to receive mode")]
        public double T32Db { get; set; }

        /// <summary>
        /// The output voltage gain is the ratio of the voltage output from the RF module relative to the voltage
        /// requested via a command from the core application. This gain is not applied in the physical RF module,
        /// but rather, the waveform generator amplitude is adjusted by the core system software to compensate 
        /// for this discrepancy between the requested voltage and the actual voltage applied to the transducer.
        /// The formula will take on the following form for every requsted voltage Vout:
        /// WFsetting = Vout / Gain
        /// where WFsetting is the amplitude setting used by the waveform generator, in volts.
        /// </summary>
        [SubNodes]
        [ParentNode("OutputVoltageGain", 29)]
        [DataMember]
        [XmlElement("OutputVoltageGain")]
        [SubNodesUseVerboseName]
        [DisplayGrid]
        [Category("Voltage")]
        [Description("The output voltage gain lookup table")]
        public LUT1D OutputVoltageGainLUT { get; set; }

        /// <summary>
        /// The amount of time it takes to ramp the RF input from no signal to a full amplitude signal
        /// (essentially, the turn-on time to create a square wave with little overshoot), in microseconds.
        /// </summary>
        [DataMember]
        [Category("Time")]
        [XmlElement("FullAmpRampTimeUs")]
        [Description("The time it takes to ramp the output amplitude for the full range, in uSeconds")]
        public double FullAmpRampTimeUs { get; set; }

        /// <summary>
        /// The time to wait after the T/R switch module is placed into Transmit mode before initiating any pulses 
        /// (either a ping or a toneburst).
        /// </summary>
        [DataMember]
        [Category("Time")]
        [XmlElement("TransmitModeDelayTimeUs")]
        [Description("The time to delay after entering transmit mode before initiationg a ping or toneburst, in uSeconds.")]
        public double TransmitModeDelayTimeUs { get; set; }

        /// <summary>
        /// The wait time after all pulses have been completed before changing the T/R switch module into receive mode.
        /// </summary>
        [DataMember]
        [Category("Time")]
        [XmlElement("ReceiveModeDelayTimeUs")]
        [Description("The time to delay entering receive mode after transmission is complete, in uSeconds.")]
        public double ReceiveModeDelayTimeUs { get; set; }

		/// <summary>
		/// The time it takes for the coupled signal from the transducer to the RF to be presented at the A/D converter input.
		/// This time should be compensated for by the analog signal processing circuitry, so that all signals reported are 
		/// normalized to the time when the waveform generator was initially triggered to produce the ping or toneburst. 
        /// So, if a signal arrives at the A/D converter after 30 usec and the propagation delay is 2 usec, then the
        /// parameter returned should indicate that the signal arrived after 28 usec.
		/// </summary>
		[DataMember]
        [Category("Time")]
        [XmlElement("SignalPropagationDelayUs")]
        [Description("The propagation delay in uSeconds from the time a ping is sent from the waveform generator to the time the coupled output signal is receieve by the analog front end. Used to normalize received signal times to componsate for this delay.")]
        public double SignalPropagationDelayUs { get; set; }

        /// <summary>
        /// The minimum voltage that can be applied.
        /// </summary>
        [DataMember]
        [Category("Voltages")]
        [XmlElement("MinVoltage")]
        [Description("The minimum allowable voltage that can be specified in a DAQ program. Valid range 0 to 5 volts.")]
        public double MinVoltage { get; set; }

        /// <summary>
        /// The maximum voltage that can be applied.
        /// </summary>
        [DataMember]
        [Category("Voltages")]
        [XmlElement("MaxVoltage")]
        [Description("The maximum allowable voltage that can be specified in a DAQ program.  Valid range 0 to 5 volts.")]
        public double MaxVoltage { get; set; }

        /// <summary>
        /// The rate at which warning events should be sent, in seconds.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("WarningEventIntervalSeconds")]
        [Description("The rate at which to resend warning events, in seconds.")]
        public int WarningEventIntervalSeconds { get; set; }

        /// <summary>
        /// The rate at which error events should be sent, in seconds.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("ErrorEventIntervalSeconds")]
        [Description("The rate at which to resend warning events, in seconds.")]
        public int ErrorEventIntervalSeconds { get; set; }

        /// <summary>
        /// The maximum temperature, in degrees C, at which the pulser can operate safely.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("MaxPulserTempC")]
        [Description("The maximum pulser temperture in degrees C.")]
        public double MaxPulserTempC { get; set; }

        /// <summary>
        /// The rule at which events should be posted if the pulser is operating under safe limits.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("PulserTempOkEventCondition")]
        [Description("Controls how events are generated when pulser temperature is normal.")]
        public EventConditionType PulserTempOkEventCondition { get; set; }

        /// <summary>
        /// The rule at which events should be posted if the pulser is operating at temperatures above the configured limit.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("PulserTempErrorEventCondition")]
        [Description("Controls how events are generated when pulser temperature is over the configured threshold.")]
        public EventConditionType PulserTempErrorEventCondition { get; set; }

        /// <summary>
        /// The condition on which to generate an event when the amplifier is on.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("AmpOnEventCondition")]
        [Description("Controls how events are generated when AMP state is on.")]
        public EventConditionType AmpOnEventCondition { get; set; }

        /// <summary>
        /// The condition on which to generate an event when the amplifer is off.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("AmpOffEventCondition")]
        [Description("Controls how events are generated when AMP state is off.")]
        public EventConditionType AmpOffEventCondition { get; set; }

        /// <summary>
        /// The condition on which to generate an event when the amplifer is in a faulted state.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [XmlElement("AmpFaultedEventCondition")]
        [Description("Controls how events are generated when AMP is in a faulted state.")]
        public EventConditionType AmpFaultedEventCondition { get; set; }

        /// <summary>
        /// Flag indicating whether or not to enable automatically generated RF module control (for simulation purposes).
        /// </summary>
        [DataMember]
        [XmlElement("RFControlIsStubbed")]
        [Description("Control of RF module is stubbed.")]
        public bool RFControlIsStubbed { get; set; }

		/// <summary>
		/// Reference RF internal linearity trim value for comparison against EEPROM.
		/// </summary>
		[DataMember]
		[XmlElement("RefRFInternalLinearity")]
		[Description("Reference RF module response slope.")]
		public float RefRFInternalLinearity { get; set; }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public RFModule()
        {
            // Empty rather than null for an unassigned serial number.
            this.SerialNumber = "";
            this.UseEEPROMConfigData = false;
            // 0 is the "not yet determined" state in the format convention described on the
            // property.
            this.CachedEEPROMApplicationFormat = 0;
            // Both limits lie within the documented 0 to 5 volt range.
            this.MinVoltage = 0.01;
            this.MaxVoltage = 5;
            this.T21Db = 0;
            // Gains are in dB.
            this.T31Db = -45;
            this.T32Db = 24.8;
            // Timing values are in microseconds.
            this.FullAmpRampTimeUs = 15;
            this.TransmitModeDelayTimeUs = 10;
            this.ReceiveModeDelayTimeUs = 5;
            this.SignalPropagationDelayUs = 0;
            // The table starts with a single unit-gain point at 0 V, so WFsetting = Vout / 1 at
            // that point until it is calibrated.
            this.OutputVoltageGainLUT = new LUT1D();
            this.OutputVoltageGainLUT.Name = "OutputVoltageGain";
            this.OutputVoltageGainLUT.Xname = "Voltage";
            this.OutputVoltageGainLUT.Xunits = "Volts";
            this.OutputVoltageGainLUT.Yname = "Voltage Gain";
            this.OutputVoltageGainLUT.Yunits = "Factor";
            this.OutputVoltageGainLUT.Use = LUTUse.Interpolate;
            this.OutputVoltageGainLUT.Add(0, 1);
            this.MaxPulserTempC = 0;
            // Every event condition defaults to OnTransition.
            this.PulserTempOkEventCondition = EventConditionType.OnTransition;
            this.PulserTempErrorEventCondition = EventConditionType.OnTransition;
            this.AmpOnEventCondition = EventConditionType.OnTransition;
            this.AmpOffEventCondition = EventConditionType.OnTransition;
            this.AmpFaultedEventCondition = EventConditionType.OnTransition;
            this.RFControlIsStubbed = false;
            // The reference slope starts at 1.
            this.RefRFInternalLinearity = 1.0f;
        }

        /// <summary>
        /// Returns a string representation of the class name for RF Module when it's used
        /// in contexts that force a string representation, such as the user interface.
        /// </summary>
        /// <returns>The class name</returns>
        public override string ToString()
        {
            // Fixed text, so the UI shows the type name rather than any field values.
            return "RFModule";
        }

    }
}
