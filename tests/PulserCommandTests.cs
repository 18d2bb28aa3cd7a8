using System;
using System.Linq;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// The DAQ driver stand-in keeps one global state (modes, LUTs), so these run apart from the
    /// other classes.
    /// </summary>
    [CollectionDefinition("PulserCommands", DisableParallelization = true)]
    public class PulserCommandsCollection { }

    [Collection("PulserCommands")]
    public class PulserCommandTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// {0} takes the serial number; the aperture 5, ToF focus 10 and efficiency 1 are the
        /// values the EEPROM test reads back.
        /// </summary>
        private const string TransducerXml = "<Transducer><Name>T1</Name><SerialNumber>{0}</SerialNumber><NominalApertureMm>5</NominalApertureMm><ToFFocus>10</ToFFocus><RelativeEfficiency>1</RelativeEfficiency>"
            + "<FrequencyEqualizationLUT Use=\"Interpolate\"><Lut><LUTItem1D X=\"0\" Y=\"1\" /><LUTItem1D X=\"25\" Y=\"1.5\" /></Lut></FrequencyEqualizationLUT></Transducer>";
        private readonly ServerFixture _server;

        public PulserCommandTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds an RF module with lutEntries gain points, X = i and Y = 1.i; two entries give (0,
        /// 1.0) and (1, 1.1).
        /// </summary>
        private static string RFModuleXml(string serialNumber, int lutEntries)
        {
            string items = string.Concat(Enumerable.Range(0, lutEntries).Select(i => string.Format("<LUTItem1D X=\"{0}\" Y=\"1.{0}\" />", i)));
            return "<RFModule><SerialNumber>" + serialNumber + "</SerialNumber><OutputVoltageGain Use=\"Interpolate\"><Lut>" + items + "</Lut></OutputVoltageGain></RFModule>";
        }

        private void SetSim(string propertyName, object value)
        {
            // Sets one named property on the simulated RF generator, and the call must report
            // success.
            Assert.True((bool)_server.Call("SetSimIOData", new SimIOData(SimIOData.SimIOObjectType.RFGenerator, null, null, propertyName, value)));
        }

        [Fact]
        public void VersionsAndErrors_ComeFromTheDaqDriver()
        {
            Assert.StartsWith("ANLG,", (string)_server.Call("GetAFEVersion"));
            Assert.StartsWith("WFG3,", (string)_server.Call("GetPulserVersion"));
            Assert.Contains("FPGA Version", (string)_server.Call("GetRtosAndFpgaVersion"));
            Assert.NotNull(_server.Call("GetLastAFEError"));
            Assert.NotNull(_server.Call("GetLastPulserError"));
        }

        [Fact]
        public void PulserControl_InitResetModeAndTemperatures()
        {
            Assert.True((bool)_server.Call("InitializeAFE"));
            Assert.True((bool)_server.Call("ResetPulser"));
            Assert.True((bool)_server.Call("EnablePulser", true));
            foreach (bool analog in new[] { true, false })
            {
                Assert.True((bool)_server.Call("SetPulserMode", analog));
                // The loop ends with analog false, so the pulser is left in the other mode for
                // later tests.
                Assert.Equal(analog, (bool)_server.Call("PulserIsInAnalogMode"));
            }

            // The pulser temperature is the simulated value that the RF generator's events watch.
            Assert.Equal(40.0, (double)_server.Call("GetMainTempC"));
            SetSim("PulserTemp", 75.5);
            // The value set through SetSim is read back unchanged.
            Assert.Equal(75.5, (double)_server.Call("GetPulserTempC"));
        }

        [Fact]
        public void Luts_DownloadedAndUploadedBackEqual()
        {
            // Each table holds 512 distinct values, so a reordered or cut-short upload fails the
            // equality.
            ushort[] chirp = Enumerable.Range(0, 512).Select(i => (ushort)(i * 3)).ToArray();
            ushort[] eq = Enumerable.Range(0, 512).Select(i => (ushort)(0x4000 + i)).ToArray();
            float[] gain = Enumerable.Range(0, 512).Select(i => 1f + i / 100f).ToArray();
            Assert.True((bool)_server.Call("DownloadChirpLUT", chirp));
            Assert.True((bool)_server.Call("DownloadTransducerEqLUT", eq));
            Assert.True((bool)_server.Call("DownloadOutputVoltageGainLUT", gain));
            Assert.Equal(chirp, (ushort[])_server.Call("UploadChirpLUT"));
            Assert.Equal(eq, (ushort[])_server.Call("UploadTransducerEqLUT"));
            Assert.Equal(gain, (float[])_server.Call("UploadOutputVoltageGainLUT"));

            // Gain by frequency, sampled at i * 200 / 4096 MHz in units of 1 << 14.
            Assert.True((bool)_server.Call("SetFrequencyEqualizationLutXml",
                "<LUT1D Use=\"Interpolate\"><Lut><LUTItem1D X=\"0\" Y=\"0.5\" /><LUTItem1D X=\"25\" Y=\"2\" /></Lut></LUT1D>"));
            ushort[] uploaded = (ushort[])_server.Call("UploadTransducerEqLUT");
            // i = 0 is 0 MHz with Y 0.5, so 0.5 × 16384 = 8192. i = 256 is 256 × 200 / 4096 = 12.5
            // MHz, halfway to 25, with Y 1.25, so 20480. This also replaces the equalization table
            // downloaded above.
            Assert.Equal(new ushort[] { 8192, 20480 }, new[] { uploaded[0], uploaded[256] });
        }

        [Fact]
        public void RefreshTransducerConfig_WithTheShippedConfiguration()
        {
            Assert.True((bool)_server.Call("RefreshTransducerConfig"));
        }

        [Fact]
        public void Amplifier_EnableStateAndClearFault()
        {
            Assert.True((bool)_server.Call("EnableAmplifier", true));
            Assert.Equal("Active", _server.Call("GetAmplifierState"));
            Assert.True((bool)_server.Call("ClearAmpFault"));
            // With no fault, clearing leaves the amplifier Active.
            Assert.Equal("Active", _server.Call("GetAmplifierState"));

            SetSim("AmplifierState", AmplifierState.ErrorNegativeVoltage);
            Assert.Equal("ErrorNegativeVoltage", _server.Call("GetAmplifierState"));
            Assert.True((bool)_server.Call("ClearAmpFault"));
            // After a simulated negative-voltage fault, clearing moves it to SleepMode, and
            // enabling then disabling leaves it there.
            Assert.Equal("SleepMode", _server.Call("GetAmplifierState"));
            Assert.True((bool)_server.Call("EnableAmplifier", true));
            Assert.True((bool)_server.Call("EnableAmplifier", false));
            Assert.Equal("SleepMode", _server.Call("GetAmplifierState"));
        }

        [Fact]
        public void Atf_CountersAmplifiersAndTransducersPerId()
        {
            Assert.True((bool)_server.Call("EnableATFAmplifier", 1, true));
            Assert.True((bool)_server.Call("EnableATFCounter", 1));
            Assert.True((bool)_server.Call("SelectATFTransducer", 1, 3));
            Assert.True((bool)_server.Call("SetATFMaxCount", 1, 500));
            Assert.True((bool)_server.Call("ResetATFCounter", 1));
            Assert.Equal(new[] { 1, 1, 3 }, new[] { "GetATFAmplifierState", "GetATFCounterState", "GetSelectedATFTransducer" }.Select(c => (int)_server.Call(c, 1)));
            // ID 2 still reads zeros, so each ATF setting is kept per ID; the max count and reset
            // are not read back.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { "GetATFAmplifierState", "GetATFCounterState", "GetSelectedATFTransducer" }.Select(c => (int)_server.Call(c, 2)));

            Assert.True((bool)_server.Call("EnableATFAmplifier", 1, false));
            Assert.True((bool)_server.Call("DisableATFCounter", 1));
            // Disabling brings the amplifier and counter state back to 0.
            Assert.Equal(0, (int)_server.Call("GetATFAmplifierState", 1));
            Assert.Equal(0, (int)_server.Call("GetATFCounterState", 1));
        }

        [Fact]
        public void Eeprom_UpdatesThenSerialNumbersReadBack()
        {
            // Both EEPROMs are read through the node on the secondary CAN bus.
            NodeAddress logProcessor = new NodeAddress(CanBusID.Secondary);
            Assert.True((bool)_server.Call("UpdateTransducerEEPROMXml", string.Format(TransducerXml, "123456"), (byte)1, (byte)2, 7, "AB-123456"));
            Assert.True((bool)_server.Call("UpdatePulserEEPROMXml", RFModuleXml("987654", 2), (byte)1, (byte)0, 7, "CD-654321", 1));
            // Index 0 yields the transducer's serial and index 1 the pulser's, as numbers.
            Assert.Equal(123456u, (uint)_server.Call("GetSerialNumberFromEEPROM", logProcessor, 0));
            Assert.Equal(987654u, (uint)_server.Call("GetSerialNumberFromEEPROM", logProcessor, 1));
            // The pulser record follows the board record: format 1, then 2 + 2 * 8 bytes of LUT.
            byte[] record = (byte[])_server.Call("ReadEEProm", logProcessor, 1, 64, 6);
            Assert.Equal(new byte[] { 1, 4 + 2 + 7 * 8, (byte)LUTUse.Interpolate, 2 }, record.Skip(2).ToArray());
            // The application records after the board record read back whole.
            var pulser = new EEPromData.PulserData(EEPromData.appEEStart, (byte[])_server.Call("ReadEEProm", logProcessor, 1, 0, 128), false);
            Assert.True(pulser.IsValid);
            // The two gain points from RFModuleXml come back as two LUT values.
            Assert.Equal(2, pulser.LutValues.Count);
            // Reads device 0 up to the end of the frequency-equalization region so the application
            // record and the equalization LUT parse from one buffer.
            byte[] transducer = (byte[])_server.Call("ReadEEProm", logProcessor, 0, 0, EEPromData.frequencyEqualizationRegionStart + EEPromData.frequencyEqualizationRegionSize);
            var app = new EEPromData.TransducerAppData(EEPromData.appEEStart, transducer, false);
            Assert.Equal(new[] { 5f, 10f, 1f }, new[] { app.NominalApertureMm, app.ToFFocus, app.RelativeEfficiency });
            // The equalization LUT comes from the FrequencyEqualizationLUT in TransducerXml.
            Assert.True(new EEPromData.TransducerEquLut(EEPromData.frequencyEqualizationRegionStart, transducer, false).IsValid);
        }

        [Fact]
        public void Eeprom_RejectsBadSerialOversizedLutAndUnwrittenMemory()
        {
            // A non-numeric serial number is refused as invalid data.
            var error = Assert.Throws<CoreException>(() => _server.Call("UpdateTransducerEEPROMXml", string.Format(TransducerXml, "SIM-0001"), (byte)1, (byte)0, 7, "AB-123456"));
            Assert.Equal((int)ErrorCode.EEPROM_INVALID_DATA, error.Code);
            // Serial 1 with eight LUT points, against the two accepted above, is refused with the
            // same code.
            error = Assert.Throws<CoreException>(() => _server.Call("UpdatePulserEEPROMXml", RFModuleXml("1", 8), (byte)1, (byte)0, 7, "CD-654321", 1));
            Assert.Equal((int)ErrorCode.EEPROM_INVALID_DATA, error.Code);
            // The main bus's EEPROM has nothing written, so reading a serial from it fails on its
            // data length.
            error = Assert.Throws<CoreException>(() => _server.Call("GetSerialNumberFromEEPROM", new NodeAddress(CanBusID.Main), 0));
            Assert.Equal((int)ErrorCode.EEPROM_DATA_LEN_INVALID, error.Code);
        }

        [Fact]
        public void WithoutSimulation_RFStubFlagUnansweredCommandAndUnknownAtf()
        {
            RFModule rf = _server.Server.Config.GetRFModuleParameters().RFModule;
            // Simulation is shared fixture state, and both it and the stub flag are restored in
            // finally.
            _server.Server.Config.Simulation = false;
            try
            {
                rf.RFControlIsStubbed = true;
                // With RFControlIsStubbed set, the amplifier commands succeed and read Active even
                // with simulation off.
                Assert.True((bool)_server.Call("EnableAmplifier", true));
                Assert.Equal("Active", _server.Call("GetAmplifierState"));

                // Through the SPI stand-in, which leaves it unanswered.
                rf.RFControlIsStubbed = false;
                // A null reply for AmpState? leaves the query unanswered, and the call fails with
                // Board_CommandFailed.
                _server.Server.Transport.Replies["AmpState?"] = null;
                var error = Assert.Throws<CoreException>(() => _server.Call("GetAmplifierState"));
                Assert.Equal((int)ErrorCode.Board_CommandFailed, error.Code);
                // ATF ID 9 is unknown and is refused as an invalid parameter.
                error = Assert.Throws<CoreException>(() => _server.Call("EnableATFCounter", 9));
                Assert.Equal((int)ErrorCode.InvalidParameter, error.Code);
            }
            finally
            {
                rf.RFControlIsStubbed = false;
                _server.Server.Config.Simulation = true;
            }
        }
    }
}
