// Stand-in for the GUI, the client program that is not part of this project: sends one command to
// the core server and prints its result, or runs an event server that prints the events it is sent.
//   client HOST PORT COMMAND [ARGS...]
//   client listen PORT
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Client
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "listen")
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
                listener.Start();
                Console.WriteLine("listening on " + listener.LocalEndpoint);
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        MessageBuffer frame;
                        while ((frame = ReadFrame(stream)) != null)
                        {
                            EventObject evnt = new EventObject();
                            evnt.UnpackageData(frame);
                            Console.WriteLine("event " + evnt.Event + (evnt.EventParams == null ? "" : " " + string.Join(" ", evnt.EventParams.Select(Text))));
                            if (evnt.ResponsRequired)
                            {
                                Write(stream, new EventResult(evnt.Event, evnt.ID).PackageData());
                            }
                        }
                    }
                }
            }
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: client HOST PORT COMMAND [ARGS...] | client listen PORT");
                return 2;
            }
            using (TcpClient client = new TcpClient(args[0], int.Parse(args[1])))
            {
                NetworkStream stream = client.GetStream();
                Write(stream, new CmdObject(args[2], args.Skip(3).ToArray<object>()).PackageData());
                CmdResult result = new CmdResult();
                result.UnpackageData(ReadFrame(stream));
                Alert alert = result.CommandResponse as Alert;
                if (alert != null)
                {
                    Console.WriteLine("error " + CoreException.FormatErrorCode((ErrorCode)alert.Code) + ": " + alert.Message);
                    return 1;
                }
                Console.WriteLine(Text(result.CommandResponse));
                return 0;
            }
        }

        static string Text(object value)
        {
            return value is IEnumerable && !(value is string) ? string.Join(",", ((IEnumerable)value).Cast<object>()) : Convert.ToString(value);
        }

        static void Write(NetworkStream stream, MessageBuffer data)
        {
            foreach (MessageBufferSegment seg in data.Segments)
            {
                stream.Write(seg.Buffer, 0, seg.Length);
            }
        }

        static MessageBuffer ReadFrame(NetworkStream stream)
        {
            byte[] header = ReadBytes(stream, MessageHeader.HdrSize);
            if (header == null)
            {
                return null;
            }
            MessageBuffer frame = new MessageBuffer();
            frame.Add(header);
            frame.Add(ReadBytes(stream, BitConverter.ToInt32(header, 0)));
            return frame;
        }

        static byte[] ReadBytes(NetworkStream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(bytes, read, count - read)) == 0)
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
