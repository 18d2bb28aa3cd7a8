/*
 * Forwards the instrument's events to remote event servers and answers the system commands. The
 * constructor hooks path status, path notify, system and IO status events, and each handler passes
 * a send action to SendEvent, which calls it on every connected client. Clients are stored by a
 * "host:port" key, and every read or change of that dictionary happens under a lock on it.
 * Shutdown disconnects and drops all clients before it calls the shutdown delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirovex.Core.Interface.Data;
using Mirovex.SignIn;

namespace Mirovex.Core.Instrument
{
    /// <summary>
    /// Serves the system commands: system info, the connection check, the event servers that the
    /// instrument's events go out to, restart and shutdown. Sign-in is handed to the sign-in service.
    /// </summary>
    public class SystemController : ISystemController
    {
        private readonly InstrumentController _instrument;
        private readonly Action _shutdown;
        /// <summary>
        /// Keyed by host + ":" + port, so one port on one host has at most one client.
        /// </summary>
        private readonly Dictionary<string, EventClient> _eventClients = new Dictionary<string, EventClient>();

        public SystemController(InstrumentController instrument, Action shutdown)
        {
            _instrument = instrument;
            _shutdown = shutdown;
            _instrument.EventSystem.PathStatus += (sender, e) => SendEvent(client => client.OnPathStatus(e));
            _instrument.EventSystem.PathNotify += (sender, e) => SendEvent(client => client.OnPathNotify(e));
            _instrument.EventSystem.SystemEvent += (sender, e) => SendEvent(client => client.OnSystemEvent(e));
            _instrument.OnIOStatusEvent += (sender, e) => SendEvent(client => client.OnIOStatusEvent(e));
        }

        public SystemInfo GetSystemInfo()
        {
            SystemInfo info = new SystemInfo();
            info.SoftwareVersion = typeof(SystemController).Assembly.GetName().Version.ToString();
            // The build date is the assembly file's last write time on disk, so copying or
            // touching the file changes it.
            info.BuildDate = File.GetLastWriteTime(typeof(SystemController).Assembly.Location);
            foreach (ServerType serverType in new[] { ServerType.System, ServerType.Config, ServerType.API })
            {
                info.Servers.Add(new ServerInfo() { ServerType = serverType, ConnectionType = ConnectionType.tcp.ToString() });
            }
            return info;
        }

        public bool VerifyConnection()
        {
            // Always true, with no check of any link.
            return true;
        }

        public bool SubscribeToEventServer(string host, int port)
        {
            EventClient client = new EventClient();
            // Connecting happens before the lock is taken, so a slow connect does not hold up
            // SendEvent on other threads.
            client.Connect(host, port);
            lock (_eventClients)
            {
                // Drops and disconnects any earlier client on the same key; the nested lock is
                // allowed because C# locks are reentrant on the same thread.
                UnsubscribeToEventServer(host, port);
                _eventClients[host + ":" + port] = client;
            }
            // The client stays registered even when the connect failed; SendEvent then skips it
            // while it is not connected.
            return client.IsConnected;
        }

        public bool UnsubscribeToEventServer(string host, int port)
        {
            lock (_eventClients)
            {
                EventClient client;
                if (!_eventClients.TryGetValue(host + ":" + port, out client))
                {
                    return false;
                }
                client.Disconnect();
                // The key was just found, so this returns true.
                return _eventClients.Remove(host + ":" + port);
            }
        }

        public bool Login(string userName, string encryptedPassword, string encryptedKey)
        {
            return SignInService.Login(userName, encryptedPassword, encryptedKey);
        }

        public bool Logout(string userName, string encryptedPassword, string encryptedKey)
        {
            return SignInService.Logout(userName, encryptedPassword, encryptedKey);
        }

        public bool Restart()
        {
            return _instrument.InitializeInstrumentController(false);
        }

        public bool Shutdown()
        {
            lock (_eventClients)
            {
                foreach (EventClient client in _eventClients.Values)
                {
                    client.Disconnect();
                }
                _eventClients.Clear();
            }
            // Runs after the lock is released, so the delegate never runs while the client
            // dictionary is locked.
            _shutdown();
            return true;
        }

        private void SendEvent(Action<EventClient> send)
        {
            List<EventClient> clients;
            lock (_eventClients)
            {
                // A snapshot lets sends run outside the lock, so a subscribe or unsubscribe during
                // sending cannot change the collection being iterated.
                clients = new List<EventClient>(_eventClients.Values);
            }
            foreach (EventClient client in clients)
            {
                if (client.IsConnected)
                {
                    send(client);
                }
            }
        }
    }
}
