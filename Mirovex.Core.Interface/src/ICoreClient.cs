/*
 * Client-side contract for a connection to the core engine: connect and disconnect, init and
 * deinit, bulk-data notification, sound-velocity and capture-start helpers, and saving
 * configuration and calibration. The command client and the event ServiceHost are settable
 * properties, alongside the connection and cancel flags. The file also declares
 * PerformanceTimerType to select a performance timer.
 */
using Mirovex.Core.Daq.Feature;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.NLog;
using System.Collections.Generic;
using System.ServiceModel;

namespace Mirovex.Core.Interface
{
    //**********************************************************************************
    // This interface defines the events that clients must expose to receive update notification

    /// <summary>
    /// Enumration to use for choosing performance timer number
    /// </summary>
    public enum PerformanceTimerType
    {
        /// <summary>
        /// The timer members take 0, 1 and 2 in declaration order.
        /// </summary>
        DownloadAndCompileDAQ,
        SetWaveformXml,
        WaitingForDownloadCompileThreadedDAQs,
    }

    public interface ICoreClient
    {
        ICmdClient CmdClient { get; set; }
        ServiceHost EventHost { get; set; }
        string      EventHostname { get; set; }
        bool        IsConnected { get; set; }
        bool        ShouldCancel { get; set; }
        int         AsyncWaveformBufferIndex { get; set; }

        // Main method
        double Bootstrap(string tzAxisName, double targetToF,  double toleranceInUs, double startPositionInMm, string pingProgramXml);
        /// <summary>
        /// Takes the command endpoint and a separate event server address and port, plus
        /// directories, a serial number and an ILogger.
        /// </summary>
        void Connect(string host, int port, string eventServerAddress, int eventServerPort, string protocolVersion, string baseDirectory, string configDirectory, string serialNumber, ILogger logger);
        void Deinit();
        void Disconnect();
        void FireOnDataReady(string identifierID, BulkDataType type, List<object> args, string bulkData);
        /// <summary>
        /// Metres per second and millimetres per microsecond differ by a factor of 1000, so 1480
        /// m/s is 1.48 mm/µs.
        /// </summary>
        double GetSoundVelocityInWaterMetersPerSecond(double temperatureInCelsius);
        double GetSoundVelocityInWaterMMPerUSecond(double temperatureInCelsius);
        double GetSoundVelocityOfCouplingFluidInMMPerUSecond();
        double GetSoundVelocityOfCouplingFluidInMetersPerSecond();
        double GetCouplingFluidTemp();
        /// <summary>
        /// Takes the original capture start and position, a new position, and a velocity in mm per
        /// µs, the unit that GetSoundVelocityInWaterMMPerUSecond returns.
        /// </summary>
        double CalcCaptureStart(double originalStartOfCapture, double oringinalPositionInMm, double newPositionInMm, double SoundVelocityInWaterMMPerUSecond);
        void Init(string eventHost);
        void LogStatus(string message);
        List<List<Feature>> Ping(string programName, string fdml);
        bool SaveCoreServerConfiguration();
        bool SetCalibrationParameters(int speedOfSoundThroughPlate, double plateThicknessInMillimeters);
        void RegisterAsyncWaveformBufferUser();
        void DeregisterAsyncWaveformBufferUser();
        List<Temperature> GetTemperatures();
    }
}
