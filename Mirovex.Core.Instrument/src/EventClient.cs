/*
 * Sends named events to a server over one TCP connection and matches each reply to its event by
 * ID. Connect opens the socket and starts a reader thread, which rebuilds framed replies from the
 * byte stream. The reader hands each reply to EventObjManager, which attaches it to the pending
 * event in a shared cache keyed by ID. Execute caches events, sends them and busy-waits until
 * their results arrive or a timeout passes, then takes them out of the cache. The public On...
 * methods send XML payloads without waiting, and queues let callers group events and send them in
 * one write.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.NLog;
using System.Runtime.CompilerServices;
using System.Linq;
using System.IO.Compression;

namespace Mirovex.Core.Instrument
{
	// Class encapsulating communications with Core server.
	public class EventClient
	{
		#region Private Constants *********************************************

		/// <summary>
		/// Each socket read takes at most this many bytes, so a longer frame is put together from
		/// several reads in the reader's internal buffer.
		/// </summary>
		private static int READ_BUFFER_SIZE = 1024;
		private static string EOM = "\n";
		/// <summary>
		/// Wait limit in milliseconds for both Receive overloads, so a missing reply stalls the
		/// caller for up to a minute.
		/// </summary>
		private static int TIMEOUT = 60000; // 60 Second timeout

		#endregion Private Constants

		#region Private Variables *********************************************

		private System.Net.Sockets.TcpClient _tcpClient;

		/// <summary>
		/// Maps a caller-chosen queue ID to the events added under it, in order; RunQueue sends a
		/// whole list as one batch.
		/// </summary>
		private System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<EventObject>>
			_queuedEvents;

		/// <summary>
		/// Connect sets this before starting the reader thread, whose loop runs only while it stays
		/// true; Disconnect clears it, and so does a failed GetStream in Send once the socket
		/// reports it is no longer connected.
		/// </summary>
		private bool _isConnected;

		#endregion Private Variables

		#region Public Variables **********************************************

		/// <summary>The connection state of the Core.NET TCP client.</summary>
		public bool IsConnected => _isConnected;

		/// <summary>
		/// Shared by the sending threads and the reader thread; the manager locks its own cache.
		/// </summary>
		private EventObjManager _eventManager = null;

		private EventObjManager EventManager
		{
			get => _eventManager;
			set => _eventManager = value;
		}

		#endregion Public Variables


		public EventClient()
		{
			_tcpClient = null;
			_queuedEvents = new Dictionary<long, List<EventObject>>();
			_isConnected = false;
			EventManager = new EventObjManager();
		}

		#region Public Methods *************************************************

		// Resolves a host name to an IPv4 address, preferring an address starting with "192",
		// and resolves "localhost" to the IP of the local host.
		private string HostToIP(string hostname)
		{
			IPAddress[] ipaddress = Dns.GetHostAddresses(hostname);

			if (ipaddress.Length != 0)
			{
				foreach (IPAddress ip in ipaddress)
				{
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						if (ip.ToString().StartsWith("192"))
						{
							hostname = ip.ToString();
							break;
						}
					}
					if (hostname.ToLower() == "localhost")
					{
						if (ip.AddressFamily == AddressFamily.InterNetwork)
						{
							hostname = ip.ToString();
							break;
						}
					}
				}
			}

			// Any other name that has not become an IP literal gets its first IPv4 address. With
			// no IPv4 address at all the name comes back unchanged, and IPAddress.Parse in Connect
			// then throws.
			IPAddress fallback = ipaddress.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
			if (!IPAddress.TryParse(hostname, out _) && fallback != null)
				hostname = fallback.ToString();

			return hostname;
		}

		/// <summary>
		/// Connects to the server via host and port.
		/// </summary>
		/// <param name="host">The host name or IP address of the server.</param>
		/// <param name="port">The port of the server.</param>
		public void Connect(string host, int port)
		{
			// Connect failures throw before any state changes, so the client stays disconnected.
			TcpClient tcpClient = new TcpClient();

			IPEndPoint ep = new IPEndPoint(IPAddress.Parse(HostToIP(host)), port);
			tcpClient.Connect(ep);

			_isConnected = true;
			_tcpClient = tcpClient;
			// The flag and client are set before the thread starts, so its loop sees a live
			// connection. The thread is not marked as background.
			Thread messageProcessor = new Thread(ReadAndProcessResponses);
			messageProcessor.Priority = ThreadPriority.Normal;
			messageProcessor.Start();
		}

		/// <summary>
		/// Disconnects from the server.
		/// </summary>
		public void Disconnect()
		{
			// Closing the client makes the reader's blocked Read throw or return zero, which ends
			// its loop. The flag is cleared in finally even if Close throws.
			try
			{
				if (_tcpClient != null)
					_tcpClient.Close();
				_tcpClient = null;
			}
			catch (Exception)
			{
			    // fail silently as this can happen if the connection is already closed when the finalizers get called
			}
		    finally
		    {
		        _isConnected = false;
		    }
		}

		/// <summary>
		/// Spins without sleeping until the reader thread completes the event, returning true on
		/// completion within the timeout. A null event skips the loop and returns false at once.
		/// </summary>
		private bool Receive(int timeout, EventObject evnt)
		{
			bool result = false;

			DateTime exitTime = System.DateTime.Now.AddMilliseconds(timeout);
			DateTime now = System.DateTime.Now;
			if (evnt != null)
			{
				do
				{
					now = System.DateTime.Now;

					bool com = evnt.IsComplete;
					if (com)
					{
						result = true;

						break;
					}
				}
				while (exitTime > now);
			}

			if (exitTime < System.DateTime.Now)
			{
				System.Console.WriteLine("Receive command timeout ");
			}

			return result;
		}

		/// <summary>
		/// Done when every event that requires a response is complete; events sent without awaiting
		/// a reply are ignored, and an empty list returns true on the first pass.
		/// </summary>
		private bool Receive(int timeout, List<EventObject> eventList)
		{
			bool result = false;

			DateTime exitTime = System.DateTime.Now.AddMilliseconds(timeout);

			if (eventList != null)
			{
				do
				{
					bool finished = true;
					foreach (EventObject evnt in eventList)
					{
						if (evnt.ResponsRequired && !evnt.IsComplete)
						{
							finished = false;
							break;
						}
					}
					if (finished)
					{
						result = true;

						break;
					}
				}
				while (exitTime > System.DateTime.Now);
			}

			return result;
		}

		/// <summary>
		/// Locking the client keeps the segments of two concurrent messages from interleaving on
		/// the stream. With no client the data is dropped without error, and write errors reach the
		/// caller.
		/// </summary>
		private void Send(MessageBuffer data)
		{
			if (_tcpClient != null)
			{
				lock (_tcpClient)
				{
					System.Net.Sockets.NetworkStream clientStream = null;
					try
					{
						clientStream = _tcpClient.GetStream();
					}
					catch (Exception ex)
					{
						if (!_tcpClient.Connected)
						{
							_isConnected = false;
						}
						throw ex;
					}
					foreach (MessageBufferSegment seg in data.Segments)
					{
						clientStream.Write(seg.Buffer, 0, seg.Length);
					}
					clientStream.Flush();
				}
			}
		}

		/// <summary>
		/// Runs on the reader thread. Each frame is a header of HdrSize bytes holding three Int32
		/// values in machine byte order, payload length, segment count and flags, followed by the
		/// payload. The loop ends on a read error or when the peer closes the stream.
		/// </summary>
		private void ReadAndProcessResponses()
		{
			if (_tcpClient != null)
			{
				System.Net.Sockets.NetworkStream clientStream = _tcpClient.GetStream();
				int headerSize = MessageHeader.HdrSize;
				MessageHeader mh;

				MessageBuffer internalBuffer = null;

				byte[] readBuffer = new byte[EventClient.READ_BUFFER_SIZE];

				while (_isConnected)
				{
					int readLength = 0;
					try
					{
						readLength = clientStream.Read(readBuffer, 0, readBuffer.Length);
					}
					catch
					{
						break;
					}

					if (readLength == 0)
					{
						break;
					}

					// The buffer is created on the first read; later reads append to whatever
					// remains after the last complete frame.
					if (internalBuffer == null)
					{
						internalBuffer = new MessageBuffer();
						internalBuffer.Add(readBuffer, readLength);
					}
					else
					{
						internalBuffer.Add(readBuffer, readLength);
					}

					// Several frames may sit in one read, so frames are taken out until the buffer
					// no longer holds a whole one.
					while (internalBuffer.Length > headerSize)
					{
						byte[] segInfo = internalBuffer.Read(0, headerSize);
						mh.Length = System.BitConverter.ToInt32(segInfo, 0);
						mh.SegCount = System.BitConverter.ToInt32(segInfo, 4);
						mh.Flags = System.BitConverter.ToInt32(segInfo, 8);

						// Example: with a Length of 40 and H+50 bytes buffered, lengthLeft is 10,
						// so the frame is complete and 10 bytes of the next frame remain. With
						// H+30 bytes it is -10, and the loop waits for more data.
						int lengthLeft = internalBuffer.Length - (headerSize + mh.Length);

						if (lengthLeft >= 0)
						{
							EventResult result = new EventResult();
							if (result.UnpackageData(internalBuffer))
							{
								// The bytes after the frame become the new buffer and the old one
								// is disposed, so the next header always starts at offset 0.
								MessageBuffer newMessageBuffer = internalBuffer.ReadIntoMsgBuffer(headerSize + mh.Length, lengthLeft);
								internalBuffer.Dispose();
								internalBuffer = newMessageBuffer;
								newMessageBuffer = null;
								// Null when no event with this ID is cached, for example after its
								// sender timed out and removed it; only matched events have their
								// stopwatch stopped.
								EventObject eObject = this.EventManager.ProcessResponse(result);
								if (eObject != null)
								{
									eObject.StopStopwatch();
								}
							}
							else
							{
								// Drop a frame that cannot be unpacked so the next header is read.
								MessageBuffer newMessageBuffer = internalBuffer.ReadIntoMsgBuffer(headerSize + mh.Length, lengthLeft);
								internalBuffer.Dispose();
								internalBuffer = newMessageBuffer;
							}
						}
						else
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the list on first use. Adding the same event twice sends it twice.
		/// </summary>
		public void AddEventToQueue(long queueID, EventObject cmd)
		{
			if (_queuedEvents.ContainsKey(queueID))
				_queuedEvents[queueID].Add(cmd);
			else
			{
				List<EventObject> evnts = new List<EventObject>();
				evnts.Add(cmd);
				_queuedEvents.Add(queueID, evnts);
			}
		}

		/// <summary>
		/// Returns the same list, whose events now carry their results. The queue is kept, so
		/// running it again sends it again; an unknown ID gives null.
		/// </summary>
		public List<EventObject> RunQueue(long queueID)
		{
			if (_queuedEvents.ContainsKey(queueID))
			{
				List<EventObject> results = _queuedEvents[queueID];
				Execute(results);
				return results;
			}

			return null;
		}

		/// <summary>
		/// Also takes the queued events out of the manager's cache so late replies are not matched;
		/// an unknown ID does nothing.
		/// </summary>
		public void RemoveEventQueue(long queueID)
		{
			if (_queuedEvents.ContainsKey(queueID))
			{
				if (_queuedEvents[queueID] != null)
				{
					foreach (var item in _queuedEvents[queueID])
						EventManager.RemoveFromCache(item);

					_queuedEvents[queueID].Clear();
				}

				_queuedEvents.Remove(queueID);
			}
		}

		/// <summary>
		/// Caching comes before sending so that a fast reply can already be matched. The event
		/// leaves the cache after the wait whether or not it finished. An Alert reply becomes a
		/// CoreException unless the caller asked for an Alert, and a reply of another type than T
		/// makes the cast throw.
		/// </summary>
		private T Execute<T>(EventObject cobj, bool responseRequired = true)
		{
			object result = null;
			EventManager.AddToCache(cobj);
			cobj.ResponsRequired = responseRequired;
			using (MessageBuffer data = cobj.PackageData())
			{
				cobj.StartStopwatch();
				Send(data);
			}

			if (cobj.ResponsRequired)
			{
				Receive(EventClient.TIMEOUT, cobj);
			}

			EventManager.RemoveFromCache(cobj);

			if (cobj.ResponsRequired)
			{
				result = cobj.Result.EventResponse;

				if ((result is Alert) && (typeof(T) != typeof(Alert)))
				{
					var alert = (Alert)result;
					throw new CoreException((ErrorCode)alert.Code, (SubsystemCode)alert.Subsystem,
							string.Format("Client threw an exception processing event '{0}': {1}", cobj.Event,
								alert.GetCoreException().Message), ErrorSeverity.Error);
				}
			}

			return result != null ? (T)result : default(T);
		}

		/// <summary>
		/// Sends without waiting and returns at once.
		/// </summary>
		void Execute(EventObject cobj)
		{
			Execute<bool>(cobj, false);
		}

		/// <summary>
		/// Packs every event into one buffer and sends it in a single write, then waits up to
		/// TIMEOUT for all events that need replies. Alerts are not turned into exceptions here;
		/// results stay on the event objects.
		/// </summary>
		public void Execute(List<EventObject> eventList)
		{
			if (eventList != null)
			{
				using (MessageBuffer data = new MessageBuffer())
				{
					for (int i = 0; i < eventList.Count; ++i)
					{
						EventObject evnt = eventList[i];
						evnt.PackageData(data);
					}
					// NOTE: This needs to occur AFTER packaging the data, to get the correct ID for the awaited result
					for (int i = 0; i < eventList.Count; ++i)
					{
						EventObject evnt = eventList[i];
						evnt.StartStopwatch();
						EventManager.AddToCache(evnt);
					}

					Send(data);
					Receive(EventClient.TIMEOUT, eventList);

					for (int i = 0; i < eventList.Count; ++i)
					{
						EventObject evnt = eventList[i];
						EventManager.RemoveFromCache(evnt);
					}
				}
			}
		}

		#endregion


		#region CLient Server Communication **********************************************

		// create a client which then send an OnLogUpadte to the server....
		public void OnLogUpdate(List<LogItem> logItems)
		{
			// Each On... method serializes its argument to XML and sends it under a fixed event
			// name without waiting for a reply, so failures on the server side do not reach the
			// caller.
			string logItemsXml = CoreHelper.ToXMLString(logItems);

			EventObject cobj = CreateOnLogUpdate(logItemsXml);

			Execute(cobj);
		}


		private EventObject CreateOnLogUpdate(string logItemsXml)
		{
			return new EventObject("OnLogUpdateXML", logItemsXml);
		}


		/// <summary>
		/// Send a sim status update to the server.
		/// </summary>
		public void OnStatusUpdate(MessageEventArgs e)
		{
			string eventArgsXml = CoreHelper.ToXMLString(e);

			EventObject cobj = CreateOnStatusUpdate(eventArgsXml);

			Execute(cobj);
		}

		private EventObject CreateOnStatusUpdate(string messageEventArgsXml)
		{
			return new EventObject("OnStatusUpdateXML", messageEventArgsXml);
		}


		/// <summary>
		/// Sends the OnDataReady event to the server.
		/// </summary>
		/// <param name="identifierID"></param>
		/// <param name="type"></param>
		/// <param name="args"></param>
		/// <param name="bulkData"></param>
		public void OnDataReady(string identifierID, BulkDataType type, List<object> args, string bulkData)
		{
			// delclare a data ready arguments that is then serialized
			DataReadyArgs dataReadyArgs = new DataReadyArgs()
			{
				IdentifierID = identifierID,
				Type = type,
				Args = args,
				BulkData = bulkData
			};

			string dataReadyArgsXml = CoreHelper.ToXMLString(dataReadyArgs);

			EventObject cobj = CreateOnDataReady(dataReadyArgsXml);

			Execute(cobj);
		}

		private EventObject CreateOnDataReady(string dataReadyArgsXml)
		{
			return new EventObject("OnDataReadyXML", dataReadyArgsXml);
		}


		/// <summary>
		/// Sends the OnSystemEvent event to the server.
		/// </summary>
		/// <param name="systemEventData"></param>
		public void OnSystemEvent(SystemEventData systemEventData)
		{
			// The event data is wrapped in SystemEventArgs before serializing, so the XML has that
			// type at its root.
			SystemEventArgs systemEventArgs = new SystemEventArgs()
			{
				SystemEventData = systemEventData
			};

			string systemEventArgsXml = CoreHelper.ToXMLString(systemEventArgs);

			EventObject cobj = CreateOnSystemEventReady(systemEventArgsXml);

			Execute(cobj);
		}

		private EventObject CreateOnSystemEventReady(string systemEventArgsXml)
		{
			return new EventObject("OnSystemEventXML", systemEventArgsXml);
		}


		/// <summary>
		/// Sends the OnPathNotify event to the server.
		/// </summary>
		/// <param name="pathNotifyArgs">The path notify arguments, sent as XML.</param>
		public void OnPathNotify(PathNotifyEventArgs pathNotifyArgs)
		{
			// create an object that we can serialize that contains the envelope and content of the message
			string pathNotifyArgsXml = CoreHelper.ToXMLString(pathNotifyArgs);
			EventObject cobj = CreateOnPathNotify(pathNotifyArgsXml);

			Execute(cobj);
		}

		private EventObject CreateOnPathNotify(string pathNotifyArgsXml)
		{
			return new EventObject("OnPathNotifyXML", pathNotifyArgsXml);
		}

		private EventObject CreateOnPathStatus(string pathStatusArgsXml)
		{
			return new EventObject("OnPathStatusXML", pathStatusArgsXml);
		}

		/// <summary>
		/// Sends the OnPathStatus event to the server.
		/// </summary>
		/// <param name="pathStatArgs">The path status arguments, sent as XML.</param>
		public void OnPathStatus(PathStatusEventArgs pathStatArgs)
		{
			// create an object that we can serialize that contains the envelope and content of the message
			string pathStatusArgs = CoreHelper.ToXMLString(pathStatArgs);
			EventObject cobj = CreateOnPathStatus(pathStatusArgs);

			Execute(cobj);
		}


		public void OnIOStatusEvent(IOStatusEventArgs e)
		{
			// Unlike the other On... methods, serializing happens inside the Create helper.
			EventObject cobj = CreateOnIOStatusEvent(e);

			Execute(cobj);
		}

		private EventObject CreateOnIOStatusEvent(IOStatusEventArgs e)
		{
			string IOStatusEventArgsXml = CoreHelper.ToXMLString(e);
			return new EventObject("OnIOStatusEventXml", IOStatusEventArgsXml);
		}

		#endregion
	}

	/// <summary>
	/// Holds the events awaiting replies, keyed by event ID. Every access locks the dictionary
	/// because callers add and remove entries while the reader thread looks them up.
	/// </summary>
	class EventObjManager
	{
		Dictionary<long, EventObject> _eventCache = new Dictionary<long, EventObject>();

		private Dictionary<long, EventObject> EventCache
		{
			get => _eventCache;
			set => _eventCache = value;
		}

		public void AddToCache(EventObject obj)
		{
			lock (EventCache)
			{
				// An event with an ID already present replaces the older entry, whose reply can
				// then no longer be matched.
				if (EventCache.ContainsKey(obj.ID))
					EventCache[obj.ID] = obj;
				else
					EventCache.Add(obj.ID, obj);
			}
		}

		public void RemoveFromCache(EventObject obj)
		{
			lock (EventCache)
			{
				if (EventCache.ContainsKey(obj.ID))
					EventCache.Remove(obj.ID);
			}
		}

		public void RemoveFromCache(long key)
		{
			lock (EventCache)
			{
				if (EventCache.ContainsKey(key))
					EventCache.Remove(key);
			}
		}

		/// <summary>
		/// Attaches the reply to the cached event and returns it, or returns null for an unknown
		/// ID. The entry stays cached until its sender removes it.
		/// </summary>
		public EventObject ProcessResponse(EventResult result)
		{
			EventObject eobj = null;
			if (EventCache != null)
			{
				lock (EventCache)
				{
					if (EventCache.ContainsKey(result.ID))
					{
						eobj = EventCache[result.ID];
						eobj.Result = result;
					}
				}
			}
			return eobj;
		}
	}
}
