/*
 * Handles the instrument's I/O peripherals: it decides whether a node, port or device is stubbed,
 * drives LCD and status-light devices with SPI command strings, keeps the simulated I/O value
 * cache, and sends fluidics commands. The stub checks all start from ConfigController.Simulation
 * and fall back to per-device Stubbed flags. Every public LCD and status-light method follows the
 * same pattern: look up the device (a missing one raises a CoreException), log instead of sending
 * when stubbed, otherwise build and send commands. Non-CoreException failures go to
 * ThrowIoException. Simulated values live in _simulatedIOData, and fluidics traffic is serialized
 * on _fluidicsControllerCommLock.
 */
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Daq.Spi.Device;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Mirovex.Core.Script;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        #region IO

        #region Configuration
        /// <summary>
        /// Global simulation decides first. Otherwise the address is resolved in a fixed order: the
        /// IO ports at that address, then an IO node with that address, then the TahoeIO controller
        /// when its address equals this one. The first source that matches decides, and an address
        /// found in none of them reports false.
        /// </summary>
        public bool IsIoPeripheralNodeAddressStubbed(NodeAddress nodeAddress)
        {
            bool stubbed = ConfigController.Simulation;
            if (!stubbed)
            {
                var ios = ConfigController.IOParameters.GetIOPortsAtAddress(nodeAddress);
                if (ios != null && ios.Count > 0)
                {
                    // A single stubbed port marks the whole address as stubbed; for example, three
                    // ports with only one Stubbed gives true.
                    stubbed = ios.Any(port => port.Stubbed);
                }
                else
                {
                    var ion = ConfigController.IONodeParameters?.GetIONodeByAddress(nodeAddress);
                    if (ion != null)
                    {
                        stubbed = ion.Stubbed;
                    }
                    else
                    {
                        var tahoeio = ConfigController.TahoeIOParameters?.TahoeIOController;
                        if (tahoeio != null && tahoeio.Address == nodeAddress)
                        {
                            stubbed = tahoeio.Stubbed;
                        }
                    }
                }
            }
            return stubbed;
        }

        /// <summary>
        /// The port is looked up and returned through the out parameter even when simulation
        /// already decides the result. An unknown name yields a null port and the bare Simulation
        /// flag.
        /// </summary>
        public bool IsIoPeripheralNodeStubbed(string iopName, out IOPort port)
        {
            port = ConfigController.GetIOPort(iopName);
            bool stubbed = ConfigController.Simulation;
            if (!stubbed && port != null)
            {
                stubbed = port.Stubbed;
            }
            return stubbed;
        }
        #endregion

        #region LCD
        /// <summary>
        /// COMMON nodes go through IOLCDDisplay with only the line and text, so column is ignored
        /// there. PERIPHERAL nodes get a cursor command followed by packetized text. Any other node
        /// type or comm type throws NotImplementedException, which the general catch below hands to
        /// ThrowIoException.
        /// </summary>
        public bool WriteToLCD(string displayPeripheralName, int lineNumber, string text, int column = -1)
        {
            bool bSent = false;
            var peripheralLCD = GetLCDPeripheralThrowIfNotFound(displayPeripheralName, nameof(WriteToLCD));
            try
            {
                switch (peripheralLCD.CommType)
                {
                    case IOPeripheralCommType.SPI:
                        {
                            switch (peripheralLCD.NodeType)
                            {
                                case NodeType.COMMON:
                                    // A false reply becomes an InvalidOperationException, so it is
                                    // reported through the same ThrowIoException path as other
                                    // non-core failures.
                                    if (!this.IOLCDDisplay(lineNumber, text))
                                        throw new InvalidOperationException("No response to the LCD command");
                                    break;
                                case NodeType.PERIPHERAL:
                                    {
                                        if (this.IsPeripheralLCDStubbed(peripheralLCD))
                                        {
                                            // When stubbed, the text is only logged, so callers
                                            // still receive true without any SPI traffic.
                                            this.Logger.WriteMessage(string.Empty, text);
                                        }
                                        else
                                        {
                                            // With lineNumber zero or negative no cursor command
                                            // is sent, and the text goes wherever the display's
                                            // cursor already sits.
                                            if (lineNumber > 0)
                                            {
                                                // A non-positive column falls back to 1; for
                                                // example, lineNumber 2 with the default column -1
                                                // sends SetCursor(2, 1).
                                                int column_display = (column > 0) ? column : 1;
                                                string command = PeripheralLCDSpiCommand.SetCursor(lineNumber, column_display);
                                                this.SendIOPeripheralLCDSpiCommand(peripheralLCD, command);
                                            }
                                            if (!string.IsNullOrEmpty(text))
                                            {
                                                // Immediate mode selects the "LW" write prefix in
                                                // WritePacketizedTextToLCD, unlike the "Lw" form
                                                // used for message banks.
                                                this.WritePacketizedTextToLCD(peripheralLCD, text, immediate: true);
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    throw new NotImplementedException(string.Format("LCD Not supported on Node Type:  {0}", peripheralLCD.NodeType));
                            }
                            // Reached for both COMMON and PERIPHERAL nodes, including the stubbed
                            // case, because the unsupported node types throw before this point.
                            bSent = true;
                        }
                        break;

                    default:
                        throw new NotImplementedException(string.Format("Unsupported LCD Communication type: {0}", peripheralLCD.CommType));
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                // Exceptions such as NotImplementedException from the switch, or failures from the
                // SPI send, arrive here; CoreExceptions were rethrown by the clause above instead.
                ThrowIoException(nameof(WriteToLCD), exc, displayPeripheralName);
            }
            return bSent;
        }

        /// <summary>
        /// A COMMON node sends nothing and still reports true, so true only means the request was
        /// accepted for a supported node type.
        /// </summary>
        public bool ClearLCD(string displayPeripheralName, int lineNumber = -1)
        {
            bool bSent = false;
            var statuslight = GetLCDPeripheralThrowIfNotFound(displayPeripheralName, nameof(ClearLCD));
            try
            {
                switch (statuslight.CommType)
                {
                    case IOPeripheralCommType.SPI:
                        {
                            switch (statuslight.NodeType)
                            {
                                case NodeType.COMMON:
                                    // Not necessary for common.
                                    break;

                                case NodeType.PERIPHERAL:
                                    {
                                        if (this.IsPeripheralLCDStubbed(statuslight))
                                        {
                                            this.Logger.WriteMessage(string.Empty, "Stubbed ClearLCD(" + displayPeripheralName + ")");
                                        }
                                        else
                                        {
                                            // A positive line clears just that line through
                                            // ClearLine; the default -1, or zero, sends the fixed
                                            // "LX" command instead.
                                            string command = (lineNumber > 0) ? PeripheralLCDSpiCommand.ClearLine(lineNumber) : "LX";
                                            this.SendIOPeripheralLCDSpiCommand(statuslight, command);
                                        }
                                    }
                                    break;

                                default:
                                    throw new NotImplementedException(string.Format("LCD Not supported on Node Type:  {0}", statuslight.NodeType));
                            }
                            bSent = true;
                        }
                        break;

                    default:
                        throw new NotImplementedException(string.Format("LCD Communication type: {0}", statuslight.CommType));
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(ClearLCD), exc, displayPeripheralName);
            }
            return bSent;
        }

        /// <summary>
        /// Only PERIPHERAL nodes set bSent, so a COMMON node logs a warning and returns false
        /// rather than throwing.
        /// </summary>
        public bool LCDDrawBlock(string displayPeripheralName, int line, int column, int length = -1)
        {
            bool bSent = false;
            var peripheralLCD = GetLCDPeripheralThrowIfNotFound(displayPeripheralName, nameof(LCDDrawBlock));
            try
            {
                switch (peripheralLCD.CommType)
                {
                    case IOPeripheralCommType.SPI:
                        {
                            switch (peripheralLCD.NodeType)
                            {
                                case NodeType.COMMON:
                                    this.Logger.WriteWarning(nameof(EventIDs.IOPeripheral), $"{nameof(LCDDrawBlock)} note implemented for NodeType {peripheralLCD.NodeType}");
                                    break;
                                case NodeType.PERIPHERAL:
                                    {
                                        // A missing or non-positive length is treated as a
                                        // one-character block.
                                        if (length < 1)
                                            length = 1;
                                        // The bounds checks only log warnings and never stop the
                                        // command. Accepted rows are 1 through CharacterRows - 1,
                                        // columns 1 through CharacterColumns - 1. For length, on a
                                        // 20-column display a block at column 15 with length 5
                                        // warns because 15 + 5 is not below 20.
                                        if (line < 1 || !(line < peripheralLCD.CharacterRows))
                                            this.Logger.WriteWarningNonBlocking(nameof(EventIDs.IOPeripheral), $"Block row ({line}) is outside the LCD display bounds ({peripheralLCD.CharacterRows})");
                                        if (column < 1 || !(column < peripheralLCD.CharacterColumns))
                                            this.Logger.WriteWarningNonBlocking(nameof(EventIDs.IOPeripheral), $"Block column ({column}) is outside the LCD display bounds ({peripheralLCD.CharacterColumns})");
                                        if (!(length + column < peripheralLCD.CharacterColumns))
                                            this.Logger.WriteWarningNonBlocking(nameof(EventIDs.IOPeripheral), $"Block length ({length}) will overflow outside the LCD bounds ({peripheralLCD.CharacterColumns})");
                                        if (this.IsPeripheralLCDStubbed(peripheralLCD))
                                        {
                                            // Stubbed devices also count as sent, matching the
                                            // other LCD methods.
                                            this.Logger.WriteMessage(nameof(EventIDs.IOPeripheral), $"Stubbed {nameof(LCDDrawBlock)}");
                                        }
                                        else
                                        {
                                            string command = PeripheralLCDSpiCommand.DrawHorizontalBar(line, column, length);
                                            this.SendIOPeripheralLCDSpiCommand(peripheralLCD, command);
                                        }
                                        bSent = true;
                                    }
                                    break;
                                default:
                                    throw new NotImplementedException(string.Format("LCD Not supported on Node Type:  {0}", peripheralLCD.NodeType));
                            }
                        }
                        break;

                    default:
                        throw new NotImplementedException(string.Format("Unsupported LCD Communication type: {0}", peripheralLCD.CommType));
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(LCDDrawBlock), exc, displayPeripheralName);
            }
            return bSent;
        }

        /// <summary>
        /// Only PERIPHERAL nodes are accepted; a COMMON node throws NotImplementedException, which
        /// the general catch passes to ThrowIoException.
        /// </summary>
        public bool ShowCommonMessage(string displayPeripheralName, int messageID, int lineNumber = -1, int displayAtRow = -1)
        {
            bool bSent = false;
            var statuslight = GetLCDPeripheralThrowIfNotFound(displayPeripheralName, nameof(ShowCommonMessage));
            try
            {
                switch (statuslight.CommType)
                {
                    case IOPeripheralCommType.SPI:
                        {
                            switch (statuslight.NodeType)
                            {
                                case NodeType.PERIPHERAL:
                                    {
                                        if (this.IsPeripheralLCDStubbed(statuslight))
                                        {
                                            this.Logger.WriteMessageNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, "Stubbed ShowCommonMessage()");
                                        }
                                        else
                                        {
                                            string command = string.Empty;
                                            // A single line needs both a non-negative messageID
                                            // and a positive lineNumber; any other combination,
                                            // including a negative messageID, falls through to
                                            // DisplayBank for the whole message.
                                            if (messageID >= 0 && lineNumber > 0)
                                            {
                                                if (displayAtRow > 0)
                                                {
                                                    command = PeripheralLCDSpiCommand.DisplayBankLineAt(messageID, lineNumber, displayAtRow);
                                                    this.Logger.WriteDebugNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, $"Displaying line {lineNumber} of message cache {messageID} at row {displayAtRow}");
                                                }
                                                else
                                                {
                                                    command = PeripheralLCDSpiCommand.DisplayBankLine(messageID, lineNumber);
                                                    this.Logger.WriteDebugNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, $"Displaying line {lineNumber} of message cache {messageID}");
                                                }
                                            }
                                            else
                                            {
                                                command = PeripheralLCDSpiCommand.DisplayBank(messageID);
                                                this.Logger.WriteDebugNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, $"Displaying message cache {messageID}");
                                            }
                                            this.SendIOPeripheralLCDSpiCommand(statuslight, command);
                                        }
                                    }
                                    break;
                                default:
                                    throw new NotImplementedException($"LCD Not supported on Node Type:  {statuslight.NodeType}");
                            }
                            bSent = true;
                        }
                        break;

                    default:
                        throw new NotImplementedException($"LCD Communication type: {statuslight.CommType}");
                }
            }
            catch (CoreException coreEx)
            {
                throw coreEx;
            }
            catch (Exception exc)
            {
                ThrowIoException(nameof(ShowCommonMessage), exc, displayPeripheralName);
            }
            return bSent;
        }

        /// <summary>
        /// Stores text in an LCD message bank rather than showing it. Null or empty text sends
        /// nothing but still returns true on a PERIPHERAL node.
        /// </summary>
        public bool SetCommonMessage(string displayPeripheralName, int messageID, int line, string text)
        {
            bool bSent = false;
            var statuslight = GetLCDPeripheralThrowIfNotFound(displayPeripheralName, nameof(SetCommonMessage));
            try
            {
                switch (statuslight.CommType)
                {
                    case IOPeripheralCommType.SPI:
                        {
                            switch (statuslight.NodeType)
                            {
                                case NodeType.PERIPHERAL:
                                    {
                                        if (this.IsPeripheralLCDStubbed(statuslight))
                                        {
                                            this.Logger.WriteDebugNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, $"Stub {nameof(SetCommonMessage)}()");
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(text))
                                            {
                                                // The bank must be selected first, because the
                                                // clear, cursor and write commands that follow are
                                                // issued without a bank number.
                                                this.SendIOPeripheralLCDSpiCommand(statuslight, PeripheralLCDSpiCommand.PointToBank(messageID));
                                                if (line > 0)
                                                {
                                                    // With a positive line, only that bank line is
                                                    // cleared and the cursor is put at its first column,
                                                    // so text written later starts at the line's
                                                    // beginning.
                                                    this.SendIOPeripheralLCDSpiCommand(statuslight, PeripheralLCDSpiCommand.ClearBankLine(line));
                                                    this.SendIOPeripheralLCDSpiCommand(statuslight, PeripheralLCDSpiCommand.SetBankCursorPos(line, 1));
                                                    this.Logger.WriteDebugNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, $"Setting common message ID {messageID} starting at line {line}");
                                                }
                                                else
                                                {
                                                    // Without a line, the fixed lowercase "Lx" command
                                                    // is sent, which differs from the uppercase "LX"
                                                    // used by ClearLCD.
                                                    this.SendIOPeripheralLCDSpiCommand(statuslight, "Lx");
                                                    this.Logger.WriteDebugNonBlocking(string.Empty, string.Empty, string.Empty, statuslight.Name, $"Setting common message ID {messageID}");
                                                }

                                                // The appended terminator counts toward the packet
                                                // split like any other character, so it may end up
                                                // alone in the final packet.
                                                var configurecommand = new System.Text.StringBuilder(text);
                                                configurecommand.Append("\x03"); // To enable auto line wrapping
                                                // Non-immediate mode selects the "Lw" prefix, so the
                                                // text goes to the selected bank instead of the
                                                // visible screen.
                                                this.WritePacketizedTextToLCD(statuslight, configurecommand.ToString(), false);
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    throw new NotImplementedException(string.Format("LCD Not supported on Node Type:  {0}", statuslight.NodeType));
                            }
                            bSent = true;
                        }
                        break;

                    default:
                        throw new NotImplementedException(string.Format("LCD Communication type: {0}", statuslight.CommType));
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(SetCommonMessage), exc, displayPeripheralName);
            }
            return bSent;
        }

        /// <summary>
        /// ThrowIODeviceNotFoundException always throws, so the value returned from here is never
        /// null and callers dereference it without checking.
        /// </summary>
        private IOPeripheral GetLCDPeripheralThrowIfNotFound(string peripheralName, string callingMethodName)
        {
            IOPeripheral periperhalLCD = this.GetLCDPeripheral(peripheralName);
            if (periperhalLCD == null)
            {
                ThrowIODeviceNotFoundException(peripheralName, callingMethodName);
            }
            return periperhalLCD;
        }

        private IOPeripheral GetLCDPeripheral(string peripheralName)
        {
            // The lookup passes IOPeripheralType.IO_LCD along with the name, so the name alone
            // does not select the device.
            return ConfigController.GetIOPeripheralOfTypeByName(IOPeripheralType.IO_LCD, peripheralName);
        }

        private bool IsPeripheralLCDStubbed(IOPeripheral peripheralLCD)
        {
            // Either the global simulation flag or the device's own Stubbed flag is enough to
            // suppress real commands.
            return (ConfigController.Simulation || peripheralLCD.Stubbed);
        }

        /// <summary>
        /// Splits text into commands of at most 6 raw characters, which is the 8-character limit
        /// minus the 2-character write prefix. For example, "HELLO WORLD" (11 characters) goes out
        /// as "HELLO " at offset 0 and "WORLD" at offset 6. Empty text sends nothing, and callers
        /// screen out null.
        /// </summary>
        private void WritePacketizedTextToLCD(IOPeripheral peripheralLCD, string text, bool immediate = true)
        {
            // This packetizes the text into multiple commands, since we cannot overrun the CAN command buffer.
            string writeCommand = (immediate) ? "LW" : "Lw";
            var lengthPerCommand = (8 - writeCommand.Length);
            for (int offset = 0; offset < text.Length; offset += lengthPerCommand)
            {
                int len = lengthPerCommand;
                // Only the last chunk can be shorter than lengthPerCommand; here offset 6 plus 6
                // exceeds 11, so len becomes 5.
                if (offset + lengthPerCommand > text.Length) // Last Payload;
                {
                    len = (text.Length - offset);
                }
                // Spaces are escaped after slicing, so the 6-character count applies to the
                // unescaped text, and "HELLO " is sent as "LWHELLO\ ".
                var commandPayload = text.Substring(offset, len).Replace(" ", @"\ ");
                this.SendIOPeripheralLCDSpiCommand(peripheralLCD, writeCommand + commandPayload);
            }
        }

        private void SendIOPeripheralLCDSpiCommand(IOPeripheral peripheralLCD, string command)
        {
            // The command goes in as an argument, so braces in LCD text are sent as they are.
            string commandString = this.FormatIONodeSPICommand(peripheralLCD.Address, "{2}", command);
            // The command goes to the peripheral's own SPI device id, and _ioNodeErrors is passed
            // for the error handling, unlike status lights, which use the overload without a
            // device id.
            this.SendReceiveSPICommand(peripheralLCD.Address.SpiDeviceId, commandString, _ioNodeErrors);
        }
        #endregion

        #region Status Light
        /// <summary>
        /// bSent starts true and is never cleared, so the result is true whenever no exception
        /// escapes, including the stubbed case.
        /// </summary>
        public bool SetStatusLightPattern(string statusLightName, int patternID, int operationID = -1)
        {
            bool bSent = true;
            var statuslight = GetStatusLightThrowIfNotFound(statusLightName, nameof(SetStatusLightPattern));
            try
            {
                if (IsStatusLightStubbed(statuslight))
                {
                    LogStubbedStatusLightMessage(statuslight.Name, nameof(SetStatusLightPattern));
                }
                else
                {
                    // operationID is sent only when it is zero or greater. For example, pattern 4
                    // with operation 7 fills the format as "LP47", and pattern 4 alone gives
                    // "LP4".
                    if (operationID >= 0)
                    {
                        SendStatusLightCommand(statuslight, "LP{2}{3}", patternID, operationID);
                    }
                    else
                    {
                        SendStatusLightCommand(statuslight, "LP{2}", patternID);
                    }
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(SetStatusLightPattern), exc, statusLightName);
            }
            return bSent;
        }

        public bool WriteStatusLightPatternColors(string statusLightName, int patternID, List<XMLColor> rgbColors)
        {
            bool bSent = true;
            var statuslight = GetStatusLightThrowIfNotFound(statusLightName, nameof(WriteStatusLightPatternColors));
            try
            {
                if (IsStatusLightStubbed(statuslight))
                {
                    LogStubbedStatusLightMessage(statuslight.Name, nameof(WriteStatusLightPatternColors));
                }
                else
                {
                    // The null check runs only on the non-stubbed path, so a stubbed light accepts
                    // a null list. An ArgumentNullException thrown here is not a CoreException, so
                    // it goes through ThrowIoException.
                    if (rgbColors == null)
                        throw new ArgumentNullException(nameof(rgbColors));
                    // Each color is sent as its own "A" command in list order; an empty list sends
                    // nothing and still returns true.
                    foreach (var color in rgbColors)
                    {
                        addLEDColorToStatusLightPattern(statuslight, patternID, color);
                    }
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(WriteStatusLightPatternColors), exc, statuslight.Name);
            }
            return bSent;
        }

        public bool WriteStatusLightPatternOneColor(string statusLightName, int patternID, XMLColor rgbColor)
        {
            bool bSent = true;
            var statuslight = GetStatusLightThrowIfNotFound(statusLightName, nameof(WriteStatusLightPatternOneColor));
            try
            {
                if (IsStatusLightStubbed(statuslight))
                {
                    LogStubbedStatusLightMessage(statuslight.Name, nameof(WriteStatusLightPatternOneColor));
                }
                else
                {
                    if (rgbColor == null)
                        throw new ArgumentNullException(paramName: nameof(rgbColor), message: "Invalid color argument");

                    // X2 writes each channel as two uppercase hex digits; for example, R 255, G
                    // 128, B 0 become "FF8000" after the pattern number.
                    string oCommand = "O{2}{3:X2}{4:X2}{5:X2}";
                    SendStatusLightCommand(statuslight, oCommand, patternID, rgbColor.Color.R, rgbColor.Color.G, rgbColor.Color.B);
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(WriteStatusLightPatternOneColor), exc, statuslight.Name);
            }
            return bSent;
        }

        /// <summary>
        /// A single "PLC" command carrying the pattern number is all that is sent; the stubbed case
        /// only logs.
        /// </summary>
        public bool ClearCurrentlyRunningStatusLightPattern(string statusLightName, int patternID)
        {
            bool bSent = true;
            var statuslight = GetStatusLightThrowIfNotFound(statusLightName, nameof(ClearCurrentlyRunningStatusLightPattern));
            try
            {
                if (IsStatusLightStubbed(statuslight))
                {
                    LogStubbedStatusLightMessage(statuslight.Name, nameof(ClearCurrentlyRunningStatusLightPattern));
                }
                else
                {
                    SendStatusLightCommand(statuslight, "PLC{2}", patternID);
                }
            }
            catch (CoreException coreEx) { throw coreEx; }
            catch (Exception exc)
            {
                ThrowIoException(nameof(ClearCurrentlyRunningStatusLightPattern), exc, statuslight.Name);
            }
            return bSent;
        }

        /// <summary>
        /// Sends the configured TotalLEDsPerPattern value as an "LN" command and returns true
        /// whenever the send does not throw.
        /// </summary>
        private bool setSatusLightTotalLEDCount(IOPeripheral statusLight)
        {
            bool bSend = true;
            SendStatusLightCommand(statusLight, "LN{2}", statusLight.TotalLEDsPerPattern);
            return bSend;
        }

        /// <summary>
        /// Appends one color to a pattern with an "A" command. Called once per list entry by
        /// WriteStatusLightPatternColors.
        /// </summary>
        private bool addLEDColorToStatusLightPattern(IOPeripheral statusLight, int patternID, XMLColor LEDColor)
        {
            bool bSent = true;
            string aCommand = "A{2}{3:X2}{4:X2}{5:X2}";
            SendStatusLightCommand(statusLight, aCommand, patternID, LEDColor.Color.R, LEDColor.Color.G, LEDColor.Color.B);
            return bSent;
        }

        /// <summary>
        /// Builds the same "O" command as WriteStatusLightPatternOneColor, taking an already
        /// resolved peripheral instead of a name.
        /// </summary>
        private bool writeColorToAllStatusLightLEDs(IOPeripheral statusLight, int patternID, XMLColor color)
        {
            bool bSent = true;
            string oCommand = "O{2}{3:X2}{4:X2}{5:X2}";
            SendStatusLightCommand(statusLight, oCommand, patternID, color.Color.R, color.Color.G, color.Color.B);
            return bSent;
        }

        /// <summary>
        /// The node address comes from ConfigController.GetStatusLightNodeAddress rather than the
        /// peripheral's own Address. The send uses the overload without an SPI device id.
        /// </summary>
        private void SendStatusLightCommand(IOPeripheral statusLight, string commandFormat, params object[] args)
        {
            NodeAddress nodeAddress = ConfigController.GetStatusLightNodeAddress(statusLight);
            string commandString = this.FormatIONodeSPICommand(nodeAddress, commandFormat, args);
            this.SendReceiveSPICommand(commandString, _ioNodeErrors);
        }

        /// <summary>
        /// The light may come back null; IsStatusLightStubbed then returns the bare Simulation
        /// flag, so callers must still check the out value.
        /// </summary>
        private bool GetStatusLightCheckIfStubbed(string statusLightName, out IOPeripheral statusLight)
        {
            statusLight = ConfigController.GetStatusLight(statusLightName);
            return IsStatusLightStubbed(statusLight);
        }

        private IOPeripheral GetStatusLightThrowIfNotFound(string statusLightName, string callingMethodName)
        {
            IOPeripheral statuslight = ConfigController.GetStatusLight(statusLightName);
            if (statuslight == null)
            {
                ThrowIODeviceNotFoundException(statusLightName, callingMethodName);
            }
            return statuslight;
        }

        /// <summary>
        /// A null light is tolerated here and yields the global simulation flag alone.
        /// </summary>
        private bool IsStatusLightStubbed(IOPeripheral statusLight)
        {
            bool bStubbed = ConfigController.Simulation;
            if (!bStubbed && statusLight != null)
            {
                bStubbed = statusLight.Stubbed;
            }
            return bStubbed;
        }

        private void LogStubbedStatusLightMessage(string deviceName, string method)
        {
            this.Logger.WriteTrace(EventIDs.IOPeripheral, $"Stubbed StatusLight {deviceName}: {method}()");
        }

        /// <summary>
        /// Always throws, as a critical InvalidParameter CoreException, so code after a call to it
        /// is only reached when the device was found.
        /// </summary>
        private void ThrowIODeviceNotFoundException(string deviceName, string method)
        {
            string msg = $"{method} failed: {deviceName} not found";
            throw new CoreException(ErrorCode.InvalidParameter, SubsystemCode.IOPeripheral, msg, EventIDs.IOPeripheral, ErrorSeverity.Critical);
        }
        #endregion
        #endregion

        /// <summary>
        /// A missing key is created with defaultValue on first use, so this never reports absence;
        /// it returns the cached value.
        /// </summary>
        public object GetSimIODataValue(SimIOData.SimIOObjectType type, string subType, string name, string propertyName, object defaultValue)
        {
            var simIOData = GetSimIOData(type, subType, name, propertyName, defaultValue);
            return simIOData.Value;
        }

        /// <summary>
        /// The key combines type, subType, name and propertyName. The first request stores a new
        /// entry holding defaultValue, and later requests return that cached entry even if they
        /// pass a different default.
        /// </summary>
        public SimIOData GetSimIOData(SimIOData.SimIOObjectType type, string subType, string name, string propertyName, object defaultValue)
        {
            SimIOData simIOData = new SimIOData();
            string key = SimIOData.GenKey(type, subType, name, propertyName);
            if (!_simulatedIOData.ContainsKey(key))
            {
                _simulatedIOData.Add(key, new SimIOData(type, subType, name, propertyName, defaultValue));
            }

            // After the insert above the key is present, so the cached entry replaces the empty
            // SimIOData created at the start.
            if (_simulatedIOData.ContainsKey(key))
            {
                simIOData = _simulatedIOData[key];
            }

            return simIOData;
        }

        /// <summary>
        /// The list is concatenated in a fixed order: system board, fluidics, IO, then RF entries.
        /// </summary>
        public List<SimIOData> GetSimIODataList()
        {
            List<SimIOData> lSimIOData = new List<SimIOData>();
            lSimIOData.AddRange(GetSystemBoardSimIOData());
            lSimIOData.AddRange(GetFluidicsSimIOData());
            lSimIOData.AddRange(GetIOSimIOData());
            lSimIOData.AddRange(GetRFSimIOData());
            return lSimIOData;
        }

        /// <summary>
        /// Stores or replaces the entry under data.Key, then notifies the subsystem named by the
        /// first Path element. The method returns true whenever no exception is thrown, even when
        /// nothing was notified.
        /// </summary>
        public bool SetSimIOData(SimIOData data)
        {
            //add the data to the internal cache.  
            string key = data.Key;
            if (!_simulatedIOData.ContainsKey(key))
            {
                _simulatedIOData.Add(key, data);
            }
            else
            {
                _simulatedIOData[key] = data;
            }

            //Notify playback system of changes to certain SimIOData that the user may have changed.                        
            SimIOData.SimIOObjectType outResult = new SimIOData.SimIOObjectType();
            // An unparsable first path element skips notification but keeps the cached value.
            // Enum.TryParse also accepts numeric strings.
            if (Enum.TryParse<SimIOData.SimIOObjectType>(data.Path[0], out outResult))
            {
                // Object types not listed here, and the IO type, only update the cache.
                switch (outResult)
                {
                    case SimIOData.SimIOObjectType.SystemBoard:
                        {
                            SystemBoardSimIOUpdated(data);
                        }
                        break;
                    case SimIOData.SimIOObjectType.IO:
                        {
                            //This is called by a peripheral when the IO is executed...
                        }
                        break;
                    case SimIOData.SimIOObjectType.IONode:
                        {
                            IONodeSimIOUpdated(data);
                        }
                        break;
                    case SimIOData.SimIOObjectType.CoolingFluid:
                        {
                            FluidicsControllerSimIOUpdated(data);
                        }
                        break;
                    case SimIOData.SimIOObjectType.RFGenerator:
                        {
                            RFSimIOUpdated(data);
                        }
                        break;
                }
            }


            return true;
        }

        public bool SetSimIODataXml(string simIOXmlData)
        {
            // The XML is parsed into a SimIOData first, so it takes exactly the same caching and
            // notification path as SetSimIOData.
            SimIOData data = SimIOData.FromXml(simIOXmlData);
            return this.SetSimIOData(data);
        }

        /// <summary>
        /// The controller is returned even when simulation decides the result. With simulation off,
        /// a missing controller reports false.
        /// </summary>
        public bool FluidicsControllerIsStubbed(out FluidicsController fluidicsController)
        {
            fluidicsController = ConfigController.FluidicsPneumaticsIO.FluidicsController;
            bool bStubbed = ConfigController.Simulation;

            if (!bStubbed)
            {
                if (fluidicsController != null)
                {
                    bStubbed = fluidicsController.Stubbed;
                }
            }

            return bStubbed;
        }

        /// <summary>
        /// The address always fills {0} with CanBusIndex and {1} with NodeId, so caller arguments
        /// start at {2}. For example, bus 1, node 5, format "X{0}{1}P{2}" and argument 3 give
        /// "X15P3"; a null parms array leaves only the address values.
        /// </summary>
        public string FormatCommand(NodeAddress address, string commandFormat, params object[] parms)
        {
            var allParms = new List<object> { address.CanBusIndex, address.NodeId };
            if (parms != null)
            {
                allParms.AddRange(parms);
            }
            return String.Format(commandFormat, allParms.ToArray());
        }

        public void SendFluidicsCommand(NodeAddress address, string commandFormat, params object[] parms)
        {
            // The lock is shared with QueryFluidicsCommandWaitForResponse, so a plain send and a
            // query never interleave on the fluidics controller.
            lock (_fluidicsControllerCommLock)
            {
                string command = FormatCommand(address, commandFormat, parms);
                SendSPICommand(address.SpiDeviceId, command, fluidicsErrors);
            }
        }

        /// <summary>
        /// Formats the command outside the lock, then sends it and waits for a reply while holding
        /// the fluidics lock, passing 2000 as the wait value. An Ack returns the raw reply text;
        /// anything else is logged and thrown.
        /// </summary>
        private string QueryFluidicsCommandWaitForResponse(NodeAddress address, string commandFormat, params object[] parms)
        {
            bool bRet = true;
            string sTemp = string.Empty;
            string sRet = string.Empty;
            string command = FormatCommand(address, commandFormat, parms);

            lock (_fluidicsControllerCommLock)
            {
                bRet = _spi.SendReceiveSPICommand(address.SpiDeviceId, command, out sTemp, 2000);
                // Only an Ack status counts as success; every other status, including an empty
                // reply, takes the error branch.
                CommandResponse sCommandResponse = GetCommandStatusResponse(sTemp);
                if (sCommandResponse == CommandResponse.Ack)
                {
                    sRet = sTemp;
                }
                else
                {
                    // The error message keeps the raw reply and adds a description when the
                    // extracted short code is a key in fluidicsErrors; an unknown code leaves just
                    // the raw text.
                    string errorMsg = "TCL Error - " + sTemp;
                    string shortCode = GetErrorCode(sTemp);
                    if (true == fluidicsErrors.ContainsKey(shortCode))
                    {
                        errorMsg = errorMsg + ": " + fluidicsErrors[shortCode];
                    }
                    Logger.WriteError(EventIDs.FluidicsError, errorMsg);
                    // The CoreException is thrown inside the lock statement, which releases the
                    // lock as the exception leaves the block.
                    throw new CoreException(ErrorCode.HardwareErrorResponse, SubsystemCode.Fluidics, errorMsg, EventIDs.FluidicsException, ErrorSeverity.Critical);
                }
            }
            return sRet;
        }

        /// <summary>
        /// Controller entries appear only when the fluidics controller is stubbed and configured.
        /// Leak sensors are handled separately afterwards, each one by its own stub flag, so they
        /// can be listed even when the controller is live.
        /// </summary>
        public List<SimIOData> GetFluidicsSimIOData()
        {
            List<SimIOData> lSimIOData = new List<SimIOData>();
            FluidicsController controller = null;
            if (this.FluidicsControllerIsStubbed(out controller))
            {
                if (controller != null)
                {
                    SimIOData cfTemp = this.GetSimCouplingFluidTemperature();
                    // The coupling fluid temperature entry is the only optional one here; a null
                    // result is skipped, while the others are added as returned.
                    if (cfTemp != null)
                    {
                        lSimIOData.Add(cfTemp);
                    }
                    lSimIOData.Add(this.GetSimFluidicsBoardTemperature());
                    lSimIOData.Add(this.GetSimVacuumPressure());
                    foreach (PressureSensor cpressure in controller.PressureSensors)
                    {
                        lSimIOData.Add(this.GetSimCompressedAirPressure(cpressure));
                    }
                    // Each pump contributes two entries, speed then state.
                    foreach (Pump cpump in controller.Pumps)
                    {
                        lSimIOData.Add(this.GetSimFluidicsPumpSpeed(cpump));
                        lSimIOData.Add(this.GetSimFluidicsPumpState(cpump));
                    }
                    foreach (Float cfloat in controller.Floats)
                    {
                        lSimIOData.Add(this.GetSimFluidicsFloatSensorLevel(cfloat));
                    }
                    foreach (Solenoid csolenoid in controller.Solenoids)
                    {
                        lSimIOData.Add(this.GetSimFluidicsSolenoidState(csolenoid.Name));
                    }
                }
            }

            // A null peripheral cache or null data list yields no leak sensor entries rather than
            // an error.
            var peripheralLeakSensorData = ConfigController.GetLeakSensorPeripheralCache()?.GetPeripheralData();
            if (peripheralLeakSensorData != null)
            {
                foreach (var data in peripheralLeakSensorData)
                {
                    if (data != null)
                    {
                        // A leak sensor is listed when global simulation is on or that sensor's
                        // data is marked Stubbed; null items are skipped.
                        if (ConfigController.Simulation || data.Stubbed)
                            lSimIOData.Add(this.GetSimFluidicsLeakSensorState(data.Periferal.Name));
                    }
                }
            }

            return lSimIOData;
        }
    }
}
