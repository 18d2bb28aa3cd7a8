/*
 * Declares the instrument command contract, extending ICmdCoreServer with a configuration
 * controller, a settable logger and grouped operations for data acquisition, axis motion,
 * amplifier gain, motion boards, fluidics, simulated IO, power LEDs and transducer or pulser
 * EEPROM updates; most inputs arrive as XML strings, and results come back as a bool,
 * CollectedSamples or a teachpoint list.
 */
using System.Collections.Generic;

using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Instrument
{
  public interface IInstrumentController : ICmdCoreServer
  {
    ConfigController ConfigurationController { get; }
    ILogger Logger { get; set; }

    #region DAQ

    CollectedSamples CollectSampledData(int bufferIndex, bool recalculateTimeAxis, bool triggerWaveform,
      string programName, bool calculateFeatures, bool clearBuffer, string fdmlXml);

    #endregion DAQ

    #region Axis control

    /// <summary>
    /// Optional defaults declared here are the ones applied when a caller invokes the method
    /// through an IInstrumentController reference, whatever the implementing class declares.
    /// </summary>
    bool ExecuteAxisMotionFromPath(string pathXML, string axisName, bool reverse, bool noNotify = false);

    #endregion Axis control

    #region Amplifier

    bool SetAmplifierGainFromXml(string gain);

    #endregion Amplifier

    #region Boards

    /// <summary>
    /// Through this interface, attemptVerify and loadAllProfiles both default to true when omitted.
    /// </summary>
    bool MovePathDefinitionFromXml(string pDefXml, bool isReverse, bool suppressNotifyEvents,
      bool attemptVerify = true, bool loadAllProfiles = true);

    /// <summary>
    /// Omitting the tolerance passes double.NaN, so an implementation cannot tell an omitted
    /// tolerance from an explicit NaN.
    /// </summary>
    List<Teachpoint> WhereAreWe(List<string> axes, double tolerence = double.NaN);
    bool WriteMotionProfileToBoardFromXml(string axisName, string motionProfileXml);

    #endregion Boards

    #region Fluidics

    bool SetFluidicsPumpModeXml(string pumpName, string mode);

    bool SetFluidicsSolenoidStateAsBool(string solenoidName, bool state);

    #endregion Fluidics

    #region IO

    bool SetSimIODataXml(string simIOXmlData);
    #endregion IO

    #region Power & LED

    bool SetPowerLedSceneFromXml(string sceneAsXml);

    #endregion Power & LED

    #region Transducer

    bool UpdateTransducerEEPROMXml(string transducerXml, byte boardVersionMajor, byte boardVersionMinor, int vendorId,
      string productNumber);

    #endregion Transducer

    #region Sound Source

    bool UpdatePulserEEPROMXml(string rfModuleXml, byte boardVersionMajor, byte boardVersionMinor, int vendorId,
      string productNumber, int appFormatVersion);

    bool SetFrequencyEqualizationLutXml(string frequencyEqualizationLutXml);

    #endregion Sound Source
  }
}
