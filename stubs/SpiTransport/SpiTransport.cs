// Stand-in for the SPI bus driver and the boards behind it (the DAQ board's SPI devices, their CAN
// bus masters and the nodes on those buses). It is not hardware: it records every message sent,
// answers the bootloader frames of NodeLoader from in-memory nodes (version, erase, program,
// commit/CRC, jump, reset) and answers a text command from Replies, or with the plain
// acknowledgement "ok" when Replies has no entry for it; an entry whose reply is null leaves that
// command unanswered.
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.HardwareData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mirovex.Core.Daq.Spi.Device
{
    public class SpiTransport
    {
        /// <summary>A node as its bootloader sees it.</summary>
        public class Node
        {
            public byte TypeMask;           // firmware type reported while running the application
            public byte Major = 1, Minor, BoardMajor, BoardMinor;
            public ushort Build, BoardType;
            public bool InBootloader;
            public List<byte> Flash = new List<byte>();
        }

        /// <summary>Every message sent, as "device number: message".</summary>
        public readonly List<string> Sent = new List<string>();
        /// <summary>Nodes keyed by device number and routing header, e.g. "0" or "0 B M 0 1".</summary>
        public readonly Dictionary<string, Node> Nodes = new Dictionary<string, Node>();
        /// <summary>Replies to text commands, keyed by the command; a null reply leaves it unanswered.</summary>
        public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
        public bool SupportsPicReset { get; set; }

        /// <summary>Device, reference id (0 for an event) and message from a board.</summary>
        public event Action<SpiDeviceId, int, string> Received;

        public bool Send(SpiDeviceId deviceId, int refId, string message)
        {
            lock (Sent)
            {
                Sent.Add((int)deviceId + ": " + message);
            }
            string reply = Answer(deviceId, message);
            if (reply != null && refId != 0)
            {
                Received?.Invoke(deviceId, refId, reply);
            }
            return true;
        }

        public void ResetCanMaster(SpiDeviceId deviceId)
        {
            lock (Sent)
            {
                Sent.Add((int)deviceId + ": reset");
            }
            if (Nodes.TryGetValue(((int)deviceId).ToString(), out Node node))
            {
                node.InBootloader = true;
            }
        }

        private string Answer(SpiDeviceId deviceId, string message)
        {
            int soh = message.IndexOf('\x01');
            if (soh < 0)
            {
                return Replies.TryGetValue(message, out string text) ? text : "ok";
            }
            string key = ((int)deviceId + " " + message.Substring(0, soh)).Trim();
            if (!Nodes.TryGetValue(key, out Node node))
            {
                return null;
            }
            // Hex pairs between SOH and EOT, less the two CRC bytes.
            string hex = message.Substring(soh + 1, message.IndexOf('\x04') - soh - 1);
            List<byte> data = Enumerable.Range(0, hex.Length / 2 - 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToList();
            List<byte> reply = new List<byte> { data[0] };
            switch (data[0])
            {
                case 0x01:
                    reply.AddRange(new byte[] { node.InBootloader ? (byte)0xff : node.TypeMask, node.Major, node.Minor,
                        (byte)node.Build, (byte)(node.Build >> 8), (byte)node.BoardType, (byte)(node.BoardType >> 8),
                        node.BoardMajor, node.BoardMinor, 0, 0, 0, 0, 0 });
                    break;
                case 0x02:
                    node.Flash.Clear();
                    break;
                case 0x03:
                    // An Intel hex record: length, address (2), type, data, checksum; type 0 is data. The
                    // command alone marks the end of the image.
                    if (data.Count > 5 && data[4] == 0)
                    {
                        node.Flash.AddRange(data.Skip(5).Take(data[1]));
                    }
                    break;
                case 0x04:
                case 0x05:
                    ushort crc = CoreHelper.CalculateCrc16(node.Flash);
                    reply.Add((byte)crc);
                    reply.Add((byte)(crc >> 8));
                    break;
                case 0x06:
                    node.InBootloader = false;
                    return null;
                case 0x07:
                    node.InBootloader = true;
                    return null;
                default:
                    return null;
            }
            ushort frameCrc = CoreHelper.CalculateCrc16(reply);
            return "\x01" + string.Concat(reply.Select(b => b.ToString("x2"))) + ((byte)frameCrc).ToString("x2") + ((byte)(frameCrc >> 8)).ToString("x2") + "\x04";
        }
    }
}
