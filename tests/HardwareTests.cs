/*
 * Tests the DAQ hardware classes directly, without the server. Programs are compiled through
 * Pulser, simulated capture records are fed to AFE, and the result buffers it fills are checked.
 * The other tests cover Pulser mode and lookup-table round trips, firmware loading onto a
 * simulated SPI node, and SpiMessageQueue blocking. Compile builds a DaqProgram around a DropLoop.
 * Result, Samples and Frequency build the raw records, and their frame numbers decide where AFE
 * stores the data. The class belongs to one xUnit collection, so its tests do not run in parallel
 * with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Daq.Spi.Device;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Xunit;

namespace Mirovex.Tests
{
    // The libMirovexDAQ stand-in keeps one driver state per process, so these run one at a time.
    [Collection("libMirovexDAQ")]
    public class HardwareTests
    {
        const string W = "+3=2-1";

        // Compiles a program whose DropLoop runs count times over the pings, through the driver.
        static Waveforms Compile(Action<DaqProgram> setup, uint count, params Ping[] pings)
        {
            var daq = new DaqProgram();
            // Every program gets a capture length of 20 before setup runs.
            daq.Capture.captureLength = 20f;
            // The program is a NOP followed by the DropLoop, which repeats the given pings count
            // times.
            daq.Commands = new List<DaqBase> { new NOP(), new Loop { Name = DaqBase.CommandReferenceNames.DropLoop.ToString(), count = count, Commands = pings.Cast<DaqBase>().ToList() } };
            // setup runs after the base program is built, so it can change capture, DMA, DVA and
            // analyzer settings.
            setup(daq);
            // Pulser compiles the program, and its handle and expected frame count are copied into
            // the Waveforms that AFE runs. For example, a count of 2 with one ping gives
            // TotalFrames 2.
            var pulser = new Pulser(false, null);
            pulser.DownloadAndCompileDaqProgram(daq);
            return new Waveforms(daq) { ProgramHandle = pulser.CurrentDAQProgramHandle, TotalFrames = pulser.ExpectedFrameCount };
        }

        /// <summary>
        /// Wraps the bytes as a result record of the given type. The frame number goes into the
        /// header as a ushort.
        /// </summary>
        static DaqRTOSResultData Result(CaptureResultType type, int frame, byte[] data) =>
            new DaqRTOSResultData { ResultType = type, DataLength = data.Length, Data = data, Header = new DaqResultHeader.ResultsHeader { frameNumber = (ushort)frame } };

        static byte[] Samples(params short[] values)
        {
            // Copies each short into two bytes in the machine's byte order, so Samples(1, 2, 3) is
            // 6 bytes long.
            var bytes = new byte[values.Length * 2];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        static byte[] Frequency(ushort first)
        {
            // All array fields are allocated before marshalling. Only data[0] holds a value, which
            // the mapping tests use to tell frames apart.
            var s = new DaqFrequencyResult.sFrequencyResults { nulls = new ushort[4], unqualifiedNulls = new ushort[4], rtosNulls = new ushort[8], data = new ushort[64],
                overPowerStart = new byte[2], overPowerEnd = new byte[2], overPowerFrequencyPower = new float[2], peakLocations = new ushort[8] };
            s.data[0] = first;
            // Copies the struct into unmanaged memory and back into a byte array of its marshalled
            // size, giving the bytes a DMA result record carries. The unmanaged block is freed
            // after the copy.
            var bytes = new byte[Marshal.SizeOf(s)];
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            Marshal.StructureToPtr(s, p, false);
            Marshal.Copy(p, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(p);
            return bytes;
        }

        [Fact]
        public void Afe_StartsProgramAndGetsSimulatedCaptureBack()
        {
            // Raw capture, a loop count of 2 and one ping, so two frames are expected.
            var waveform = Compile(d => d.Capture.Results.analyzerTypes = new[] { AnalyzerType.ANALYZER_MASK_RAW }, 2, new Ping { waveform = W });
            Assert.Equal(2u, waveform.TotalFrames);

            var afe = new AFE(false);
            afe.SetSimulatedCaptureData(false, false, new List<DaqRTOSResultData> {
                Result(CaptureResultType.RawData, 0, Samples(1, 2, 3)), Result(CaptureResultType.RawData, 1, Samples(-4, 5, 6)) });
            // Runs the program, and the two simulated raw records are consumed as its frames.
            afe.StartDaqProgramWaitForCompletion(waveform);

            Assert.True(afe.DataReady);
            // The second argument of GetCaptureData is the frame index. The -4 comes back
            // unchanged, so samples are read as signed values.
            Assert.Equal(new short[] { 1, 2, 3 }, afe.GetCaptureData(0, 0, false));
            Assert.Equal(new short[] { -4, 5, 6 }, afe.GetCaptureData(0, 1, false));
            Assert.Equal(2, afe.GetResultTotalFrames(0));
        }

        [Fact]
        public void Afe_StopsFeedingOnceCaptureIsComplete()
        {
            // A loop count of 1 expects one frame, but two records are supplied.
            var waveform = Compile(d => d.Capture.Results.analyzerTypes = new[] { AnalyzerType.ANALYZER_MASK_RAW }, 1, new Ping { waveform = W });
            var afe = new AFE(false);
            afe.SetSimulatedCaptureData(false, false, new List<DaqRTOSResultData> {
                Result(CaptureResultType.RawData, 0, Samples(7)), Result(CaptureResultType.RawData, 1, Samples(8)) });
            afe.StartDaqProgramWaitForCompletion(waveform);

            Assert.Equal(new short[] { 7 }, afe.GetCaptureData(0, 0, false));
            // The record for frame 1 lies beyond the expected frame count, so nothing is stored
            // for it and the read gives null.
            Assert.Null(afe.GetCaptureData(0, 1, false));
        }

        [Fact]
        public void Pulser_ModeVersionAndLutsRoundTrip()
        {
            var pulser = new Pulser(false, null);
            // true puts the pulser in analog mode, and false takes it out.
            pulser.SetPulserMode(true);
            Assert.True(pulser.PulserIsInAnalogMode());
            pulser.SetPulserMode(false);
            Assert.False(pulser.PulserIsInAnalogMode());
            pulser.DisableHardwareLegacyMode();
            Assert.True(pulser.LegacyModeDisabled());
            Assert.StartsWith("WFG", pulser.GetVersionString());

            // Each table has 512 entries. The chirp values go up to 511 * 7 = 3577, the eq values
            // set bit 14 plus the index, and the gains run from 0 up to 511/512. Each upload must
            // equal its download exactly, floats included.
            var chirp = Enumerable.Range(0, 512).Select(i => (ushort)(i * 7)).ToArray();
            pulser.DownloadChirpLUTList(chirp);
            Assert.Equal(chirp, pulser.UploadChirpLUTList());
            var eq = Enumerable.Range(0, 512).Select(i => (ushort)(1 << 14 | i)).ToArray();
            pulser.DownloadTransducerEqLUTList(eq);
            Assert.Equal(eq, pulser.UploadTransducerEqLUTList());
            var gain = Enumerable.Range(0, 512).Select(i => i / 512f).ToArray();
            pulser.DownloadOutputVoltageGainLUTList(gain);
            Assert.Equal(gain, pulser.UploadOutputVoltageGainLUTList());
        }

        [Fact]
        public void NodeLoader_LoadsImageOverSpi()
        {
            // NodeLoader reads its images from /public/NodeImages/<hardware major>/
            bool existed = Directory.Exists("/public");
            string file = "/public/NodeImages/000/IONode.X.production.hex";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // two data records (at 0 and 4) and the end record
            File.WriteAllLines(file, new[] { ":0400000001020304F2", ":02000400AABB95", ":00000001FF" });
            try
            {
                var transport = new SpiTransport();
                // The node is registered in the transport under its address key. Its Flash and
                // InBootloader state are what the assertions read.
                var node = new SpiTransport.Node { TypeMask = 0x20 };
                transport.Nodes["0 B I 0 0"] = node;
                // The loader talks to the IO node at index 0 on Can1 through an SPI instance built
                // over the transport.
                var loader = new NodeLoader(new SPI(new CoreLogger(), transport), new NodeAddress(CanBusID.Can1, NodeType.IO, 0));

                // The node's flash must hold the payloads of both data records back to back, and
                // the node must have left the bootloader.
                Assert.True(loader.LoadNode());
                Assert.Equal(new byte[] { 1, 2, 3, 4, 0xAA, 0xBB }, node.Flash);
                Assert.False(node.InBootloader);
                Assert.Contains(transport.Sent, s => s.StartsWith("0: B I 0 0 \x01" + "07"));   // reset into the bootloader
                // With the flash matching the image, verification succeeds.
                Assert.True(loader.VerifyImage(true));

                // One extra byte in the node's flash makes it differ from the image.
                node.Flash.Add(0);
                Assert.False(loader.VerifyImage(true));   // a CRC mismatch in quiet mode is only false
            }
            finally
            {
                // Removes just the file if /public already existed, otherwise the whole tree this
                // test created.
                if (existed) File.Delete(file); else Directory.Delete("/public", true);
            }
        }

        [Fact]
        public void FrameMapper_MapsDmaFramesToPingDelays()
        {
            // 2 powers (loop cycles) x 2 ping delays
            var waveform = Compile(d => { d.Capture.DMA.enabled = true; d.Capture.DMA.maxPowers = 2; d.Capture.Results.analyzerTypes = new[] { AnalyzerType.ANALYZER_MASK_RAW }; }, 2,
                new Ping { waveform = W, dma = true }, new Ping { waveform = W, dma = true });
            // 2 powers times 2 pings gives four frames. Frame f gets a DMA record with data[0] = f
            // + 1, followed by a raw record.
            var results = new List<DaqRTOSResultData>();
            for (int f = 0; f < 4; f++)
            {
                results.Add(Result(CaptureResultType.CAP_DMA_RESULT, f, Frequency((ushort)(f + 1))));
                results.Add(Result(CaptureResultType.RawData, f, Samples(0)));
            }
            var afe = new AFE(false);
            afe.SetSimulatedCaptureData(true, false, results);
            afe.StartDaqProgramWaitForCompletion(waveform);

            // The image is indexed by ping delay, then by power. Frames 0 and 2 (values 1, 3) go
            // to the first ping and frames 1 and 3 (values 2, 4) to the second, so frames
            // alternate between pings within each loop cycle.
            var image = afe.GetResultBuffer(0).DmaResult.image;
            Assert.Equal(new ushort[] { 1, 3 }, image[0].Select(d => d[0]));
            Assert.Equal(new ushort[] { 2, 4 }, image[1].Select(d => d[0]));
        }

        [Fact]
        public void FrameMapper_MapsDvaEnvelopesPerDrop()
        {
            // 2 drops (loop cycles) of 2 pings each
            var waveform = Compile(d => { d.Capture.DVA.enabled = true; d.Capture.DVA.dropSampleRate = 1; d.Capture.DVA.compressedEnvolopeLength = 2; d.Capture.DVA.compressionFactor = 2; }, 2,
                new Ping { waveform = W, dva = true }, new Ping { waveform = W, dva = true });
            var results = new List<DaqRTOSResultData>();
            for (int f = 0; f < 4; f++)
            {
                // Frame f carries the envelope samples 10f, 10f + 2, 4, 6. With a compression
                // factor of 2, each pair is averaged: frame 0 gives (0 + 2) / 2 = 1 and (4 + 6) /
                // 2 = 5, and frame 1 gives 11 and 5.
                results.Add(Result(CaptureResultType.CAP_ENVELOPE_RESULT, f, Samples((short)(10 * f), (short)(10 * f + 2), 4, 6)));
                results.Add(Result(CaptureResultType.RawData, f, Samples(0)));
            }
            var afe = new AFE(false);
            afe.SetSimulatedCaptureData(true, false, results);
            afe.StartDaqProgramWaitForCompletion(waveform);

            var dva = afe.GetResultBuffer(0).DvaResults;
            // Drop 0 holds frames 0 and 1, and drop 1 holds frames 2 and 3.
            Assert.Equal(new[] { 0, 1 }, dva.Select(r => r.dropIndex));
            Assert.Equal(new[] { new[] { 1f, 5f }, new[] { 11f, 5f } }, dva[0].envelopes);
            Assert.Equal(new[] { new[] { 21f, 5f }, new[] { 31f, 5f } }, dva[1].envelopes);

            // one ping a drop: that ping is also the drop's last
            var single = Compile(d => { d.Capture.DVA.enabled = true; d.Capture.DVA.dropSampleRate = 1; d.Capture.DVA.compressedEnvolopeLength = 2; d.Capture.DVA.compressionFactor = 2; }, 2,
                new Ping { waveform = W, dva = true });
            afe = new AFE(false);
            // Take(4) keeps the envelope and raw records of frames 0 and 1. With one ping per
            // drop, each frame forms its own drop.
            afe.SetSimulatedCaptureData(true, false, results.Take(4).ToList());
            afe.StartDaqProgramWaitForCompletion(single);
            Assert.Equal(new[] { 0, 1 }, afe.GetResultBuffer(0).DvaResults.Select(r => r.dropIndex));
        }

        [Fact]
        public void SpiMessageQueue_GetWaitsAfterAStaleSignal_ShutdownWakesEveryReader()
        {
            var q = new SpiMessageQueue();
            // Messages come back in the order they were added.
            q.Add(new SpiMessage(SpiDeviceId.IO, true, 0, "a"));
            q.Add(new SpiMessage(SpiDeviceId.IO, true, 0, "b"));
            Assert.Equal("a", q.Get().message);
            Assert.Equal("b", q.Get().message);
            // The queue is empty now. A Get on another task must block rather than return early,
            // and it returns "c" once "c" is added.
            var waiting = System.Threading.Tasks.Task.Run(() => q.Get());
            Assert.False(waiting.Wait(300));
            q.Add(new SpiMessage(SpiDeviceId.IO, true, 0, "c"));
            Assert.True(waiting.Wait(2000));
            Assert.Equal("c", waiting.Result.message);

            // Two readers block on the empty queue. Shutdown must release both within 2 s, each
            // with a null result.
            var readers = new[] { System.Threading.Tasks.Task.Run(() => q.Get()), System.Threading.Tasks.Task.Run(() => q.Get()) };
            System.Threading.Thread.Sleep(200);
            q.Shutdown();
            Assert.True(System.Threading.Tasks.Task.WaitAll(readers, 2000));
            Assert.All(readers, r => Assert.Null(r.Result));
        }
    }
}
