/*
 * Manages DAQ programs compiled on the pulser and keyed by name, starts captures on the AFE, and
 * exposes the buffered results those captures produce. Programs must be set through the
 * SetWaveform methods before TriggerWaveform, TriggerWaveformCaptureData or Ping can find them by
 * name. Captured buffers feed peak qualification against an FDML, which DetectFeatures turns into
 * per-frame features. Amplifier, pulser-enable and temperature requests go over the log board's
 * SPI link, and ATF requests go to configured IO nodes; both fall back to simulated values when
 * the hardware is stubbed. The transducer and pulser EEPROM images are built here and written to
 * the secondary CAN bus node.
 */
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.Feature;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        /// <summary>
        /// External EEPROMs of the transducer and the pulser (RF module), on the log processor that
        /// runs the RF control.
        /// </summary>
        private const int TRANSDUCER_EEPROM_ID = 0;
        private const int PULSER_EEPROM_ID = 1;

        private readonly AFE _afe;
        private readonly Pulser _pulser;

        /// <summary>
        /// Compiled DAQ programs by name; releasing the programs on the board drops them all.
        /// </summary>
        private readonly Dictionary<string, Waveforms> _waveforms = new Dictionary<string, Waveforms>();
        /// <summary>
        /// Measures the time since the last TriggerWaveform call that reset it. Until the first
        /// Restart it is not running and reads 0 ms, so the first reset waits out the full
        /// msToDelaySinceReset.
        /// </summary>
        private readonly Stopwatch _delayTriggerTimer = new Stopwatch();
        /// <summary>
        /// Set by SetServerCalibrationParameters. In this file these two values are only read back
        /// by their getters.
        /// </summary>
        private int _speedOfSoundThroughPlate;
        private double _plateThicknessInMillimeters;

        /// <summary>
        /// Raised when an asynchronous capture triggered with fireEvent has been processed.
        /// </summary>
        public event EventHandler<CaptureDataEventArgs> CaptureDataProcessed;

        #region DAQ programs

        public bool SetWaveform(string programName, DaqProgram daqProgram, bool resetDAQPrograms = true)
        {
            // The program is compiled first because AddWaveform reads the pulser's current program
            // handle and expected frame count, which only describe the program just downloaded.
            _pulser.DownloadAndCompileDaqProgram(daqProgram, resetDAQPrograms);
            return AddWaveform(programName, new Waveforms(daqProgram), resetDAQPrograms);
        }

        public bool SetWaveformXml(string programName, string daqXML, bool resetDAQPrograms = true)
        {
            return TimePerformance(PerformanceTimerType.SetWaveformXml, () =>
            {
                // The outer timer covers the download timed here plus the AddWaveform that
                // follows.
                TimePerformance(PerformanceTimerType.DownloadAndCompileDAQ, () => _pulser.DownloadAndCompileDaqProgramXml(daqXML, resetDAQPrograms));
                return AddWaveform(programName, new Waveforms(daqXML, _pulser.CurrentDAQProgram), resetDAQPrograms);
            });
        }

        /// <summary>
        /// The first program releases those loaded before; each is kept under its own name.
        /// </summary>
        public bool SetMultipleWaveformXml(List<string> daqXMLs)
        {
            // Only the first program passes reset, so every later one adds to the board and to the
            // dictionary. Each is keyed by the program's own Name, so a repeated name replaces the
            // earlier entry. An empty list releases nothing and still returns true.
            bool reset = true;
            foreach (string daqXML in daqXMLs)
            {
                _pulser.DownloadAndCompileDaqProgramXml(daqXML, reset);
                AddWaveform(_pulser.CurrentDAQProgram.Name, new Waveforms(daqXML, _pulser.CurrentDAQProgram), reset);
                reset = false;
            }
            return true;
        }

        private bool AddWaveform(string programName, Waveforms waveform, bool resetDAQPrograms)
        {
            // The stored name is the caller's key, which overrides any name the Waveforms object
            // was built with.
            waveform.Name = programName;
            waveform.ProgramHandle = _pulser.CurrentDAQProgramHandle;
            waveform.TotalFrames = _pulser.ExpectedFrameCount;
            // GetWaveformThrowIfNotFound reads the dictionary under the same lock, so a lookup
            // never sees it half cleared.
            lock (_waveforms)
            {
                // This clear mirrors the reset passed to the pulser, so the dictionary lists only
                // programs still loaded on the board.
                if (resetDAQPrograms)
                    _waveforms.Clear();
                _waveforms[programName] = waveform;
            }
            return true;
        }

        private Waveforms GetWaveformThrowIfNotFound(string programName)
        {
            Waveforms waveform;
            lock (_waveforms)
            {
                // An unknown name throws INVALID_DAQ_PROGRAM rather than returning null, so
                // callers never start a capture without a program.
                if (!_waveforms.TryGetValue(programName, out waveform))
                    throw new CoreException(ErrorCode.INVALID_DAQ_PROGRAM, SubsystemCode.CORE_PULSER, string.Format("DAQ program {0} has not been set", programName), EventIDs.PULSER, ErrorSeverity.ERROR);
            }
            return waveform;
        }

        public string GetWaveformDisassembly(int waveFormType)
        {
            return _pulser.GetWaveformDisassembly(waveFormType);
        }

        public Waveforms GetTriggeredWaveform()
        {
            return _afe.TriggeredWaveform;
        }

        public bool SetFlybyCaptureWindowAdjustment(uint captureCmdIndexTrigger, float captureWindowAdjustment)
        {
            return _pulser.SetFlybyCaptureWindowAdjustment(captureCmdIndexTrigger, captureWindowAdjustment);
        }

        public List<DaqErrorLog> GetDaqErrorLog(DateTime clientTime)
        {
            return _pulser.GetLoggedErrors(clientTime);
        }

        public bool ClearDaqErrorLog()
        {
            _pulser.ClearDaqErrorLog();
            return true;
        }

        #endregion DAQ programs

        #region Trigger and capture

        public bool TriggerWaveform(int bufferIndex, string programName, bool fireEvent, bool stopCaptureWhenMIPCompletes = false, uint segTimeoutSeconds = 5, uint completionTimeoutSeconds = 0, bool resetDelayTriggerTimer = false, int msToDelaySinceReset = 0)
        {
            Waveforms waveform = GetWaveformThrowIfNotFound(programName);
            if (resetDelayTriggerTimer)
            {
                // What is left of msToDelaySinceReset since the last reset is waited out before
                // the count starts again.
                long remainingMs = msToDelaySinceReset - _delayTriggerTimer.ElapsedMilliseconds;
                // For example, with msToDelaySinceReset 100 and 30 ms elapsed, it sleeps 70 ms and
                // then restarts the timer. With 120 ms elapsed nothing is waited. The cast cannot
                // overflow, because remainingMs never exceeds the int delay.
                if (remainingMs > 0)
                    Thread.Sleep((int)remainingMs);
                _delayTriggerTimer.Restart();
            }
            // Set on every trigger and before the start, so a capture that finishes quickly still
            // sees it. With fireEvent false, a handler left by an earlier trigger is cleared and
            // raises nothing.
            _afe.OnDataCapturedEvent = fireEvent ? new EventHandler<CaptureDataEventArgs>(AfeDataCaptured) : null;
            // Returns as soon as the program is started. Completion is observed through
            // IsCaptureDataReady, WaitForCaptureDataReady or CaptureDataProcessed.
            _afe.StartDaqProgramNonBlocking(bufferIndex, waveform, stopCaptureWhenMIPCompletes, segTimeoutSeconds, completionTimeoutSeconds);
            return true;
        }

        private void AfeDataCaptured(object sender, CaptureDataEventArgs e)
        {
            // Raised as this controller rather than as the AFE; with no subscribers nothing
            // happens.
            CaptureDataProcessed?.Invoke(this, e);
        }

        /// <summary>
        /// Runs the program to completion; its results land in buffer 0.
        /// </summary>
        public bool TriggerWaveformCaptureData(string programName, uint segTimeoutSeconds = 5, uint completionTimeoutSeconds = 0)
        {
            // The lookup runs before the start, so an unknown name throws without running
            // anything. The result is DataReady as read after the wait returns.
            _afe.StartDaqProgramWaitForCompletion(GetWaveformThrowIfNotFound(programName), segTimeoutSeconds, completionTimeoutSeconds);
            return _afe.DataReady;
        }

        public bool IsCaptureDataReady()
        {
            return _afe.DataReady;
        }

        public bool IsCaptureDataError()
        {
            return _afe.DataCaptureException != null;
        }

        public bool WaitForCaptureDataReady(uint timeoutMs)
        {
            _afe.WaitForCaptureDataReady(timeoutMs);
            // Returns the ready flag after the wait rather than the wait's own outcome.
            return _afe.DataReady;
        }

        public bool WaitForProgramToComplete(uint waitTimeout)
        {
            return _afe.WaitForProgramToComplete(waitTimeout);
        }

        public bool StopDaqProgram()
        {
            _afe.StopProgram();
            return true;
        }

        public bool ReleaseCaptureData(int bufferIndex, bool forceGarbageCollection)
        {
            return _afe.ReleaseBufferIndex(bufferIndex, forceGarbageCollection);
        }

        public bool ReleaseAllAsyncCaptureBuffers(bool forceGarbageCollection)
        {
            return _afe.ReleaseAllAsyncCaptureBuffers(forceGarbageCollection);
        }

        public bool SetSimulatedCaptureData(bool simulateAddressGeneration, bool append, List<DaqRTOSResultData> captureData)
        {
            return _afe.SetSimulatedCaptureData(simulateAddressGeneration, append, captureData);
        }

        public bool ClearSimulatedCaptureData()
        {
            return _afe.ClearSimulatedCaptureData();
        }

        #endregion Trigger and capture

        #region Results

        public Int16[] GetCaptureData(int bufferIndex, int frame, bool releaseData)
        {
            // With releaseData the whole buffer index is released after the frame has been read,
            // not just that frame.
            Int16[] data = _afe.GetCaptureData(bufferIndex, frame, releaseData);
            if (releaseData)
                _afe.ReleaseBufferIndex(bufferIndex, false);
            return data;
        }

        public Int16[] GetPeakValues(int bufferIndex, int frame)
        {
            return _afe.GetPeakValues(bufferIndex, frame);
        }

        public uint GetTotalPeaks(int bufferIndex, int frame)
        {
            return _afe.GetTotalPeaks(bufferIndex, frame);
        }

        public int[] GetAdjustedPeaks(int bufferIndex, int frame)
        {
            // These are the values DetectFeatures later converts with
            // DaqBase.ConvertDecaPeakToNanoseconds and ConvertDecaPeakToMicroseconds.
            return _afe.GetAdjustedPeaks10x(bufferIndex, frame);
        }

        public int[] GetAFEPeaks(int bufferIndex, int frame)
        {
            return _afe.GetPeaks(bufferIndex, frame);
        }

        public bool[] GetPeakIsSaturated(int bufferIndex, int frame)
        {
            return _afe.GetPeakIsSaturated(bufferIndex, frame);
        }

        public Int16[] GetHilbertEnvelope(int bufferIndex, int frame)
        {
            return _afe.GetHilbertEnvelope(bufferIndex, frame);
        }

        public Int16[] GetSmoothEnvelope(int bufferIndex, int frame)
        {
            return _afe.GetSmoothEnvelope(bufferIndex, frame);
        }

        public DaqMipResult GetMIP(int bufferIndex, int frame)
        {
            return _afe.GetMIP(bufferIndex, frame);
        }

        public DaqMipStatus GetDaqMipStatus(uint waitTimeout)
        {
            DaqMipStatus status;
            // The return value of GetMipStatus is dropped, so the caller gets whatever status it
            // wrote even if the wait ran out.
            _afe.GetMipStatus(waitTimeout, out status);
            return status;
        }

        public DaqDmaResult GetDMAResult(int bufferIndex)
        {
            // A buffer index with no results gives null instead of throwing.
            return _afe.GetResultBuffer(bufferIndex)?.DmaResult;
        }

        public List<DaqDvaResult> GetDVAResults(int bufferIndex)
        {
            return _afe.GetResultBuffer(bufferIndex)?.DvaResults;
        }

        public double GetPower(int bufferIndex, int frame)
        {
            return _afe.GetPower(bufferIndex, frame);
        }

        public DaqFrequencyResult GetFrequencyResult(int bufferIndex, int frame)
        {
            return _afe.GetFrequencyResult(bufferIndex, frame);
        }

        public DaqResultHeader GetResultHeader(int bufferIndex, int resultType, int frameNumber)
        {
            return _afe.GetResultHeader(bufferIndex, resultType, frameNumber);
        }

        /// <summary>
        /// Frames from startOfCycle on are counted in cycles of pingsPerCycle; a result is kept when
        /// its type is in captureTypes, its ping within the cycle is in selectedPings and its cycle
        /// is below maxCycles.
        /// </summary>
        public List<DaqRTOSResultData> GetSelectedDaqRTOSResultData(int bufferIndex, int[] captureTypes, int[] selectedPings, int pingsPerCycle, int startOfCycle, int maxCycles)
        {
            List<DaqRTOSResultData> results = _afe.GetDaqRTOSResultData(bufferIndex);
            // Example: startOfCycle 2, pingsPerCycle 3, maxCycles 2 and selectedPings {0} keep
            // frames 2 and 5. Frame 8 is cycle 2 and frame 3 is ping 1, so both are dropped, as
            // are frames 0 and 1 before the start. A pingsPerCycle of 0 divides by zero once a
            // result passes the type and start checks. A missing buffer returns null.
            return results?.FindAll(r => captureTypes.Contains((int)r.ResultType)
                && r.Header.frameNumber >= startOfCycle
                && (r.Header.frameNumber - startOfCycle) / pingsPerCycle < maxCycles
                && selectedPings.Contains((r.Header.frameNumber - startOfCycle) % pingsPerCycle));
        }

        public CollectedSamples CollectSampledData(int bufferIndex, bool recalculateTimeAxis, bool triggerWaveform, string programName, bool calculateFeatures, bool clearBuffer, string fdmlXml)
        {
            // The trigger uses fireEvent false and default timeouts, so this capture raises no
            // CaptureDataProcessed event.
            if (triggerWaveform)
            {
                TriggerWaveform(bufferIndex, programName, false);
                // The capture worker ends on its own completion timeout, so this wait is bounded.
                _afe.WaitForCaptureDataReady(uint.MaxValue);
            }
            // The FDML is resolved only when calculateFeatures is set. An empty or unknown fdmlXml
            // then throws before the buffer is read.
            CollectedSamples samples = GetCollectedSamples(bufferIndex, calculateFeatures ? GetFdml(fdmlXml) : null);
            // The microsecond time axis needs analyzed features, so recalculateTimeAxis has no
            // effect without calculateFeatures.
            if (samples != null && recalculateTimeAxis && samples.AnalyzedFeatures != null)
            {
                foreach (AnalyzedFeatures af in samples.AnalyzedFeatures)
                    af.AdjustedPeaksMicroSeconds = af.AdjustedPeaks.Select(DaqBase.ConvertDecaPeakToMicroseconds).ToArray();
            }
            // Released only after samples has been built from the buffer's results.
            if (clearBuffer)
                _afe.ReleaseBufferIndex(bufferIndex, false);
            return samples;
        }

        /// <summary>
        /// Runs the program to completion and qualifies the features of buffer 0.
        /// </summary>
        public List<List<Feature>> Ping(string programName, string fdmlXml)
        {
            // The ready flag returned here is not checked. The FDML is also resolved only after
            // the program has run, so a bad fdmlXml throws after the capture.
            TriggerWaveformCaptureData(programName);
            return QualifyFeatures(0, GetFdml(fdmlXml));
        }

        public List<List<Feature>> GetQualifiedFeatures(int bufferIndex, string fdmlName)
        {
            return QualifyFeatures(bufferIndex, GetFdml(fdmlName));
        }

        /// <summary>
        /// One list per defined feature, each holding that feature for every frame in order.
        /// </summary>
        private List<List<Feature>> QualifyFeatures(int bufferIndex, Fdml fdml)
        {
            // GetFdml never returns null, so the samples here always carry analyzed features when
            // the buffer exists.
            ResultData resultData = ResultData.ConstructResultData(GetCollectedSamples(bufferIndex, fdml));
            return fdml.DefinedFeatures.Select(f => resultData.GetFeatures(f.Feature)).ToList();
        }

        /// <summary>
        /// An FDML given as XML is read from it; anything else is the name of a configured set.
        /// </summary>
        private Fdml GetFdml(string fdmlNameOrXml)
        {
            // Null or whitespace gives null and so throws below. Text whose first non-blank
            // character is '<' is deserialized as an FDML; any other text is looked up by name in
            // the configured FDML parameters.
            Fdml fdml = string.IsNullOrWhiteSpace(fdmlNameOrXml) ? null : fdmlNameOrXml.TrimStart().StartsWith("<")
                ? CoreHelper.FromXMLString<Fdml>(fdmlNameOrXml)
                : ConfigController.GetFdmlParameters().GetFdml(fdmlNameOrXml);
            if (fdml == null)
                throw new CoreException(ErrorCode.InvalidParameter, SubsystemCode.AFE, string.Format("FDML {0} not found", fdmlNameOrXml), EventIDs.ELS_ANALOG_FRONT_END_ERROR, ErrorSeverity.ERROR);
            return fdml;
        }

        /// <summary>
        /// The buffered results of one capture; with an FDML, the adjusted peaks and qualified
        /// features of each frame that has peaks.
        /// </summary>
        private CollectedSamples GetCollectedSamples(int bufferIndex, Fdml fdml)
        {
            // A buffer index with no results gives null, which CollectSampledData passes back to
            // its caller as is.
            BufferedResults buffered = _afe.GetResultBuffer(bufferIndex);
            if (buffered == null)
                return null;

            CollectedSamples samples = new CollectedSamples
            {
                DaqRTOSResultData = buffered.DaqRTOSResultData,
                Segment = buffered.Segment,
                DmaResult = buffered.DmaResult,
                DvaResults = buffered.DvaResults
            };
            if (fdml != null)
            {
                samples.AnalyzedFeatures = new List<AnalyzedFeatures>();
                // Each distinct frame number is taken once, in order of first appearance. Frames
                // without adjusted peaks are skipped, so AnalyzedFeatures can be shorter than the
                // frame count; FrameNumber identifies each entry.
                foreach (int frame in buffered.DaqRTOSResultData.Select(r => r.Header.frameNumber).Distinct())
                {
                    int[] adjustedPeaks = _afe.GetAdjustedPeaks10x(bufferIndex, frame);
                    if (adjustedPeaks == null || adjustedPeaks.Length == 0)
                        continue;
                    samples.AnalyzedFeatures.Add(new AnalyzedFeatures
                    {
                        FrameNumber = frame,
                        AdjustedPeaks = adjustedPeaks,
                        FrameFeatures = DetectFeatures(fdml, adjustedPeaks, _afe.GetPeakValues(bufferIndex, frame), _afe.GetPeakIsSaturated(bufferIndex, frame))
                    });
                }
            }
            return samples;
        }

        /// <summary>
        /// Defined features are looked for in order, each among the peaks after the previous one
        /// found. A peak qualifies on MinimumVPP, MaximumAmplitude (below 0: any), MinimumTimeNanoSeconds
        /// and its spacing from the previous feature, which BB and a TB timed by the plate skip.
        /// The first qualifying peak is taken, or the highest with UseMaxAmplitude.
        /// </summary>
        private List<Feature> DetectFeatures(Fdml fdml, int[] peaks, short[] values, bool[] saturated)
        {
            List<Feature> features = new List<Feature>();
            // -1 means no feature found yet, so the first search starts at peak 0 and does no
            // spacing check. A feature that is not found leaves lastIndex unchanged, so the next
            // one is spaced from the last feature that was found.
            int lastIndex = -1;
            foreach (FdmlFeature fdmlFeature in fdml.DefinedFeatures)
            {
                bool spaced = lastIndex >= 0 && fdmlFeature.Feature != FeatureEnum.BB
                    && !(fdmlFeature.Feature == FeatureEnum.TB && fdmlFeature.UsePlateThicknessForTBTiming);
                int best = -1;
                // Bounded by both arrays, so peaks without a value are never considered.
                for (int i = lastIndex + 1; i < peaks.Length && i < values.Length; i++)
                {
                    // Example: with MinimumVPP 100, a peak of value 80 is skipped. A
                    // MaximumAmplitude of -1 puts no cap on the value. A peak closer than the
                    // minimum spacing is skipped, and the search moves on to later peaks.
                    if (values[i] < fdmlFeature.MinimumVPP
                        || (fdmlFeature.MaximumAmplitude >= 0 && values[i] > fdmlFeature.MaximumAmplitude)
                        || DaqBase.ConvertDecaPeakToNanoseconds(peaks[i]) < fdmlFeature.MinimumTimeNanoSeconds
                        || (spaced && peaks[i] - peaks[lastIndex] < fdmlFeature.GetMinSpacingSamplesFromLastFeature()))
                        continue;
                    // Past the maximum spacing the search for this feature stops rather than
                    // skips, so no later peak is tried for it.
                    if (spaced && peaks[i] - peaks[lastIndex] > fdmlFeature.GetMaxSpacingSamplesFromLastFeature())
                        break;
                    // The comparison is strict, so between peaks of equal value the earlier one is
                    // kept.
                    if (best < 0 || values[i] > values[best])
                        best = i;
                    // Without UseMaxAmplitude the first qualifying peak ends the search. With it,
                    // the loop continues to the spacing limit or the end of the peaks.
                    if (!fdmlFeature.UseMaxAmplitude)
                        break;
                }
                if (best >= 0)
                {
                    // The Feature records the peak's index in the frame and its raw peak value,
                    // converted to microseconds. The frame's whole saturation array is passed
                    // along with it.
                    features.Add(new Feature(fdmlFeature.Feature, DaqBase.ConvertDecaPeakToMicroseconds(peaks[best]), values[best], best, peaks[best], saturated));
                    // The next defined feature is searched only among peaks after this one, so
                    // features are found in increasing peak order.
                    lastIndex = best;
                }
            }
            return features;
        }

        public bool SetServerCalibrationParameters(int SpeedOfSoundThroughPlate, double PlateThicknessInMillimeters)
        {
            // Stored only. DetectFeatures does not read these values; there,
            // UsePlateThicknessForTBTiming only turns off TB spacing.
            _speedOfSoundThroughPlate = SpeedOfSoundThroughPlate;
            _plateThicknessInMillimeters = PlateThicknessInMillimeters;
            return true;
        }

        public int GetSpeedOfSoundThroughPlateSetting()
        {
            return _speedOfSoundThroughPlate;
        }

        public double GetPlateThicknessInMillimeters()
        {
            return _plateThicknessInMillimeters;
        }

        #endregion Results

        #region AFE and pulser

        public bool InitializeAFE()
        {
            return _afe.InitializeAnalogFrontEnd();
        }

        public string GetAFEVersion()
        {
            return _afe.GetVersionString();
        }

        public string GetLastAFEError()
        {
            return _afe.GetLastAFEError();
        }

        public string GetPulserVersion()
        {
            return _pulser.GetVersionString();
        }

        public string GetLastPulserError()
        {
            return _pulser.GetLastError();
        }

        public string GetRtosAndFpgaVersion()
        {
            return _pulser.GetRtosAndFpgaVersionString();
        }

        public bool ResetPulser()
        {
            return _pulser.Reset();
        }

        public bool SetPulserMode(bool analog)
        {
            return _pulser.SetPulserMode(analog);
        }

        public bool PulserIsInAnalogMode()
        {
            return _pulser.PulserIsInAnalogMode();
        }

        public bool DownloadChirpLUT(UInt16[] lutList)
        {
            return _pulser.DownloadChirpLUTList(lutList);
        }

        public UInt16[] UploadChirpLUT()
        {
            return _pulser.UploadChirpLUTList();
        }

        public bool DownloadTransducerEqLUT(UInt16[] lutList)
        {
            return _pulser.DownloadTransducerEqLUTList(lutList);
        }

        public UInt16[] UploadTransducerEqLUT()
        {
            return _pulser.UploadTransducerEqLUTList();
        }

        public bool DownloadOutputVoltageGainLUT(float[] lutList)
        {
            return _pulser.DownloadOutputVoltageGainLUTList(lutList);
        }

        public float[] UploadOutputVoltageGainLUT()
        {
            return _pulser.UploadOutputVoltageGainLUTList();
        }

        public bool SetFrequencyEqualizationLutXml(string frequencyEqualizationLutXml)
        {
            return _pulser.SetFrequencyEqualizationLut(CoreHelper.FromXMLString<LUT1D>(frequencyEqualizationLutXml));
        }

        #endregion AFE and pulser

        #region Amplifier (RF control on the log board)

        private SimIOData GetSimRFProperty(string propertyName, object defaultValue)
        {
            // RF simulated properties are not tied to a device group or ID, unlike the ATF
            // properties below.
            return GetSimIOData(SimIOData.SimIOObjectType.RF, null, null, propertyName, defaultValue);
        }

        /// <summary>
        /// Sends one RF control command over the log board and checks its reply; with the RF
        /// control stubbed the simulated value is used instead.
        /// </summary>
        private string SendReceiveRFCommand(string methodName, string command)
        {
            // Both a failed send and a reply that AnalyzeResponse rejects become a CoreException.
            // The catch passes it, like any other exception, through ThrowIoException under
            // methodName.
            string response = string.Empty;
            try
            {
                if (!_spi.SendReceiveLogSPICommand(command, out response) || !AnalyzeResponse(response))
                    throw new CoreException(ErrorCode.Board_CommandFailed, SubsystemCode.RF_SubsystemCodes, "RF command failed: " + command + ", " + response, ErrorSeverity.Serious);
            }
            catch (Exception e)
            {
                ThrowIoException(methodName, e);
            }
            return response;
        }

        public bool EnableAmplifier(bool enable)
        {
            // When stubbed, only the simulated AmplifierState changes, with SleepMode as its
            // default. Otherwise 1 or 0 is formatted into the EnableAmplifier command.
            if (RFControlIsStubbed())
                GetSimRFProperty("AmplifierState", AmplifierState.SleepMode).Value = enable ? AmplifierState.Active : AmplifierState.SleepMode;
            else
                SendReceiveRFCommand("EnableAmplifier", string.Format(SpiCommand.EnableAmplifier, enable ? 1 : 0));
            return true;
        }

        public AmplifierState GetAmplifierState()
        {
            if (RFControlIsStubbed())
                return (AmplifierState)GetSimRFProperty("AmplifierState", AmplifierState.SleepMode).Value;

            int state;
            string response = SendReceiveRFCommand("GetAmplifierState", SpiCommand.ReadAmplifier);
            // A reply that does not parse as an integer is reported through ThrowIoException. Any
            // parsed integer is cast to AmplifierState without a range check.
            if (parseIntegerCommandResponse(response, out state, 1) != CommandResponse.OK)
                ThrowIoException("GetAmplifierState", new Exception("Error reading amplifier state: " + response));
            return (AmplifierState)state;
        }

        public bool ClearAmpFault()
        {
            if (RFControlIsStubbed())
            {
                // A faulted amplifier is left asleep; an active or sleeping one stays as it is.
                SimIOData amplifier = GetSimRFProperty("AmplifierState", AmplifierState.SleepMode);
                if ((AmplifierState)amplifier.Value > AmplifierState.SleepMode)
                    amplifier.Value = AmplifierState.SleepMode;
            }
            else
                SendReceiveRFCommand("ClearAmpFault", SpiCommand.ClearAmpFault);
            return true;
        }

        public bool EnablePulser(bool enable)
        {
            if (RFControlIsStubbed())
                GetSimRFProperty("PulserEnabled", false).Value = enable;
            else
                SendReceiveRFCommand("EnablePulser", string.Format(SpiCommand.EnablePulser, enable ? 1 : 0));
            return true;
        }

        public bool SetAmplifierGainFromXml(string gain)
        {
            // The XML is parsed before the stub check, so bad XML throws in both modes. The
            // hardware receives the gain as its integer value.
            AmplifierGain amplifierGain = CoreHelper.FromXMLString<AmplifierGain>(gain);
            if (RFControlIsStubbed())
                GetSimAmpGain().Value = amplifierGain;
            else
                SendReceiveRFCommand("SetAmplifierGain", string.Format(SpiCommand.SetAmpGain, (int)amplifierGain));
            return true;
        }

        public double GetPulserTempC()
        {
            return ReadRFTemperature("GetPulserTempC", SpiCommand.GetPulserTemp, "PulserTemp");
        }

        public double GetMainTempC()
        {
            return ReadRFTemperature("GetMainTempC", SpiCommand.GetMainBoardTemperature, "MainTempC");
        }

        private double ReadRFTemperature(string methodName, string command, string simPropertyName)
        {
            if (RFControlIsStubbed())
                return Convert.ToDouble(GetSimRFProperty(simPropertyName, 40.0).Value);

            double tempC;
            string response = SendReceiveRFCommand(methodName, command);
            if (parseDoubleCommandResponse(response, out tempC, 1) != CommandResponse.OK)
                ThrowIoException(methodName, new Exception("Error reading temperature: " + response));
            return tempC;
        }

        #endregion Amplifier (RF control on the log board)

        #region ATF

        /// <summary>
        /// An ATF is the IO node with that ID; with no such node it counts as stubbed only in
        /// simulation.
        /// </summary>
        private bool IsATFStubbed(int id, out NodeAddress address)
        {
            // Missing IO node configuration or no node with this ID both give a null address. That
            // is an error only outside simulation.
            address = ConfigController.IONodeParameters?.IONodes?.Find(n => n.ID == id)?.Address;
            if (address == null && !ConfigController.Simulation)
                ThrowIODeviceNotFoundException(string.Format("ATF {0}", id), "ATF");
            // In simulation a missing node counts as stubbed. Otherwise the node address decides.
            return address == null || IsIoPeripheralNodeAddressStubbed(address);
        }

        private SimIOData GetSimATFProperty(int id, string propertyName)
        {
            // ATF simulated values are kept per ATF ID and default to 0.
            return GetSimIOData(SimIOData.SimIOObjectType.IOControl, "ATF", id.ToString(), propertyName, 0);
        }

        /// <summary>
        /// Sends an ATF command (or sets its simulated value) and gives the integer of the reply.
        /// </summary>
        private int ATFCommand(string methodName, int id, string simPropertyName, object simValue, string commandFormat, params object[] args)
        {
            NodeAddress address;
            if (IsATFStubbed(id, out address))
            {
                SimIOData sim = GetSimATFProperty(id, simPropertyName);
                // A null simValue marks a read, and the stored value is returned unchanged.
                // Example: stubbed SelectATFTransducer(2, 5) stores 5 under Transducer and returns
                // 5.
                if (simValue != null)
                    sim.Value = simValue;
                return Convert.ToInt32(sim.Value);
            }

            int value = 0;
            try
            {
                string result = SendReceiveSPICommand(address.SpiDeviceId, FormatCommand(address, commandFormat, args), _ioNodeErrors);
                // Reads parse an integer from the reply. Writes only check the reply status, so on
                // hardware a write returns 0, which the public setters ignore.
                CommandResponse status = simValue == null ? parseIntegerCommandResponse(result, out value, 1) : parseCommandResponse(result, out string reply, 0);
                if (status != CommandResponse.OK)
                    throw new Exception(string.Format("{0} failed: {1}", methodName, result));
            }
            catch (Exception ex)
            {
                ThrowIoException(methodName, ex);
            }
            return value;
        }

        public bool EnableATFAmplifier(int ID, bool enable)
        {
            // The simulated state becomes 1 or 0, and on hardware the enable or disable command is
            // chosen to match.
            ATFCommand("EnableATFAmplifier", ID, "AmplifierState", enable ? 1 : 0, enable ? SpiCommand.EnableATFAmplifier : SpiCommand.DisableATFAmplifier);
            return true;
        }

        public int GetATFAmplifierState(int id)
        {
            return ATFCommand("GetATFAmplifierState", id, "AmplifierState", null, SpiCommand.GetATFAmplifierState);
        }

        public bool SelectATFTransducer(int ID, int transducerID)
        {
            ATFCommand("SelectATFTransducer", ID, "Transducer", transducerID, SpiCommand.SelectATFTransducer, transducerID);
            return true;
        }

        public int GetSelectedATFTransducer(int id)
        {
            return ATFCommand("GetSelectedATFTransducer", id, "Transducer", null, SpiCommand.GetATFCurrentTransducer);
        }

        public bool EnableATFCounter(int ID)
        {
            ATFCommand("EnableATFCounter", ID, "CounterState", 1, SpiCommand.EnableATFCounter);
            return true;
        }

        public bool DisableATFCounter(int ID)
        {
            ATFCommand("DisableATFCounter", ID, "CounterState", 0, SpiCommand.DisableATFCounter);
            return true;
        }

        public int GetATFCounterState(int id)
        {
            return ATFCommand("GetATFCounterState", id, "CounterState", null, SpiCommand.GetATFCounterState);
        }

        public bool ResetATFCounter(int ID)
        {
            // On a stubbed ATF the simulated Count goes back to 0.
            ATFCommand("ResetATFCounter", ID, "Count", 0, SpiCommand.ResetATFCounter);
            return true;
        }

        public bool SetATFMaxCount(int ID, int maxCount)
        {
            ATFCommand("SetATFMaxCount", ID, "MaxCount", maxCount, SpiCommand.SetATFMaxCount, maxCount);
            return true;
        }

        #endregion ATF

        #region EEPROM

        private NodeAddress RFEEPromAddress
        {
            // A new address for the secondary CAN bus node is built on every read of this
            // property.
            get { return new NodeAddress(CanBusID.Secondary); }
        }

        public bool UpdateTransducerEEPROMXml(string transducerXml, byte boardVersionMajor, byte boardVersionMinor, int vendorId, string productNumber)
        {
            Transducer transducer = CoreHelper.FromXMLString<Transducer>(transducerXml);
            byte[] image = EEPromData.GetTransducerEEProm(transducer, boardVersionMajor, boardVersionMinor, vendorId, productNumber);
            // The whole transducer image is written from offset 0 of the transducer EEPROM.
            return WriteEEProm(RFEEPromAddress, TRANSDUCER_EEPROM_ID, 0, image.Length, image);
        }

        /// <summary>
        /// Board record, then the pulser record stamped with appFormatVersion.
        /// </summary>
        public bool UpdatePulserEEPROMXml(string rfModuleXml, byte boardVersionMajor, byte boardVersionMinor, int vendorId, string productNumber, int appFormatVersion)
        {
            RFModule rf = CoreHelper.FromXMLString<RFModule>(rfModuleXml);
            byte[] board = new EEPromData.BoardData(BoardTypes.Pulser, boardVersionMajor, boardVersionMinor, vendorId, rf.SerialNumber, productNumber).GetBytes();
            byte[] app = new EEPromData.PulserData(rf, appFormatVersion).GetBytes(rf);
            // The image ends where the pulser record ends. Bytes between the board record and
            // appEEStart stay zero, as new arrays are zero-filled.
            byte[] image = new byte[EEPromData.appEEStart + app.Length];
            board.CopyTo(image, EEPromData.boardEEStart);
            app.CopyTo(image, EEPromData.appEEStart);
            return WriteEEProm(RFEEPromAddress, PULSER_EEPROM_ID, 0, image.Length, image);
        }

        public UInt32 GetSerialNumberFromEEPROM(NodeAddress address, int eepromID)
        {
            // Only the standard-size region from boardEEStart is read, and the serial number is
            // taken from the board record parsed from it.
            byte[] data = ReadEEProm(address, eepromID, EEPromData.boardEEStart, EEPromData.standardRegionSize);
            return new EEPromData.BoardData(0, data, true).SerialNumber;
        }

        #endregion EEPROM
    }
}
