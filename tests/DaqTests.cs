/*
 * Checks the DAQ command model against its binary structures, its XML form and its CSV result
 * exports. The shared program is a NOP followed by a three-pass loop holding one ping and one
 * eject, and it feeds the structure and XML tests. A second helper builds ResultData with two
 * three-sample raw frames and one power record, used by the serializer and CSV tests. Microsecond
 * settings are expected to become counts at 200 per microsecond, and 5 V is expected as full
 * scale. Each test instance writes to its own temporary CSV path, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.Feature;
using Mirovex.Core.Daq.ResultData;
using Xunit;

namespace Mirovex.Tests
{
    public class DaqTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own GUID-named
        /// file and no test reads another's output.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), "mvxdaq" + Guid.NewGuid().ToString("N") + ".csv");
        /// <summary>
        /// File.Delete does not throw when the file was never created, so tests that write no file
        /// need no special handling.
        /// </summary>
        public void Dispose() { File.Delete(path); }

        /// <summary>
        /// Builds the program reused by the structure and XML tests. The out parameters hand back
        /// the inner commands so each one can be converted on its own.
        /// </summary>
        static DaqProgram Program(out Ping ping, out Eject eject, out Loop loop)
        {
            var daq = new DaqProgram();
            daq.Capture.captureStart = 10f;
            daq.Capture.captureLength = 20f;
            daq.Capture.DMA.enabled = true;
            ping = new Ping { waveform = "+3=2-1", mip = true, frequency = true, amplitude = 2.5f };
            eject = new Eject { amplitude = 5f, length = 1.5f, frequency = 10f, chirp = 2f, cycles = 4, postMIP = true, constAmplitude = true, start = 1f, delay = 2f };
            // The loop is named so the XML test can find it again with GetCommandFromCommandName
            // after a round trip.
            loop = new Loop { count = 3, period = 100f, Name = "DropLoop", Commands = new List<DaqBase> { ping, eject } };
            daq.Commands = new List<DaqBase> { new NOP(), loop };
            return daq;
        }

        [Fact]
        public void DaqProgram_BuildsCommandStructures()
        {
            var daq = Program(out var ping, out var eject, out var loop);
            // ToStructure flattens the nested loop into a flat command count. The expected capture
            // values are the microsecond settings times 200: 10 becomes 2000 and 20 becomes 4000.
            var s = (DaqProgram.sDaqProgram)daq.ToStructure();
            Assert.Equal(5u, s.numCommands);   // NOP, loop start, ping, eject, loop end
            Assert.Equal(2000u, s.captureInfo.captureStart);
            Assert.Equal(4000u, s.captureInfo.captureLength);
            // Enabling DMA is expected to set the 64 bit of analyzerTypes; only that bit is
            // checked.
            Assert.Equal(64u, s.captureInfo.analyzerTypes & 64);
            Assert.Equal((ushort)PulserTriggerType.immediate, s.triggerType);

            var e = (Eject.sDaqEject)eject.ToStructure();
            Assert.Equal((ushort)DaqBase.DaqCmdType.DaqCmdType_Eject, e.header.type);
            // The same 200-per-microsecond scale applies here: length 1.5 becomes 300, start 1
            // becomes 200 and delay 2 becomes 400. The 5 V amplitude is full scale, 0xFFFF.
            Assert.Equal(300u, e.length);
            Assert.Equal(0xFFFFu, e.header.amplitude);
            Assert.Equal(200u, e.header.start);
            Assert.Equal(400u, e.header.delay);
            // The two set flags, postMIP and constAmplitude, are expected to combine into 3.
            // Frequency, chirp and cycles pass through unscaled.
            Assert.Equal(3u, e.ejectAttr);
            Assert.Equal(new[] { 10f, 2f }, new[] { e.frequency, e.chirp });
            Assert.Equal(4u, e.cycles);

            var l = (Loop.sDaqBeginLoop)loop.ToStructure();
            Assert.Equal((ushort)DaqBase.DaqCmdType.DaqCmdType_BeginLoop, l.header.type);
            Assert.Equal(3u, l.count);
            // A period of 100 us becomes 20000 counts.
            Assert.Equal(20000u, l.period);

            var p = (Ping.sDaqPing)ping.ToStructure();
            // 0x12 is expected from the mip and frequency flags. Amplitude 2.5 V is half of 65535,
            // which is 32767.5, kept as 32767.
            Assert.Equal(0x12u, p.pingAttr);
            Assert.Equal(32767u, p.header.amplitude);
            Assert.True(p.header.receive);
            Assert.Equal("+3=2-1", p.waveform);
        }

        [Fact]
        public void CommandCount_SkipsBodyOfEmptyLoop_NotOfForeverLoop()
        {
            // With count zero and forever unset, only one command is counted and the ping body is
            // dropped. Setting forever counts the begin, the ping and the end, three in all, even
            // though count stays zero.
            var daq = new DaqProgram();
            var loop = new Loop { count = 0, Commands = new List<DaqBase> { new Ping() } };
            daq.Commands = new List<DaqBase> { loop };
            Assert.Equal(1u, ((DaqProgram.sDaqProgram)daq.ToStructure()).numCommands);
            loop.forever = true;
            Assert.Equal(3u, ((DaqProgram.sDaqProgram)daq.ToStructure()).numCommands);
        }

        [Fact]
        public void EjectAmplitudeOver5V_Throws()
        {
            // The limit is checked when the structure is built, not when the property is set, so
            // the exception comes from ToStructure.
            var ex = Assert.Throws<Exception>(() => new Eject { amplitude = 5.5f }.ToStructure());
            Assert.StartsWith("Invalid Voltage", ex.Message);
        }

        [Fact]
        public void DaqProgramXml_RoundTripsNestedCommands_AndLegacyRoot()
        {
            var xml = DaqProgram.SerializeMe(Program(out _, out _, out _));
            // Each pass deserializes either the written XML or a copy whose root element is
            // renamed Program. Both root names must load into the same nested commands.
            foreach (var text in new[] { xml, xml.Replace("<DaqProgram", "<Program").Replace("</DaqProgram", "</Program") })
            {
                var back = DaqProgram.DeserializeMe(text);
                Assert.Equal(10f, back.Capture.captureStart);
                var loop = Assert.IsType<Loop>(back.GetCommandFromCommandName("DropLoop"));
                Assert.Equal(3u, loop.count);
                var ej = Assert.IsType<Eject>(loop.Commands[1]);
                Assert.Equal(1.5f, ej.length);
                Assert.True(ej.postMIP);
                Assert.Equal("+3=2-1", Assert.IsType<Ping>(loop.Commands[0]).waveform);
            }
        }

        [Fact]
        public void RoundUpDaqLoopCount_KeepsFactorableCounts_RoundsOthersUp()
        {
            // Counts that already factor are returned unchanged, while 4099 is expected to be
            // raised to 4100.
            Assert.Equal(4095u, DaqBase.RoundUpDaqLoopCount(4095));
            Assert.Equal(8190u, DaqBase.RoundUpDaqLoopCount(8190));
            Assert.Equal(4100u, DaqBase.RoundUpDaqLoopCount(4099));   // prime: 2 x 2050
        }

        [Fact]
        public void CreatePingMap_IndexesPingsThroughNestedLoops()
        {
            var daq = new DaqProgram();
            var b = new Ping { Name = "B", dma = true };
            var inner = new Loop { count = 2, Commands = new List<DaqBase> { b } };
            var drop = new Loop { count = 5, Name = "DropLoop", Commands = new List<DaqBase> { new Ping(), inner, new Loop { count = 2 } } };
            daq.Commands = new List<DaqBase> { new Ping(), drop };
            // The top-level ping comes before DropLoop, so before is 1. One pass of DropLoop
            // yields its plain ping plus B twice from the count-2 inner loop, three pings; the
            // empty count-2 loop adds none. Only B passes IsDmaPing, at positions 1 and 2 of the
            // pass, and each repetition is named B[0] and B[1].
            DaqBase.CreatePingMap(daq, DaqBase.IsDmaPing, out int before, out int perCycle, out var idx, out var names);
            Assert.Equal(1, before);
            Assert.Equal(3, perCycle);
            Assert.Equal(new[] { 1, 2 }, idx);
            Assert.Equal(new[] { "B[0]", "B[1]" }, names);
        }

        static byte[] Bytes<T>(T value)
        {
            // Marshals a struct into a byte array sized by Marshal.SizeOf. The buffer is pinned so
            // StructureToPtr can write through its address, and the handle is freed in finally
            // even if marshalling throws. false is passed because the fresh buffer holds no
            // earlier structure to release.
            var b = new byte[Marshal.SizeOf(typeof(T))];
            var h = GCHandle.Alloc(b, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(value, h.AddrOfPinnedObject(), false); } finally { h.Free(); }
            return b;
        }

        static ResultData Results()
        {
            var seg = new DaqCaptureSeg { startSegment = 1f, segmentLength = 0.015625f };   // 3 samples
            var rd = new ResultData { Segment = seg };
            // Each frame holds three 16-bit samples, copied into six bytes in the platform's byte
            // order and added as a raw record. Frame 0 gets time stamp 12345 and frame 1 gets 200.
            var raw = new short[][] { new short[] { 1, 2, 3 }, new short[] { 4, 5, 6 } };
            for (ushort f = 0; f < 2; f++)
            {
                var data = new byte[6];
                Buffer.BlockCopy(raw[f], 0, data, 0, 6);
                rd.AddData(seg, CaptureResultType.CaptureResultTypeRaw, 6, data,
                    new DaqResultHeader.ResultsHeader { frameNumber = f, timeStamp = f == 0 ? 12345u : 200u });
            }
            // The power record holds a sum of squared counts of 400 over 100 samples, so the
            // expected RMS in the wave export is sqrt(400 / 100) = 2.
            var pw = Bytes(new DaqPowerResult.sPowereResults { sumOfSquaredVolts = 400, numSamples = 100 });
            rd.AddData(seg, CaptureResultType.CaptureResultTypePower, pw.Length, pw, new DaqResultHeader.ResultsHeader());
            return rd;
        }

        [Fact]
        public void ResultData_SerializesAndReadsBack()
        {
            var rd = Results();
            rd.FrameResults[0].FrameFeatures = new List<Feature> { new Feature(FeatureEnum.SR, 0.5, 100) };
            // Features and a one-ping DMA result with one row of two values are added so the round
            // trip covers each part the serializer writes.
            rd.DmaResult = new DaqDmaResult(1);
            rd.DmaResult.AddFrequency(0, new ushort[] { 7, 8 });
            var back = SaveResultsUtility.DeSerializeResultsData(SaveResultsUtility.SerializeResultsData(rd));
            Assert.Equal(new short[] { 4, 5, 6 }, back.FrameResults[1].RawData);
            Assert.Equal(12345u, back.FrameResults[0].ResultTypeSegmentHeaders[CaptureResultType.CaptureResultTypeRaw].TimeStamp);
            Assert.Equal(400, back.FrameResults[0].Power.SumOfSquaredVoltsInCounts);
            Assert.Equal(FeatureEnum.SR, back.FrameResults[0].FrameFeatures.Single().FeatureType);
            Assert.Equal(new ushort[] { 7, 8 }, back.DmaResult.image[0][0]);
            // Text that is not results XML is expected to yield null rather than throw.
            Assert.Null(SaveResultsUtility.DeSerializeResultsData("<not-results/>"));
        }

        [Fact]
        public void SaveWaveData_WritesSamplesTimeStampsAndPower()
        {
            // An empty ResultData throws with this exact message. In the expected CSV each frame
            // gets one column and the times step by about 0.005 us from the 1 us segment start.
            // Time stamps follow divided by 100, so 12345 becomes 123.45 and 200 becomes 2, and
            // the power block comes last.
            Assert.Equal("No result data.", Assert.Throws<Exception>(() => SaveResultsUtility.SaveWaveData(path, new ResultData(), null, false, false, false)).Message);
            SaveResultsUtility.SaveWaveData(path, Results(), null, false, false, false);
            Assert.Equal(new[] { "Time(us),Frame0,Frame1", "1.000,1,4", "1.005,2,5", "1.010,3,6", "", "TimeStamp(Us),123.45,2", "",
                "PowerCapture,Frame1.0", "sumOfSquaredVoltage (Counts),400", "numSamples,100", "RMSVoltage (Counts),2" }, File.ReadAllLines(path));
        }

        [Fact]
        public void SaveMipData_WritesMipValuesAndStatus()
        {
            var rd = Results();
            // Only frame 1 gets MIP data, so the export is expected to label Frame1.1 and write no
            // PrePing block. The status block follows with its ejectCount.
            rd.FrameResults[1].MIPData = new DaqMipResult { type = DaqMipResult.MipType.MipMeasurement, width = 7.5f };
            using (var w = new StreamWriter(path))
                SaveResultsUtility.SaveMipData(w, rd, new DaqMipStatus { ejectCount = 3 });
            var lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "", "MIP Data,MipMeasurement", ",Frame1.1", "TimeStamp Us," }, lines.Take(4));
            Assert.Contains("width,7.5", lines);
            Assert.DoesNotContain(lines, x => x.StartsWith("MIP Data,PrePing"));
            Assert.Contains("MIP Status,1", lines);
            Assert.Contains("ejectCount,3", lines);
        }

        [Fact]
        public void SaveFrequencyData_WritesSpectrumAndNulls()
        {
            var rd = Results();
            rd.FrameResults[0].FrequencyData = new DaqFrequencyResult
            {
                type = DaqFrequencyResult.FrequencyType.NullSpacing, startTimeUs = 2, lengthUs = 3,
                startingFrequencyMhz = 10, endingFrequencyMhz = 73,
                data = Enumerable.Range(0, 64).Select(i => (ushort)(i * 2)).ToArray(), nulls = new float[] { 5, 20 }
            };
            using (var w = new StreamWriter(path))
                SaveResultsUtility.SaveFrequencyData(w, rd);
            var lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "", "Frequency Analysis - NullSpacing", "StartTime,2", "EndTime,5", "FrequencyMhz,Frame1.0", "10.000,0", "11.000,2" }, lines.Take(7));
            Assert.Equal("73.000,126", lines[68]);
            Assert.Equal(new[] { "min1,15", "min2,30", "nulls[0],15", "nulls[1],30" }, lines.Skip(70));
        }

        [Fact]
        public void SaveDMAData_WritesEachPingUntilOneHasNoData()
        {
            var rd = Results();
            // There are three ping slots: ping 0 gets two rows, ping 1 none and ping 2 one. The
            // export is expected to stop at the first empty ping, so only ping 0 is written. That
            // gives five lines: a blank line, its title, a header of 64 frequency indexes and two
            // rows.
            rd.DmaResult = new DaqDmaResult(3);
            var a = Enumerable.Range(0, 64).Select(i => (ushort)i).ToArray();
            rd.DmaResult.AddFrequency(0, a);
            rd.DmaResult.AddFrequency(0, Enumerable.Reverse(a).ToArray());
            rd.DmaResult.AddFrequency(2, a);   // after an empty ping 1: not written
            using (var w = new StreamWriter(path))
                SaveResultsUtility.SaveDMAData(w, rd);
            var lines = File.ReadAllLines(path);
            Assert.Equal(5, lines.Length);
            Assert.Equal("DMA Results Ping Index 0", lines[1]);
            Assert.Equal("PowerIndex," + string.Join(",", a.Select(i => "FreqIndex " + i)), lines[2]);
            Assert.Equal("0," + string.Join(",", a), lines[3]);
            Assert.Equal("1," + string.Join(",", Enumerable.Reverse(a)), lines[4]);
        }

        [Fact]
        public void SaveFeatureData_WritesOneColumnPairPerFeatureType()
        {
            var rd = Results();
            // Columns appear per feature type in first-seen order, SR then TB, each as a ToF and
            // VPP pair. Frame 1 has no SR, so its SR cells stay empty. ToF prints with four
            // decimals and no leading zero, so 0.5 becomes .5000.
            rd.FrameResults[0].FrameFeatures = new List<Feature> { new Feature(FeatureEnum.SR, 0.5, 100), new Feature(FeatureEnum.TB, 1.25, 50) };
            rd.FrameResults[1].FrameFeatures = new List<Feature> { new Feature(FeatureEnum.TB, 2, 60) };
            SaveResultsUtility.SaveFeatureData(path, rd);
            Assert.Equal(new[] { "Frame,SRToF,SRVPP,TBToF,TBVPP", "0,.5000,100,1.2500,50", "1,,,2.0000,60" }, File.ReadAllLines(path));
        }

        [Fact]
        public void ResultData_FrameNumbersNotFromZero()
        {
            var rd = new ResultData();
            var seg = new DaqCaptureSeg { startSegment = 1f, segmentLength = 0.015625f };
            // Frames are added as 2 then 1, and FrameResults is indexed by frame number rather
            // than by position. GetFeatures gives one entry per frame in frame order, with 0.0 for
            // frame 1, which has no SR. The GetAllFeatures keys come back sorted as 1, 2, and the
            // frame without features gets no row in the file.
            foreach (ushort f in new ushort[] { 2, 1 })
                rd.AddData(seg, CaptureResultType.CaptureResultTypeRaw, 6, new byte[6], new DaqResultHeader.ResultsHeader { frameNumber = f });
            rd.FrameResults[2].FrameFeatures = new List<Feature> { new Feature(FeatureEnum.SR, 0.5, 100) };
            Assert.Equal(new[] { 0.0, 0.5 }, rd.GetFeatures(FeatureEnum.SR).Select(x => x.ToF));
            Assert.Equal(new[] { 1, 2 }, rd.GetAllFeatures().Keys);
            SaveResultsUtility.SaveFeatureData(path, rd);
            Assert.Equal(new[] { "Frame,SRToF,SRVPP", "1,.5000,100" }, File.ReadAllLines(path));   // rows count the frames
        }

        [Fact]
        public void Waveforms_FromProgramGenerateXml()
        {
            // Waveforms builds its XML from the program, and deserializing that XML must keep the
            // program name.
            var w = new Waveforms(new DaqProgram { Name = "W" });
            Assert.Equal("W", DaqProgram.DeserializeMe(w.WaveformXml).Name);
        }
    }
}
