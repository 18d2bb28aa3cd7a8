/*
 * Accepts TCP connections on a background thread and gives each client its own background thread.
 * That thread cuts the byte stream into length-prefixed frames, runs each one through Execute and
 * writes the reply before it reads the next frame, so replies on one connection follow request
 * order. Execute finds the command by reflection over the targets given to the constructor, taken
 * in their order. ToType converts the arguments sent over the wire to the parameter types. Stop
 * only ends the accept loop, so connections already open go on being served.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Server
{
    /// <summary>
    /// Serves commands over TCP in the framing that EventClient reads: each frame (MessageHeader
    /// and its segments) is a CmdObject; the method of that name and parameter count is called on
    /// the first target that has it (left-out optional parameters take their defaults), and the
    /// CmdResult goes back in the same framing. A thrown exception comes back as an Alert
    /// response and in the result's error fields.
    /// </summary>
    public class CommandServer
    {
        /// <summary>
        /// Execute searches these in this order and the first target with a fitting method wins, so
        /// a name found on two targets always reaches the earlier one.
        /// </summary>
        private readonly object[] _targets;
        private TcpListener _listener;

        public CommandServer(params object[] targets)
        {
            _targets = targets;
        }

        public int Start(string address, int port)
        {
            _listener = new TcpListener(IPAddress.Parse(address), port);
            _listener.Start();
            // Accepting runs on a background thread, so Start returns at once and the thread does
            // not keep the process alive.
            new Thread(AcceptClients) { IsBackground = true }.Start();
            // Port 0 lets the system pick a free port; the value returned is the port actually
            // bound, read back from the listener.
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which the catches in
            // AcceptClients turn into the end of the loop.
            _listener?.Stop();
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    // One thread per client, so a slow command holds up only its own connection.
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                // Reads come in chunks of up to 1024 bytes that bear no relation to frame borders;
                // buffer gathers them until a whole frame is present.
                byte[] readBuffer = new byte[1024];
                MessageBuffer buffer = new MessageBuffer();
                try
                {
                    int readLength;
                    while ((readLength = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                    {
                        buffer.Add(readBuffer, readLength);
                        while (buffer.Length > MessageHeader.HdrSize)
                        {
                            // The first header bytes hold the body length as an Int32 in the
                            // machine's byte order; a length field of 20 gives a frame of HdrSize
                            // + 20 bytes.
                            int frameLength = MessageHeader.HdrSize + BitConverter.ToInt32(buffer.Read(0, MessageHeader.HdrSize), 0);
                            if (buffer.Length < frameLength)
                            {
                                // A partial frame stays buffered until more bytes are read.
                                break;
                            }
                            CmdObject cmd = new CmdObject();
                            cmd.UnpackageData(buffer);
                            // Bytes after this frame begin the next one, so they move to a new
                            // buffer and the consumed buffer is disposed.
                            MessageBuffer rest = buffer.ReadIntoMsgBuffer(frameLength, buffer.Length - frameLength);
                            buffer.Dispose();
                            buffer = rest;
                            using (MessageBuffer reply = Execute(cmd).PackageData())
                            {
                                foreach (MessageBufferSegment seg in reply.Segments)
                                {
                                    stream.Write(seg.Buffer, 0, seg.Length);
                                }
                            }
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        public CmdResult Execute(CmdObject cmd)
        {
            CmdResult result = new CmdResult(cmd.Command, cmd.ID);
            // A command sent without a parameter list is treated as having no arguments.
            List<object> args = cmd.CommandParams ?? new List<object>();
            try
            {
                foreach (object target in _targets)
                {
                    // Overloads are ordered by parameter count, so the one needing fewest
                    // parameters wins: with one argument Foo(a) is chosen over Foo(a, b = 0), and
                    // if only the second exists it runs with b at its default. Only public methods
                    // are searched.
                    var method = target.GetType().GetMethods().OrderBy(m => m.GetParameters().Length).FirstOrDefault(m => m.Name == cmd.Command
                        && m.GetParameters().Length >= args.Count && m.GetParameters().Skip(args.Count).All(p => p.IsOptional));
                    if (method != null)
                    {
                        // Each sent argument is converted to its parameter's type, and positions
                        // beyond the sent ones take the declared default value.
                        object response = method.Invoke(target, method.GetParameters().Select((p, i) => i < args.Count ? ToType(args[i], p.ParameterType) : p.DefaultValue).ToArray());
                        if (response != null && !CoreHelper.IsMessageSupported(response))
                        {
                            // A response the message format cannot carry goes back as text: an
                            // enum as its member name, anything else as XML.
                            response = response is Enum ? response.ToString() : response.ToXMLString();
                        }
                        result.CommandResponse = response;
                        return result;
                    }
                }
                // Thrown inside the try, so an unknown command also comes back through the catch
                // as an Alert.
                throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.RPC_SYSTEM,
                    string.Format("Unknown command {0} with {1} parameters", cmd.Command, args.Count));
            }
            catch (Exception ex)
            {
                // An exception thrown by the invoked method arrives here wrapped in a
                // TargetInvocationException, because the method was called through reflection.
                Alert alert = new Alert(ex);
                result.CommandResponse = alert;
                result.ErrorID = alert.Code;
                result.ErrorCode = CoreException.FormatErrorCode((ErrorCode)alert.Code);
                result.ErrorMessage = alert.Message;
            }
            return result;
        }

        private static object ToType(object value, Type type)
        {
            // Null and values that already have the parameter type pass through unchanged.
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(List<string>) && value is string)
            {
                // A comma-separated string fills a string list and drops empty items: "a,,b" gives
                // ["a", "b"].
                return ((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            if (type.IsEnum)
            {
                // Parsed case-insensitively, by member name or by numeric string.
                return Enum.Parse(type, value.ToString(), true);
            }
            // Invariant culture makes "1.5" read as 1.5 whatever the machine's locale; a
            // conversion that cannot be done throws, and Execute reports it.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
