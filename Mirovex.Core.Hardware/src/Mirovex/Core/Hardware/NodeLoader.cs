/*
 * Drives firmware loading and EEPROM access on nodes reached over SPI. Each command is framed as
 * SOH, hex-encoded bytes, a little-endian CRC16 and EOT, then sent to the node named by
 * nodeAddress, and each reply must be well framed, pass its CRC and echo the command byte.
 * LoadNode chains these exchanges: it reads the version, picks an image file from board type and
 * hardware version, resets into the bootloader, erases flash, streams records, commits with a
 * whole-image CRC and jumps to the application, while VerifyImage compares CRCs only.
 * DiscoverNodes queries each SPI device's system node and then collects hail events. Calls share
 * the mutable nodeAddress field, a static image-map cache and a static flag that stops master
 * nodes being upgraded twice.
 */
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Mirovex.Core.Hardware
{
    /// <summary>
    /// Holds one SPI link and one target address. Every send method reads nodeAddress at call time,
    /// so changing that field, as Upgrade and GetNodeInfo do, redirects all later traffic.
    /// </summary>
    public class NodeLoader
    {
        private SPI Spi;
        /// <summary>
        /// Opcodes sent as the first payload byte. The node's reply must echo the same byte in
        /// position 0, which SendCommand and the EEPROM methods check.
        /// </summary>
        private enum Command
        {
            ReadVersion = 0x01,
            EraseFlash = 0x02,
            Program = 0x03,
            Commit = 0x04,
            ReadCrc = 0x05,
            JumpToApp = 0x06,
            Reset = 0x07,
            Hail = 0x08,
            ReadEEProm = 0x09,
            WriteEEPRom = 0x0A,
            ReadExtEEProm = 0x0B,
            WriteExtEEPRom = 0x0C

        };
        /// <summary>
        /// Event pattern registered by DiscoverNodes. Its middle is SOH followed by "08", the two
        /// hex digits BuildTxPacket produces for Command.Hail, with at least one character on each
        /// side.
        /// </summary>
        public const string HailEvent = ".+\u000108.+";
        /// <summary>
        /// Static, so once UpgradeMasterNodes succeeds, every later call from any NodeLoader in the
        /// process skips the master upgrade.
        /// </summary>
        private static bool masterNodesLoaded = false;

        /// <summary>
        /// Root of the image tree. GetImageName adds a three-digit hardware-version folder, so
        /// major version 2 gives /public/NodeImages/002.
        /// </summary>
        private const string ImagePath = "/public/NodeImages";
        private const string ISOMasterFileName = "IO_Processor.X.production.hex";
        private const string LOGMasterFileName = "LOG_Processor.X.production.hex";
        private const string MotorFileName = "Motor.X.production.hex";
        private const string IOFileName = "IONode.X.production.hex";
        private const string BoardIDToImageNameFileName = "BoardIdImageMap.csv";
        private const string HWVersionFormat = "{0:D3}";

        /// <summary>
        /// Per-transfer EEPROM limits. ReadEEProm and WriteEEProm split longer requests into chunks
        /// of at most this many bytes.
        /// </summary>
        private const int MaxEEReadSize = 16;
        private const int MaxEEWriteSize = 16;

        private const uint MaxPacketSize = 64;
        public const string SOH = "\x01";
        public const string EOT = "\x04";
        public const Char SOH_CHAR = '\x01';
        public const Char EOT_CHAR = '\x04';
        /// <summary>
        /// Pause taken after a successful Reset before it returns.
        /// </summary>
        private const int ResetWaitTimeMsec = 50;
        /// <summary>
        /// LoadNode traces progress each time completion reaches the next multiple of this
        /// percentage.
        /// </summary>
        private const int TraceLoadPercent = 10;
        /// <summary>
        /// Timeout used by EraseFlash in place of the 2000 ms default that SendCommand uses for
        /// other commands.
        /// </summary>
        private const int EraseTimeoutMsec = 10000;
        private const int EEPromTimeout = 5000;
        /// <summary>
        /// Sleep after JumpToApp before the node is marked RunningApp.
        /// </summary>
        private const int PostLoadTimeMsec = 250;

        public NodeAddress nodeAddress;
        /// <summary>
        /// Cache keyed by board major version. Each value maps board ID to image file name, read
        /// from that version's CSV the first time that version is needed in the process.
        /// </summary>
        private static Dictionary<int, Dictionary<int, string>> BoardIDToImageNameMap;

        public NodeLoader(SPI spi, NodeAddress address)
        {
            Spi = spi;
            nodeAddress = address;
        }

        /// <summary>
        /// Starts with a fresh NodeAddress. Callers such as Upgrade set its fields before any
        /// command is sent.
        /// </summary>
        public NodeLoader(SPI spi)
        {
            Spi = spi;
            nodeAddress = new NodeAddress();
        }

        /// <summary>
        /// Resolves the full path of the firmware image for a board. When the board type is Unknown
        /// it falls back on the node address; otherwise it looks the type up in the CSV map for
        /// that hardware major version, loading the CSV on first use. Any failure to find a name
        /// throws CoreException instead of returning null.
        /// </summary>
        private string GetImageName(int boardType, int boardVersionMajor)
        {
            string file = null;
            string hwVersionDirectory = String.Format(HWVersionFormat, boardVersionMajor);

            if (boardType == (int)BoardType.BoardType.Unknown)
            {
                Spi.Logger.WriteTrace(EventIDs.Data_Storage, string.Format("WARNING: Board type not set on node {0}.  Use node address instead!", nodeAddress.GetNodeName()));
                switch (nodeAddress.NodeType)
                {
                    case NodeType.System:
                        // For system nodes, the Left SPI device or any board major version above 0
                        // gets the IO processor image. Any other device at major version 0 gets
                        // the LOG processor image.
                        if(nodeAddress.SpiDeviceId == SpiDeviceId.Left || boardVersionMajor > 0)
                        {
                            file = ISOMasterFileName;
                        }
                        else
                        {
                            file = LOGMasterFileName;
                        }
                        break;
                    case NodeType.Motor:
                        file = MotorFileName;
                        break;
                    case NodeType.IO:
                        file = IOFileName;
                        break;
                    default:
                        throw new CoreException(ErrorCode.Firmware_File_Error, SubsystemCode.Nested_Exception, "Unknown node image type: " + nodeAddress.NodeType);
                }
            }
            else
            {
                if(BoardIDToImageNameMap == null)
                {
                    BoardIDToImageNameMap = new Dictionary<int, Dictionary<int, string>>();
                }

                if(!BoardIDToImageNameMap.ContainsKey(boardVersionMajor))
                {
                    string boardIdMapFile = Path.Combine(ImagePath, hwVersionDirectory, BoardIDToImageNameFileName);
                    try
                    {
                        // Each line is split on commas, with the board ID in the second field and
                        // the image file name in the third. For example, a line "x,17,Motor.hex"
                        // maps 17 to "Motor.hex". Lines with fewer than three fields or a
                        // non-numeric ID, such as a header, are skipped.
                        string[] lines = File.ReadAllLines(boardIdMapFile);
                        Dictionary<int, string> BoardIdToImageNameMap = new Dictionary<int, string>();
                        foreach (string line in lines)
                        {
                            string[] fields = line.Split(',');
                            int boardId;
                            if (fields.Length >= 3 && int.TryParse(fields[1], out boardId))
                            {
                                // The first entry for an ID wins; later duplicates only produce a
                                // warning trace.
                                if (BoardIdToImageNameMap.ContainsKey(boardId))
                                {
                                    Spi.Logger.WriteTrace(EventIDs.Data_Storage, string.Format("WARNING: Duplicate boardID {0} in file {1}!", boardId, boardIdMapFile));
                                }
                                else
                                {
                                    BoardIdToImageNameMap.Add(boardId, fields[2]);
                                }
                            }
                        }
                        // Stored only after the whole file parses, so a read failure leaves the
                        // version uncached and the next call retries the file.
                        BoardIDToImageNameMap[boardVersionMajor] = BoardIdToImageNameMap;
                    }
                    catch(Exception e)
                    {
                        // Any I/O or parse exception surfaces as Invalid_File_Format carrying the
                        // file path.
                        throw new CoreException(ErrorCode.Invalid_File_Format, SubsystemCode.Nested_Exception, string.Format("Could not read mapping file {0}: {1}", boardIdMapFile, e.Message));
                    }
                }

                if(BoardIDToImageNameMap.ContainsKey(boardVersionMajor))
                {
                    Dictionary<int, string> imageMap = BoardIDToImageNameMap[boardVersionMajor];
                    if(imageMap != null && imageMap.ContainsKey(boardType))
                    {
                        file = imageMap[boardType];
                    }
                    else
                    {
                        throw new CoreException(ErrorCode.Image_File_Error, SubsystemCode.Nested_Exception, string.Format("Unsupported board type {0}, hardware version {1}", boardType, boardVersionMajor));
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.Image_File_Error, SubsystemCode.Nested_Exception, string.Format("Unknown board type {0}", boardType));
                }
            }

            // The chosen name is combined with the same version folder, so names in the CSV are
            // relative to that folder.
            string result = Path.Combine(ImagePath, hwVersionDirectory, file);
            Console.WriteLine("Using file {0}", result);
            return result;
        }

        /// <summary>
        /// Makes the message printable and, when throwException is true (the default), throws it as
        /// a CoreException; with false it does nothing else. Every call in this class ends up
        /// passing true, so each reported error leaves the calling method as a CoreException.
        /// </summary>
        public void LogError(ErrorCode errorCode, string message, bool throwException = true)
        {

            byte[] messageBytes = Encoding.ASCII.GetBytes(message);
            for(int i = 0; i < messageBytes.Length; ++i)
            {
                // Bytes below 32 or above 127 become '?', so framing characters such as SOH and
                // EOT in a quoted response show as '?'.
                if(messageBytes[i] > 127 || messageBytes[i] < 32)
                {
                    messageBytes[i] = (byte)'?';
                }
            }
            string safeMessage = Encoding.ASCII.GetString(messageBytes);

            if(throwException)
            {
                throw new CoreException(errorCode, SubsystemCode.User_SiteDefinition_UserDefined, safeMessage);
            }
        }

        private char GetNodeTypeChar()
        {
            return nodeAddress.GetNodeTypeChar();
        }

        /// <summary>
        /// Maps the firmware-type byte of a version reply to a NodeType. 0xff marks a node running
        /// its bootloader, and any unlisted value gives UNDEFINED.
        /// </summary>
        private static NodeType NodeMaskToNodeType(byte nodeMask)
        {
            NodeType type = NodeType.UNDEFINED;

            switch (nodeMask)
            {
                case (byte)0x00:
                    type = NodeType.System;
                    break;
                case (byte)0x10:
                    type = NodeType.Motor;
                    break;
                case (byte)0x20:
                    type = NodeType.IO;
                    break;
                case (byte)0x30:
                    type = NodeType.Front;
                    break;
                case (byte)0x50:
                    type = NodeType.Sensor;
                    break;
                case (byte)0x60:
                    type = NodeType.Chiller;
                    break;
                case (byte)0x70:
                    type = NodeType.Relay;
                    break;
                case (byte)0xff:
                    type = NodeType.Bootload;
                    break;
            }

            return type;
        }

        public string GetNodeName()
        {
            return nodeAddress.GetNodeName();
        }

        /// <summary>
        /// Frames a payload as SOH, two lowercase hex digits per byte, the CRC16 of the payload
        /// (low byte first), then EOT. An n-byte payload therefore yields 2n + 6 characters; for
        /// example, the single byte 0x01 gives SOH, "01", four CRC digits and EOT, 8 characters in
        /// all.
        /// </summary>
        private string BuildTxPacket(List<byte> data)
        {
            string txPacket = SOH;
            foreach (byte b in data)
            {
                txPacket += b.ToString("x2");
            }

            // The CRC covers the raw payload bytes only, not SOH, EOT or the hex text.
            uint crc = CoreHelper.CalculateCrc16(data);
            byte crc_low = (byte)crc;
            byte crc_high = (byte)(crc >> 8);

            txPacket += crc_low.ToString("x2");
            txPacket += crc_high.ToString("x2");
            txPacket += EOT;

            return txPacket;
        }

        /// <summary>
        /// Reverses BuildTxPacket: checks for a leading SOH and turns hex digit pairs into bytes up
        /// to the first EOT. It then splits off the last two bytes as a little-endian CRC and
        /// checks them against the CRC16 of the rest. On success rxFrame holds only the payload,
        /// without the CRC bytes.
        /// </summary>
        private bool BuildRxFrame(string response, out List<byte> rxFrame)
        {

            rxFrame = new List<byte>();
            bool success = false;
            int value;
            bool terminationFound = false;
            bool high = false;
            byte nextByte = 0;

            if (response[0] != SOH_CHAR)
            {
                LogError(ErrorCode.Data_Verification_Failed, string.Format("Invalid bootloader response, does not start with SOH: {0}", response));
                success = false;
            }
            else
            {
                success = true;
                // Stops at the first EOT, so anything after it is ignored. A non-hex character
                // ends the loop with success false.
                for (int i = 1; success && !terminationFound && (i < response.Length); i++)
                {
                    if (response[i] == EOT_CHAR)
                    {
                        terminationFound = true;
                    }
                    else
                    {
                        success = HexString.HexNibToValue(response[i], out value);
                        if (success)
                        {
                            // high flips after every digit: the first digit of a pair fills the
                            // upper nibble and the second completes the byte, so '3' then 'a'
                            // gives 0x3a.
                            if (high)
                            {
                                nextByte |= (byte)value;
                                rxFrame.Add(nextByte);
                            }
                            else
                            {
                                nextByte = (byte)(value << 4);
                            }
                            high = !high;
                        }
                    }
                }

                if (success)
                {
                    // Checked in order: no EOT, an odd number of hex digits (a dangling upper
                    // nibble), and fewer than three bytes, which cannot hold an opcode plus two
                    // CRC bytes.
                    if (!terminationFound)
                    {
                        LogError(ErrorCode.Data_Verification_Failed, string.Format("No EOT in response '{0}", response));
                        success = false;
                    }
                    else if (high)
                    {
                        LogError(ErrorCode.Data_Verification_Failed, string.Format("Invalid hex string in response '{0}'", response));
                        success = false;
                    }
                    else if (rxFrame.Count < 3)
                    {
                        LogError(ErrorCode.Data_Verification_Failed, string.Format("Invalid reponse, has no data '{0}'", response));
                        success = false;
                    }
                    else
                    {
                        // The CRC arrives low byte first, matching BuildTxPacket, so trailing
                        // bytes 0x34 0x12 give 0x1234. Both bytes are removed before recomputing,
                        // so the comparison covers only the payload.
                        int rxCrc = rxFrame[rxFrame.Count - 2];
                        rxCrc |= (rxFrame[rxFrame.Count - 1] << 8);
                        rxFrame.RemoveAt(rxFrame.Count - 1);
                        rxFrame.RemoveAt(rxFrame.Count - 1);

                        uint crc = CoreHelper.CalculateCrc16(rxFrame, rxFrame.Count);
                        if (crc != rxCrc)
                        {
                            LogError(ErrorCode.Data_Verification_Failed, string.Format("Invalid hex string in response '{0}'.  Expected {1}, got {2}", response, rxCrc, crc));
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Non-system nodes get a routing prefix ahead of SOH: "B", the node type character, the
        /// CAN bus index and the node ID, each followed by a space. A node with bus index 0 and ID
        /// 3 gets "B", its type character, then "0 3 ". System nodes receive the bare frame.
        /// </summary>
        private string FormatPacket(List<byte> command)
        {
            string data = "";
            if (nodeAddress.NodeType != NodeType.System)
            {
                data = String.Format("B {0} {1} {2} ", GetNodeTypeChar(), nodeAddress.CanBusIndex, nodeAddress.NodeId);
            }
            data += BuildTxPacket(command);
            
            return data;
        }

        /// <summary>
        /// Reads a version reply starting at index. The first 5 bytes are required: firmware-type
        /// byte, major and minor version, and a 16-bit little-endian build number. If 9 more
        /// follow, it also reads board type (16-bit), board major and minor version, vendor ID and
        /// a 32-bit little-endian serial number; otherwise those fields are not assigned. index is
        /// passed by value, so the increments stay local.
        /// </summary>
        private bool parseVersion(List<byte> response, int index, NodeVersionInfo versionInfo)
        {
            bool success = false;
            if (response.Count < index + 5)
            {
                LogError(ErrorCode.Data_Verification_Failed, "Invalid version response");
            }
            else
            {
                success = true;
                versionInfo.CurrentFirmwareType = NodeMaskToNodeType(response[index++]);
                versionInfo.MajorVersion = response[index++];
                versionInfo.MinorVersion = response[index++];
                versionInfo.BuildNumber = response[index++];
                versionInfo.BuildNumber |= response[index++] << 8;
                // With GetVersion's reply parsed from index 1, the short form needs at least 6
                // bytes and the long form at least 15.
                if (index + 9 <= response.Count)
                {
                    versionInfo.BoardType = response[index++];
                    versionInfo.BoardType |= response[index++] << 8;
                    versionInfo.BoardMajorVersion = response[index++];
                    versionInfo.BoardMinorVersion = response[index++];
                    versionInfo.VendorId = response[index++];
                    versionInfo.SerialNumber = response[index++];
                    versionInfo.SerialNumber |= response[index++] << 8;
                    versionInfo.SerialNumber |= response[index++] << 16;
                    versionInfo.SerialNumber |= response[index++] << 24;
                }

                // Side effect: the version of the system node on the Left SPI device is also
                // stored in Spi.isoVersionNumber.
                if (versionInfo.NodeAddress.NodeType == NodeType.System && versionInfo.NodeAddress.SpiDeviceId == SpiDeviceId.Left)
                {
                    Spi.isoVersionNumber = versionInfo;
                }
            }

            return success;
        }

        /// <summary>
        /// Splits a hail message on spaces into exactly four fields: node type character, CAN bus
        /// index, node ID and the framed reply. fields[0][0] is cast straight to NodeType, so the
        /// character code itself is the enum value. The reply's version data is parsed from offset
        /// 2.
        /// </summary>
        public bool ParseHailEvent(SpiMessage hailEvent, out NodeVersionInfo info)
        {
            bool success = false;
            info = null;

            char[] separator = new char[] { ' ' };
            string[] fields = hailEvent.message.Split(separator);
            if (fields.Length == 4)
            {
                byte canBusIndex;
                byte nodeId;
                if (byte.TryParse(fields[1], out canBusIndex) && byte.TryParse(fields[2], out nodeId))
                {
                    CanBusID canBusID = NodeAddress.CanBusIndexToCanBusID(canBusIndex);
                    NodeAddress address = new NodeAddress(canBusID, (NodeType)fields[0][0], nodeId);
                    List<byte> rxFrame;
                    success = BuildRxFrame(fields[3], out rxFrame);
                    if (success)
                    {
                        info = new NodeVersionInfo(address);
                        parseVersion(rxFrame, 2, info);
                    }

                }
            }

            // Any failure, including a wrong field count or unparsable numbers, goes through
            // LogError and so throws.
            if (!success)
            {
                LogError(ErrorCode.Data_Verification_Failed, string.Format("Invalid hail event {0}", hailEvent.message));
            }

            return success;
        }

        /// <summary>
        /// Formats and sends one command, then decodes the reply. System nodes use the immediate
        /// SPI exchange, which takes no timeout, so millisecondTimeout applies only to other nodes.
        /// </summary>
        private bool SendCommand(List<byte> command, out List<byte> response, int millisecondTimeout = 2000)
        {
            bool success = false;
            string cmd = FormatPacket(command);
            string strResponse;
            response = null;
            if (nodeAddress.NodeType == NodeType.System)
            {
                success = Spi.SendRecieveImmediateSPICommand(nodeAddress.SpiDeviceId, cmd, out strResponse);
            }
            else
            {
                success = Spi.SendReceiveSPICommand(nodeAddress.SpiDeviceId, cmd, out strResponse, millisecondTimeout);
            }

            if (success)
            {
                success = BuildRxFrame(strResponse, out response);
                if (success)
                {
                    // The reply must start with the same opcode that was sent.
                    if (response.Count < 1 || response[0] != command[0])
                    {
                        LogError(ErrorCode.Data_Verification_Failed, string.Format("Invalid response, cmd = {0}, expected {1}", response[0], command[0]));
                        success = false;
                    }
                }
            }
            else
            {
                LogError(ErrorCode.SPI_Error, String.Format("Failed to send command {0}", cmd));
            }
            return success;
        }

        /// <summary>
        /// Same exchange for callers that only need success, such as Program records and
        /// EraseFlash.
        /// </summary>
        private bool SendCommand(List<byte> command, int millisecondTimeout = 2000)
        {
            List<byte> response;

            return SendCommand(command, out response, millisecondTimeout);
        }

        /// <summary>
        /// Sends a command without reading any reply, used for Reset and JumpToApp. Success
        /// reflects only the send.
        /// </summary>
        private bool SendCommandNoWait(List<byte> command)
        {
            bool success = false;
            string cmd = FormatPacket(command);
            if (nodeAddress.NodeType == NodeType.System)
            {
                success = Spi.SendImmediateSPICommand(nodeAddress.SpiDeviceId, cmd);
            }
            else
            {
                success = Spi.SendSPICommand(nodeAddress.SpiDeviceId, cmd);
            }

            return success;
        }

        /// <summary>
        /// Computes the image's byte count, checksum and CRC from the file and sends them after cmd
        /// as an 11-byte little-endian payload. The node answers with its own CRC in reply bytes 1
        /// (low) and 2 (high); a local CRC of 0x1234 goes out as 0x34 0x12 and matches a reply of
        /// opcode, 0x34, 0x12. LoadNode uses it with Commit and VerifyImage with ReadCrc.
        /// </summary>
        private bool SendImageCrcCommand(string imageName, Command cmd, bool quiet)
        {
            uint byteCount;
            uint checksum;
            UInt16 crc;
            List<byte> data = new List<byte>();
            bool success = ProgramImage.CalcImageCrc(imageName, out byteCount, out checksum, out crc);
            if (!success)
            {
                LogError(ErrorCode.Generic_File_Error, string.Format("Failed to calculate CRC from image file {0}", imageName));
            }
            else
            {
                data.Add((byte)cmd);
                data.Add((byte)byteCount);
                data.Add((byte)(byteCount >> 8));
                data.Add((byte)(byteCount >> 16));
                data.Add((byte)(byteCount >> 24));
                data.Add((byte)(checksum));
                data.Add((byte)(checksum >> 8));
                data.Add((byte)(checksum >> 16));
                data.Add((byte)(checksum >> 24));
                data.Add((byte)crc);
                data.Add((byte)(crc >> 8));

                List<byte> rxData;
                success = SendCommand(data, out rxData);
                if (success)
                {
                    if (rxData.Count < 3)
                    {
                        LogError(ErrorCode.Data_Verification_Failed, "CRC response too small");
                        success = false;
                    }
                    else
                    {
                        ushort remoteCrc = (ushort)(rxData[2] << 8);
                        remoteCrc |= rxData[1];
                        if (remoteCrc != crc)
                        {
                            // When quiet, a mismatch just returns false, which Upgrade reads as
                            // needing a load; otherwise it throws NodeFirmware_Flash_Error.
                            if (!quiet)
                            {
                                LogError(ErrorCode.NodeFirmware_Flash_Error, string.Format("CRC mismatch.  Expected {0}, but got {1}", crc.ToString("x4"), remoteCrc.ToString("x4")), !quiet);
                            }
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Reads the version of another address by pointing nodeAddress at it for the duration of
        /// the call. The finally restores the original address even when an exception is rethrown
        /// through LogError.
        /// </summary>
        private bool GetNodeInfo(NodeAddress address, out NodeVersionInfo info)
        {
            bool success = true;
            NodeAddress origAddress = nodeAddress;
            info = new NodeVersionInfo(address);
            try
            {
                nodeAddress = address;
                List<byte> response;
                success = GetVersion(out response);
                if (success)
                {
                    parseVersion(response, 1, info);
                }
            }
            catch (Exception e)
            {
                LogError(ErrorCode.NodeFirmware_Version_Error, String.Format("GetNodeInfo threw exception {0}", e.Message));
            }
            finally
            {
                nodeAddress = origAddress;
            }

            return success;

        }
        /// <summary>
        /// Queries the system node on the device's primary CAN bus and adds it to nodes. A Hail is
        /// sent only when that node reports application firmware (System rather than Bootload), so
        /// the nodes behind it answer with hail events.
        /// </summary>
        private bool InitiateDiscovery(SpiDeviceId deviceId, ref List<NodeVersionInfo> nodes)
        {
            bool success;
            NodeAddress address = new NodeAddress(NodeAddress.SpiDeviceIdToPrimaryCanBusID(deviceId), NodeType.System, 0);
            NodeVersionInfo isoInfo;
            success = GetNodeInfo(address, out isoInfo);
            if (success)
            {
                nodes.Add(isoInfo);
                if (isoInfo.CurrentFirmwareType == NodeType.System)
                {
                    success = SendHail(deviceId);
                }
            }

            return success;
        }
        /// <summary>
        /// Lowest-level version query: sends ReadVersion and returns the decoded reply frame,
        /// opcode first.
        /// </summary>
        public bool GetVersion(out List<byte> response)
        {
            bool success;
            List<byte> data = new List<byte>();
            response = null;
            data.Add((byte)Command.ReadVersion);

            success = SendCommand(data, out response);

            return success;
        }

        public bool GetVersion(out NodeVersionInfo versionInfo)
        {
            versionInfo = new NodeVersionInfo(nodeAddress);
            List<byte> response;
            bool success = GetVersion(out response);
            if (success)
            {
                // Parsing starts at offset 1 to skip the echoed opcode.
                success = parseVersion(response, 1, versionInfo);
            }

            return success;
        }

        public bool GetVersion(out string version)
        {
            // version stays empty when the query fails.
            version = String.Empty;
            NodeVersionInfo info;
            bool success = GetVersion(out info);
            if (success)
            {
                version = info.GetVersionString();
            }
            return success;
        }

        /// <summary>
        /// System nodes on a mainboard that supports it are reset through ResetCanMaster; all
        /// others get a Reset command with no reply expected. Either way, a successful reset is
        /// followed by a 50 ms pause before returning.
        /// </summary>
        public bool Reset()
        {
            bool success = false;

            if (nodeAddress.NodeType == NodeType.System && Spi.MainboardSupportsPicReset())
            {
                Spi.ResetCanMaster(nodeAddress.SpiDeviceId);
                success = true;
            }
            else
            {
                List<byte> data = new List<byte>();
                data.Add((byte)Command.Reset);
                success = SendCommandNoWait(data);
            }


            if (success)
            {
                System.Threading.Thread.Sleep(ResetWaitTimeMsec);
            }
            return success;
        }

        /// <summary>
        /// Erase uses the 10 s timeout, but only on non-system nodes, since system nodes take the
        /// immediate path.
        /// </summary>
        public bool EraseFlash()
        {
            List<byte> data = new List<byte>();
            data.Add((byte)Command.EraseFlash);

            bool success = SendCommand(data, EraseTimeoutMsec);
            return success;
        }

        /// <summary>
        /// Reflashes the node in a fixed order: read version, resolve image, reset into the
        /// bootloader unless already there, erase, stream every record, commit with the whole-image
        /// CRC, then jump to the application. Each step runs only if all earlier ones succeeded. An
        /// exception anywhere is rethrown through LogError as NodeFirmware_Load_Error.
        /// </summary>
        public bool LoadNode()
        {
            bool success = false;
            string name = GetNodeName();

            try
            {
                string imageName = null;
                ProgramImage imageFile = null;
                NodeVersionInfo versionInfo;

                //Get the version information
                success = GetVersion(out versionInfo);

                if (success)
                {
                    imageName = GetImageName(versionInfo.BoardType, versionInfo.BoardMajorVersion);
                    imageFile = new ProgramImage(imageName, Spi.Logger);
                    // Nodes already reporting Bootload firmware skip the reset.
                    if (versionInfo.CurrentFirmwareType != NodeType.Bootload)
                    {
                        success = Reset();
                    }
                }

                //Erase the flash, setting the node state to RunningBootLoader
                if (success)
                {
                    success = EraseFlash();
                    // The node state is set to RunningBootLoader right after the erase call.
                    Spi.SetNodeState(nodeAddress, SPI.NodeState.RunningBootLoader);
                }

                if (success)
                {
                    bool endOfFile = false;
                    int tracePercentage = TraceLoadPercent;
                    while (success & !endOfFile)
                    {
                        List<byte> data;
                        // Each record from the image becomes one Program command with the opcode
                        // inserted in front. The loop ends at end of file or at the first failure.
                        success = imageFile.GetNextRecord(out data, out endOfFile);
                        if (success)
                        {
                            data.Insert(0, (byte)Command.Program);
                            success = SendCommand(data);
                            if (success)
                            {
                                if (100 * imageFile.lineNumber / imageFile.numLines >= tracePercentage)
                                {
                                    Spi.Logger.WriteTrace(EventIDs.Data_Storage, string.Format("Loading image {0} to {1} {2}% done", imageName, name, tracePercentage));
                                    tracePercentage += TraceLoadPercent;
                                }
                            }
                        }
                    }
                }

                if (success)
                {
                    // Commit carries the whole-image byte count, checksum and CRC. The CRC in the
                    // node's reply must match, or this throws.
                    success = SendImageCrcCommand(imageName, Command.Commit, false);
                    if (success)
                    {
                        List<byte> data = new List<byte>();
                        data.Add((byte)Command.JumpToApp);
                        success = SendCommandNoWait(data);
                        if (success)
                        {
                            // JumpToApp expects no reply; the 250 ms pause comes before the node
                            // is marked RunningApp.
                            System.Threading.Thread.Sleep(PostLoadTimeMsec);
                            Spi.SetNodeState(nodeAddress, SPI.NodeState.RunningApp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError(ErrorCode.NodeFirmware_Load_Error, String.Format("LoadNode threw exception {0}", e.Message));
            }

            return success;
        }

        /// <summary>
        /// Runs the same opening steps as LoadNode without programming, leaving the node in its
        /// bootloader with erased flash. It marks the node RunningBootLoader only if the erase
        /// succeeded.
        /// </summary>
        public bool EraseAppImage()
        {
            bool success = false;
            string name = GetNodeName();

            try
            {
                NodeVersionInfo versionInfo;

                //Get the version information
                success = GetVersion(out versionInfo);

                //try to reset into bootloader mode.
                if (success)
                {
                    if (versionInfo.CurrentFirmwareType != NodeType.Bootload)
                    {
                        success = Reset();
                    }
                }

                //Erase the flash, setting the node state to RunningBootLoader
                if (success)
                {
                    success = EraseFlash();
                    if (success)
                    {
                        Spi.SetNodeState(nodeAddress, SPI.NodeState.RunningBootLoader);
                    }
                }
            }
            catch (Exception e)
            {
                LogError(ErrorCode.NodeFirmware_Load_Error, String.Format("LoadNode threw exception {0}", e.Message));
            }

            return success;
        }


        /// <summary>
        /// Retargets this loader's own nodeAddress to the given bus, type and ID. It then reloads
        /// only if a quiet VerifyImage returns false; an up-to-date node returns true with no flash
        /// traffic.
        /// </summary>
        public bool Upgrade(CanBusID canBus, NodeType nodeType, byte nodeId)
        {
            bool success = true;

            this.nodeAddress.CanBus = canBus;
            this.nodeAddress.NodeType = nodeType;
            this.nodeAddress.NodeId = (int)nodeId;
            if (!VerifyImage(true))
            {
                success = LoadNode();
                if (success)
                {
                    Spi.Logger.WriteTrace(EventIDs.Data_Storage, string.Format("Loaded node {0}", this.GetNodeName()));
                }
            }
            else
            {
                Spi.Logger.WriteTrace(EventIDs.Data_Storage, string.Format("Node {0} is up to date", this.GetNodeName()));
            }
            return success;
        }

        /// <summary>
        /// Upgrades the system nodes on the primary and secondary buses, then optionally sensor
        /// node 0 on the secondary bus, stopping at the first failure. The static flag is set only
        /// when all requested upgrades succeed, so a failed run is retried on the next call.
        /// </summary>
        public bool UpgradeMasterNodes(bool includeSystemController)
        {
            bool success = true;

            if (!masterNodesLoaded)
            {
                success = Upgrade(CanBusID.Primary, NodeType.System, 0);
                if (success)
                {
                    success = Upgrade(CanBusID.Secondary, NodeType.System, 0);
                    if (success)
                    {
                        if (includeSystemController)
                        {
                            success = Upgrade(CanBusID.Secondary, NodeType.Sensor, 0);
                        }
                        masterNodesLoaded = success;
                    }
                }
            }
            return success;
        }


        /// <summary>
        /// Compares the node's CRC (ReadCrc) with the CRC of the image file chosen from its
        /// reported board type and version. Exceptions, such as a missing image mapping, are
        /// rethrown as NodeFirmware_Verify_Error, so quiet only suppresses the mismatch case.
        /// </summary>
        public bool VerifyImage(bool quiet)
        {
            bool success = false;

            try
            {
                NodeVersionInfo versionInfo;
                //Get the version information
                success = GetVersion(out versionInfo);
                if (success)
                {
                    string imageName = GetImageName(versionInfo.BoardType, versionInfo.BoardMajorVersion);

                    success = SendImageCrcCommand(imageName, Command.ReadCrc, quiet);
                }
            }
            catch (Exception e)
            {
                LogError(ErrorCode.NodeFirmware_Verify_Error, String.Format("VerifyImage threw exception {0}", e.Message));
            }

            return success;
        }

        /// <summary>
        /// Sends the plain text "Hail" rather than a framed command. Replies arrive as events
        /// matched by HailEvent.
        /// </summary>
        public bool SendHail(SpiDeviceId deviceId)
        {
            bool success = Spi.SendSPICommand(deviceId, "Hail");
            return success;
        }
        /// <summary>
        /// Registers for hail events before any Hail is sent, so replies triggered during discovery
        /// land in the queue. It then runs InitiateDiscovery per device and keeps taking hail
        /// events until WaitForMessage returns null, passing timeoutMsec to each wait. The finally
        /// always deregisters the queue.
        /// </summary>
        public bool DiscoverNodes(out List<NodeVersionInfo> nodes, int timeoutMsec)
        {
            bool success = true;
            nodes = new List<NodeVersionInfo>();
            SpiMessageQueue queue = Spi.RegisterForEvent(HailEvent);
            try
            {


                // Treats every integer from 0 up to, but not including, Unknown as a device ID.
                // Discovery stops at the first device that fails.
                for (int i = 0; success && i < (int)SpiDeviceId.Unknown; i++)
                {
                    success = InitiateDiscovery((SpiDeviceId)i, ref nodes);
                }

                if (success)
                {
                    SpiMessage hailEvent;
                    while((hailEvent = Spi.WaitForMessage(queue, timeoutMsec, "Hail Event", false)) != null)
                    {
                        NodeVersionInfo info;
                        if(ParseHailEvent(hailEvent, out info))
                        {
                            nodes.Add(info);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError(ErrorCode.NodeFirmware_Discovery_Error, String.Format("DiscoverNode threw exception {0}", e.Message));
            }
            finally
            {
                Spi.DeregisterForEvent(queue);
            }

            return success;
        }

        /// <summary>
        /// Reads length bytes in chunks of at most 16. A negative EEPROMId selects the internal
        /// EEPROM with a one-byte offset; otherwise the external EEPROM with that ID is used, with
        /// a 16-bit little-endian offset. For example, length 40 from offset 100 reads 16 at 100,
        /// 16 at 116 and 8 at 132.
        /// </summary>
        public bool ReadEEProm(int EEPROMId, int offset, int length, out byte[] data)
        {
            bool success = true;
            int position = 0;
            data = new byte[length];

            while (success && position < length)
            {
                int remaining = length - position;
                //Device does not buffer, have to access in 16 byte chunks
                int numBytes = (remaining > MaxEEReadSize) ? (MaxEEReadSize) : remaining;
                List<byte> txData = new List<byte>();
                if(EEPROMId < 0)
                {
                    txData.Add((byte)Command.ReadEEProm);
                    // The internal form sends only the low 8 bits of offset.
                    txData.Add((byte)offset);
                    txData.Add((byte)numBytes);
                }
                else
                {
                    txData.Add((byte)Command.ReadExtEEProm);
                    txData.Add((byte)EEPROMId);
                    txData.Add((byte)offset);
                    txData.Add((byte)(offset >> 8));
                    txData.Add((byte)numBytes);
                }

                List<byte> rxData;
                success = SendCommand(txData, out rxData);
                if (success)
                {
                    // A chunk reply must be exactly the echoed opcode plus numBytes data bytes;
                    // anything else throws NodeFirmware_EEprom_Error.
                    if (rxData.Count != (numBytes + 1))
                    {
                        throw new CoreException(ErrorCode.NodeFirmware_EEprom_Error, SubsystemCode.Nested_Exception, String.Format("ReadEEProm Invalid response count: {0}, expected {1}", rxData.Count, numBytes + 1));
                    }

                    if (rxData[0] != txData[0])
                    {
                        throw new CoreException(ErrorCode.NodeFirmware_EEprom_Error, SubsystemCode.Nested_Exception, String.Format("ReadEEProm Invalid response value: {0}, expected {1}", rxData[0], txData[0]));
                    }

                    rxData.CopyTo(1, data, position, numBytes);
                    position += numBytes;
                    offset += numBytes;

                }
            }

            // On a false result, data is returned as null.
            if (!success)
            {
                data = null;
            }

            return success;
        }

        /// <summary>
        /// Writes the first length bytes of data in chunks of at most 16, each preceded by the same
        /// opcode and addressing bytes as ReadEEProm. data must hold at least length bytes for the
        /// copy to succeed.
        /// </summary>
        public bool WriteEEProm(int EEPROMId, int offset, int length, byte [] data)
        {
            bool success = true;
            int position = 0;

            while (success && position < length)
            {
                int remaining = length - position;
                //Device does not buffer, have to access in 16 byte chunks
                int writeSize = (remaining > MaxEEWriteSize) ? (MaxEEWriteSize) : remaining;
                byte[] tempData = new byte[writeSize];
                System.Array.Copy(data, position, tempData, 0, writeSize);

                List<byte> txData = new List<byte>();
                if(EEPROMId < 0)
                {
                    txData.Add((byte)Command.WriteEEPRom);
                    txData.Add((byte)offset);
                    txData.Add((byte)writeSize);
                }
                else
                {
                    txData.Add((byte)Command.WriteExtEEPRom);
                    txData.Add((byte)EEPROMId);
                    txData.Add((byte)offset);
                    txData.Add((byte)(offset>>8));
                    txData.Add((byte)writeSize);
                }

                txData.AddRange(tempData);
                List<byte> rxData;
                success = SendCommand(txData, out rxData);
                if (success)
                {
                    // Each chunk's reply must be the echoed opcode alone; anything else throws
                    // NodeFirmware_EEprom_Write_Error.
                    if (rxData.Count != (1))
                    {
                        throw new CoreException(ErrorCode.NodeFirmware_EEprom_Write_Error, SubsystemCode.Nested_Exception, String.Format("WriteEEProm Invalid response count: {0}, expected {1}", rxData.Count, 1), ErrorSeverity.Error);
                    }

                    if (rxData[0] != txData[0])
                    {
                        throw new CoreException(ErrorCode.NodeFirmware_EEprom_Write_Error, SubsystemCode.Nested_Exception, String.Format("WriteEEPromInvalid response value: {0}, expected {1}", rxData[0], txData[0]), ErrorSeverity.Error);
                    }
                    position += writeSize;
                    offset += writeSize;
                }
            }

            return success;
        }
    }
}
