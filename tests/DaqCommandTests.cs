using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.Feature;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// DAQ commands through the command dispatch, captures fed by SetSimulatedCaptureData to the driver
    /// stand-in: two frames, peaks at 100/300/700/900/1100 (tenths of a sample) of 500/2047/300/800/400,
    /// peak 1 saturated in frame 0; capture window 10..30 us, so adjusted peaks are 20000 on.
    /// </summary>
    [Collection("libMirovexDAQ")]
    public class DaqCommandTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture _server;
        public DaqCommandTests(ServerFixture server) => _server = server;

        /// <summary>
        /// DropLoop runs its one ping twice, which the disassembly reports as two frames, matching
        /// the two frames of Data. DMA and DVA are enabled only for a program named Drop. The
        /// analyzer masks decide which results can be read, e.g. GetSmoothEnvelope stays null when
        /// no mask asks for it.
        /// </summary>
        static string Xml(string name, params AnalyzerType[] types)
        {
            var daq = new DaqProgram { Name = name };
            daq.Capture.captureStart = 10f;
            daq.Capture.captureLength = 20f;
            daq.Capture.Results.analyzerTypes = types;
            daq.Capture.DMA.enabled = daq.Capture.DVA.enabled = name == "Drop";
            daq.Capture.DMA.maxPowers = 2;
            daq.Capture.DVA.dropSampleRate = daq.Capture.DVA.compressionFactor = 1;
            daq.Capture.DVA.compressedEnvolopeLength = 2;
            var ping = new Ping { waveform = "+3=2-1", amplitude = 2.5f, dma = true, dva = true };
            daq.Commands = new List<DaqBase> { new Loop { Name = "DropLoop", count = 2, period = 100f, Commands = new List<DaqBase> { ping } } };
            return DaqProgram.SerializeMe(daq);
        }

        /// <summary>
        /// The time stamp is 1000 plus the frame number, so frame 1's header reads back 1001.
        /// </summary>
        static DaqRTOSResultData R(CaptureResultType type, int frame, byte[] data) =>
            new DaqRTOSResultData { ResultType = type, DataLength = data.Length, Data = data, Header = new DaqResultHeader.ResultsHeader { frameNumber = (ushort)frame, timeStamp = (uint)(1000 + frame) } };

        static byte[] Bytes(object structure)
        {
            int size = Marshal.SizeOf(structure);
            IntPtr p = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(structure, p, false);
            var bytes = new byte[size];
            Marshal.Copy(p, bytes, 0, size);
            Marshal.FreeHGlobal(p);
            return bytes;
        }

        /// <summary>
        /// Per frame: five peaks, with mask 2 (bit 1) marking peak 1 saturated in frame 0 only; a
        /// frequency result starting at 6 + frame MHz; and envelope and raw samples as
        /// little-endian 16-bit values whose last sample depends on the frame, e.g. frame 1 gives
        /// envelope 1, 2, 4 and raw 10, 21.
        /// </summary>
        static List<DaqRTOSResultData> Data()
        {
            var data = new List<DaqRTOSResultData>();
            for (int f = 0; f < 2; f++)
            {
                var peaks = new ResultDataFrame.sPeakResults { saturatedPeakMask = f == 0 ? 2 : 0, totalPeaks = 5, peaks = new int[32], peakValues = new short[32] };
                new[] { 100, 300, 700, 900, 1100 }.CopyTo(peaks.peaks, 0);
                new short[] { 500, 2047, 300, 800, 400 }.CopyTo(peaks.peakValues, 0);
                var freq = new DaqFrequencyResult.sFrequencyResults { startingFrequencyMhz = 6 + f, endingFrequencyMhz = 12, nulls = new ushort[DaqFrequencyResult.MAX_FREQUENCY_NULLS], unqualifiedNulls = new ushort[DaqFrequencyResult.MAX_FREQUENCY_NULLS], rtosNulls = new ushort[DaqFrequencyResult.MAX_RTOS_NULLS], data = new ushort[DaqFrequencyResult.NUM_SPECTURM_DATA_POINTS], overPowerStart = new byte[2], overPowerEnd = new byte[2], overPowerFrequencyPower = new float[2], peakLocations = new ushort[8] };
                data.Add(R(CaptureResultType.MinMaxData, f, Bytes(peaks)));
                data.Add(R(CaptureResultType.FrequencyMeasurement, f, Bytes(freq)));
                data.Add(R(CaptureResultType.Envelope, f, new byte[] { 1, 0, 2, 0, (byte)(3 + f), 0 }));
                data.Add(R(CaptureResultType.RawData, f, new byte[] { 10, 0, (byte)(20 + f), 0 }));
            }
            return data;
        }

        const AnalyzerType Raw = AnalyzerType.ANALYZER_MASK_RAW, Peaks = AnalyzerType.ANALYZER_MASK_PEAKS, Envelope = AnalyzerType.ANALYZER_MASK_ENVELOPE, Frequency = AnalyzerType.ANALYZER_MASK_FREQUENCY;

        /// <summary>
        /// All four analyzers unless types are given; the synchronous trigger must succeed, and the
        /// data is then ready at once.
        /// </summary>
        void Capture(string program = "Echo", params AnalyzerType[] types)
        {
            _server.Call("SetWaveformXml", program, Xml(program, types.Length == 0 ? new[] { Raw, Peaks, Envelope, Frequency } : types), true);
            _server.Call("SetSimulatedCaptureData", true, false, Data());
            Assert.True((bool)_server.Call("TriggerWaveformCaptureData", program, 5u, 0u));
        }

        // a result the dispatch sends as XML is read back into its type
        T Get<T>(string command, params object[] args)
        {
            object result = _server.Call(command, args);
            return result is string xml && typeof(T) != typeof(string) ? xml.FromXMLString<T>() : (T)result;
        }

        static void Error(ErrorCode code, Action call)
        {
            Assert.Equal((int)code, Assert.Throws<CoreException>(call).Code);
        }

        [Fact]
        public void WaveformPrograms_SetSeveralAndDisassemble()
        {
            Assert.True((bool)_server.Call("SetWaveformXml", "Echo", Xml("Echo", Raw), true));
            Assert.True((bool)_server.Call("SetMultipleWaveformXml", new List<string> { Xml("A", Raw), Xml("B") }));
            Assert.Contains("frames 2", (string)_server.Call("GetWaveformDisassembly", 0));
            Assert.True((bool)_server.Call("TriggerWaveformCaptureData", "A", 5u, 0u));
            // the first of several programs releases those set before
            Error(ErrorCode.INVALID_DAQ_PROGRAM, () => _server.Call("TriggerWaveformCaptureData", "Echo", 5u, 0u));
            Error(ErrorCode.INVALID_DAQ_PROGRAM, () => _server.Call("SetWaveformXml", "Bad", "<DaqProgram", true));
        }

        [Fact]
        public void Capture_SimulatedFramesCollectedWaitedAndReleased()
        {
            Capture();
            Assert.True((bool)_server.Call("IsCaptureDataReady"));
            Assert.False((bool)_server.Call("IsCaptureDataError"));
            // Frame 1's raw samples are 10 and 20 + 1; after ReleaseCaptureData the same read
            // gives null.
            Assert.Equal(new short[] { 10, 21 }, (short[])_server.Call("GetCaptureData", 0, 1, false));
            Assert.True((bool)_server.Call("ReleaseCaptureData", 0, false));
            Assert.Null(_server.Call("GetCaptureData", 0, 1, false));

            // Fresh frames for the asynchronous trigger; frame 1's five peaks are counted until
            // every async buffer is released, after which the count is 0.
            _server.Call("SetSimulatedCaptureData", true, false, Data());
            Assert.True((bool)_server.Call("TriggerWaveform", 1, "Echo", false, false, 5u, 0u, false, 0));
            Assert.True((bool)_server.Call("WaitForCaptureDataReady", 2000u));
            Assert.True((bool)_server.Call("WaitForProgramToComplete", 100u));
            Assert.Equal(5u, (uint)_server.Call("GetTotalPeaks", 1, 1));
            Assert.True((bool)_server.Call("ReleaseAllAsyncCaptureBuffers", false));
            Assert.Equal(0u, (uint)_server.Call("GetTotalPeaks", 1, 1));
            Assert.True((bool)_server.Call("StopDaqProgram"));
        }

        [Fact]
        public void Results_PeaksEnvelopesFrequencyHeadersAndSelection()
        {
            Capture();
            Assert.Equal(new short[] { 500, 2047, 300, 800, 400 }, (short[])_server.Call("GetPeakValues", 0, 0));
            Assert.Equal(new[] { 100, 300, 700, 900, 1100 }, (int[])_server.Call("GetAFEPeaks", 0, 0));
            Assert.Equal(new[] { 20100, 20300, 20700, 20900, 21100 }, (int[])_server.Call("GetAdjustedPeaks", 0, 0));
            // Mask 2 has only bit 1 set, so only peak 1 of frame 0 reads as saturated.
            Assert.Equal(new[] { false, true, false, false, false }, Get<bool[]>("GetPeakIsSaturated", 0, 0));
            // Frame 1's envelope bytes 1,0 2,0 4,0 read as 1, 2, 4, and its frequency starts at 6
            // + 1 = 7.
            Assert.Equal(new short[] { 1, 2, 4 }, (short[])_server.Call("GetHilbertEnvelope", 0, 1));
            Assert.Null(_server.Call("GetSmoothEnvelope", 0, 1));   // not requested
            Assert.Equal(7f, Get<DaqFrequencyResult>("GetFrequencyResult", 0, 1).startingFrequencyMhz);
            var header = Get<DaqResultHeader>("GetResultHeader", 0, (int)CaptureResultType.Envelope, 1);
            Assert.Equal(1001u, header.TimeStamp);
            Assert.Equal((ushort)1, header.FrameNumber);
            // Exactly two results come back, raw data and peaks, all from frame 1; the peaks fed
            // as MinMaxData are expected typed CaptureResultTypePeaks.
            var selected = (List<DaqRTOSResultData>)_server.Call("GetSelectedDaqRTOSResultData", 0, new[] { 0, 2 }, new[] { 1 }, 2, 0, 5);
            Assert.Equal(new[] { CaptureResultType.RawData, CaptureResultType.CaptureResultTypePeaks }, selected.Select(r => r.ResultType).OrderBy(t => t).ToArray());
            Assert.All(selected, r => Assert.Equal(1, r.Header.frameNumber));
            // Data feeds no MIP or power result, so these read null and 0.0, while the MIP status
            // is still returned.
            Assert.Null(_server.Call("GetMIP", 0, 0));
            Assert.Equal(0.0, (double)_server.Call("GetPower", 0, 0));
            Assert.NotNull(_server.Call("GetDaqMipStatus", 10u));
        }

        [Fact]
        public void DmaAndDva_MappedFromTheDropLoopPings()
        {
            // Only a program named Drop enables DMA and DVA; its loop runs the DVA ping twice,
            // giving two DVA results.
            Capture("Drop", Envelope, Frequency);
            Assert.NotNull(_server.Call("GetDMAResult", 0));
            Assert.Equal(2, ((List<DaqDvaResult>)_server.Call("GetDVAResults", 0)).Count);
        }

        [Fact]
        public void Features_PingAndCollect_OneListPerFeatureAndFrame()
        {
            // Ping analyzes the fresh frames with the stored fdml named default, which yields BB,
            // TB and SR lists with one entry per frame.
            _server.Call("SetWaveformXml", "Echo", Xml("Echo", Raw, Peaks), true);
            _server.Call("SetSimulatedCaptureData", true, false, Data());
            var features = Get<List<List<Feature>>>("Ping", "Echo", "default");
            Assert.Equal(new[] { FeatureEnum.BB, FeatureEnum.TB, FeatureEnum.SR }, features.Select(l => l[0].FeatureType).ToArray());
            Assert.All(features, l => Assert.Equal(2, l.Count));
            // BB is peak 0: adjusted 20100, and with the 10 us window start at 20000, i.e. 2000
            // units per microsecond, 20100 / 2000 = 10.05 us.
            Assert.Equal(10.05, features[0][0].ToF, 6);
            Assert.True(features[1][0].IsSaturated);
            Assert.False(features[1][1].IsSaturated);

            // Collecting needs fresh frames and empties the buffer afterwards; peak 1's 20300
            // gives 20300 / 2000 = 10.15 us.
            _server.Call("SetSimulatedCaptureData", true, false, Data());
            var samples = (CollectedSamples)_server.Call("CollectSampledData", 0, true, true, "Echo", true, true, "default");
            Assert.Equal(10.15, samples.AnalyzedFeatures[1].AdjustedPeaksMicroSeconds[1], 6);
            Assert.Null(_server.Call("GetPeakValues", 0, 0));   // buffer cleared
            Error(ErrorCode.InvalidParameter, () => _server.Call("GetQualifiedFeatures", 0, "NoSuchFdml"));
            Error(ErrorCode.InvalidParameter, () => _server.Call("GetQualifiedFeatures", 0, ""));
        }

        static string Fdml(params FdmlFeature[] features) => CoreHelper.ToXMLString(new Fdml { Name = "t", DefinedFeatures = features.ToList() }, false);

        [Fact]
        public void Features_QualifyOnAmplitudeSpacingAndMaximum()
        {
            Capture();
            // TB skips the saturated peak over MaximumAmplitude; SR takes the highest with UseMaxAmplitude
            var f = Get<List<List<Feature>>>("GetQualifiedFeatures", 0, Fdml(new FdmlFeature(FeatureEnum.BB),
                new FdmlFeature(FeatureEnum.TB) { MaximumAmplitude = 1000 }, new FdmlFeature(FeatureEnum.SR) { UseMaxAmplitude = true }));
            // Peak values 500, 2047, 300, 800, 400: BB takes peak 0, TB passes over 2047 and takes
            // peak 2 (300), and of the peaks after it 800 at index 3 is the highest.
            Assert.Equal(new[] { 0, 2, 3 }, f.Select(l => l[0].OriginalIndex));
            // MinimumVPP; TB timed by spacing (250 ns = 500) skips peak 2; SR past its 50 ns maximum is not found
            f = Get<List<List<Feature>>>("GetQualifiedFeatures", 0, Fdml(new FdmlFeature(FeatureEnum.BB) { MinimumVPP = 600 },
                new FdmlFeature(FeatureEnum.TB, 250, 1000) { UsePlateThicknessForTBTiming = false }, new FdmlFeature(FeatureEnum.SR, 0, 50)));
            // BB: 500 is under 600, so peak 1 at 20300. TB needs 500 units more: 20700 is only 400
            // on and 20900 is 600 on, so peak 3. SR may be at most 100 units (50 ns) past 20900,
            // but the next peak, 21100, is 200 on, so its ToF stays 0.
            Assert.Equal(new[] { 1, 3 }, f.Take(2).Select(l => l[0].OriginalIndex));
            Assert.Equal(0.0, f[2][0].ToF);
        }

        [Fact]
        public void DaqErrorLog_RecordsADriverErrorAndClears()
        {
            // Cleared first, so the log holds only what this test causes.
            Assert.True((bool)_server.Call("ClearDaqErrorLog"));
            // An end-loop with no loop before it both fails SetWaveformXml and logs
            // DaqSts_UnmatchedLoops.
            var bad = new DaqProgram { Name = "Unmatched", Commands = new List<DaqBase> { new DaqEndLoop() } };
            Error(ErrorCode.INVALID_DAQ_PROGRAM, () => _server.Call("SetWaveformXml", "Unmatched", DaqProgram.SerializeMe(bad), true));
            var log = Get<List<DaqErrorLog>>("GetDaqErrorLog", DateTime.Now);
            Assert.Contains(log, e => e.sts == DaqSts.DaqSts_UnmatchedLoops);
            Assert.True((bool)_server.Call("ClearDaqErrorLog"));
            Assert.Empty(Get<List<DaqErrorLog>>("GetDaqErrorLog", DateTime.Now));
        }

        [Fact]
        public void Calibration_SettingsKeptAndFlybyWindowAdjusted()
        {
            // The speed of sound and plate thickness read back as set; the flyby adjustment is
            // only checked for being accepted.
            Assert.True((bool)_server.Call("SetServerCalibrationParameters", 2500, 1.2));
            Assert.Equal(2500, (int)_server.Call("GetSpeedOfSoundThroughPlateSetting"));
            Assert.Equal(1.2, (double)_server.Call("GetPlateThicknessInMillimeters"));
            Assert.True((bool)_server.Call("SetFlybyCaptureWindowAdjustment", 1u, 0.5f));
        }
    }
}
