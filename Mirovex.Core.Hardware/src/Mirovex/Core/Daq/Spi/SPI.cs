/*
 * Replies are matched by reference id. SendSPICommand registers the caller's queue in
 * pendingResponses before sending. OnReceived, fed by the transport's Received event, looks the id
 * up and queues the reply, and ReceiveSPIResponse waits for it and then removes the entry. Id 0
 * marks messages outside this scheme, which go through DeliverEvent to the event subscriptions.
 * Each shared collection has its own lock, because both the transport callback and the callers
 * reach it.
 */
using Mirovex.Core.Daq.Spi.Device;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using System;
using System.Collections.Generic;

namespace Mirovex.Core.Daq.Spi
{
    /// <summary>
    /// The SPI link to the boards. Each command goes out with a reference id; the board's reply
    /// comes back under that id into the caller's SpiMessageQueue. Messages without an id are
    /// events, handed to every queue whose subscription filter matches.
    /// </summary>
    public class SPI
    {
        public enum NodeState
        {
            RunningBootLoader,
            RunningApp
        };

        /// <summary>
        /// Used for every wait whose caller gives no timeout.
        /// </summary>
        private const int DefaultTimeoutMsec = 2000;

        public ILogger Logger { get; }
        public NodeVersionInfo isoVersionNumber;

        private readonly SpiTransport transport;
        private readonly List<SpiEventSubscription> subscriptions = new List<SpiEventSubscription>();
        /// <summary>
        /// An entry lasts from the send until ReceiveSPIResponse ends, whether or not a reply came.
        /// </summary>
        private readonly Dictionary<int, SpiMessageQueue> pendingResponses = new Dictionary<int, SpiMessageQueue>();
        private readonly Dictionary<NodeAddress, NodeState> nodeStates = new Dictionary<NodeAddress, NodeState>();
        private readonly List<string> log = new List<string>();
        /// <summary>
        /// Flag set that chooses which kinds of Trace line are kept; None keeps none.
        /// </summary>
        private SpiTraceOptions tracingOptions = SpiTraceOptions.None;
        /// <summary>
        /// Ids start at 1, so 0 never names a pending reply and stays free to mark events.
        /// </summary>
        private int lastRefId = 0;

        public SPI(ILogger logger, SpiTransport transport)
        {
            Logger = logger;
            this.transport = transport;
            // From here on, every message the transport receives goes through OnReceived.
            transport.Received += OnReceived;
        }

        private void OnReceived(SpiDeviceId deviceId, int refId, string message)
        {
            // Id 0 marks an unsolicited message, which goes to the event subscribers with no
            // source.
            if (refId == 0)
            {
                DeliverEvent(deviceId, message, null);
                return;
            }
            SpiMessageQueue queue;
            lock (pendingResponses)
            {
                // When ReceiveSPIResponse has already removed this id, queue stays null here.
                pendingResponses.TryGetValue(refId, out queue);
            }
            Trace(SpiTraceOptions.Messages, "Rx {0} [{1}] {2}", deviceId, refId, message);
            // A reply nobody waits for any more is dropped.
            queue?.Add(new SpiMessage(deviceId, false, refId, message));
        }

        private void Trace(SpiTraceOptions option, string format, params object[] args)
        {
            // The format string is expanded only when the option's bit is set, so disabled tracing
            // costs just this test.
            if ((tracingOptions & option) != 0)
            {
                lock (log)
                {
                    // Each line starts with the local time of day, to the millisecond.
                    log.Add(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(format, args));
                }
            }
        }

        /// <summary>
        /// Sends a command whose reply is put into responseQueue (created when null) under refId.
        /// </summary>
        public bool SendSPICommand(SpiDeviceId deviceId, string command, out int refId, ref SpiMessageQueue responseQueue)
        {
            // A caller can pass the same queue for several commands and collect all their replies
            // in one place.
            if (responseQueue == null)
            {
                responseQueue = new SpiMessageQueue();
            }
            lock (pendingResponses)
            {
                refId = ++lastRefId;
                // The queue is registered before sending, so a reply that comes back at once
                // already finds it.
                pendingResponses[refId] = responseQueue;
            }
            Trace(SpiTraceOptions.Messages, "Tx {0} [{1}] {2}", deviceId, refId, command);
            return transport.Send(deviceId, refId, command);
        }

        /// <summary>
        /// Sends a command without asking for a reply.
        /// </summary>
        public bool SendSPICommand(SpiDeviceId deviceId, string command)
        {
            Trace(SpiTraceOptions.Messages, "Tx {0} {1}", deviceId, command);
            // Id 0 asks for no reply; a message arriving with id 0 is handled as an event.
            return transport.Send(deviceId, 0, command);
        }

        /// <summary>
        /// Waits for the reply to refId in queue; other messages met on the way are put back after
        /// it. False when none arrives within the timeout.
        /// </summary>
        public bool ReceiveSPIResponse(SpiDeviceId deviceId, string command, int refId, SpiMessageQueue queue, out string response, int millisecondTimeout = DefaultTimeoutMsec)
        {
            List<SpiMessage> others = new List<SpiMessage>();
            SpiMessage message;
            // Each Get waits up to the full timeout, so every unrelated message that arrives
            // starts the wait again. The loop ends on the matching id or on a timeout.
            while ((message = queue.Get(millisecondTimeout)) != null && message.refId != refId)
            {
                others.Add(message);
            }
            // The skipped messages are added back in arrival order, so other readers of a shared
            // queue still find them.
            others.ForEach(queue.Add);
            response = message?.message;
            lock (pendingResponses)
            {
                // Removed even after a timeout, so OnReceived drops a late reply to this id.
                pendingResponses.Remove(refId);
            }
            if (response == null)
            {
                Logger?.WriteTrace(EventIDs.SPI, string.Format("No response from {0} to '{1}' within {2} ms", deviceId, command, millisecondTimeout));
            }
            return response != null;
        }

        public bool SendReceiveSPICommand(SpiDeviceId deviceId, string command, out string response, int millisecondTimeout = DefaultTimeoutMsec)
        {
            // A fresh queue for each call, so this reply never mixes with another caller's
            // messages.
            SpiMessageQueue queue = null;
            // Assigned first because a failed send skips ReceiveSPIResponse, and the out value
            // must still be set.
            response = null;
            return SendSPICommand(deviceId, command, out int refId, ref queue)
                && ReceiveSPIResponse(deviceId, command, refId, queue, out response, millisecondTimeout);
        }

        public bool SendReceiveLogSPICommand(string command, out string response, int millisecondTimeout = DefaultTimeoutMsec)
        {
            return SendReceiveSPICommand(SpiDeviceId.Log, command, out response, millisecondTimeout);
        }

        public bool SendReceiveISOSPICommand(string command, out string response, int millisecondTimeout = DefaultTimeoutMsec)
        {
            return SendReceiveSPICommand(SpiDeviceId.ISO, command, out response, millisecondTimeout);
        }

        /// <summary>
        /// The immediate path talks to the bus master itself, with the default timeout.
        /// </summary>
        public bool SendRecieveImmediateSPICommand(SpiDeviceId deviceId, string command, out string response)
        {
            // Takes the same queued path and the default timeout as SendReceiveSPICommand.
            return SendReceiveSPICommand(deviceId, command, out response);
        }

        public bool SendImmediateSPICommand(SpiDeviceId deviceId, string command)
        {
            return SendSPICommand(deviceId, command);
        }

        public SpiMessageQueue RegisterForEvent(string filter)
        {
            SpiMessageQueue queue = null;
            RegisterForEvent(filter, ref queue);
            return queue;
        }

        /// <summary>
        /// Adds a filter to queue, so one queue can collect several kinds of event.
        /// </summary>
        public void RegisterForEvent(string filter, ref SpiMessageQueue queue)
        {
            if (queue == null)
            {
                queue = new SpiMessageQueue();
            }
            lock (subscriptions)
            {
                // One queue may hold several subscriptions; a message that matches two of them is
                // queued twice.
                subscriptions.Add(new SpiEventSubscription(filter, queue));
            }
            Trace(SpiTraceOptions.Registration, "Register '{0}'", filter);
        }

        public void DeregisterForEvent(SpiMessageQueue queue)
        {
            lock (subscriptions)
            {
                // Drops every subscription that holds this queue, whatever its filter.
                subscriptions.RemoveAll(s => s.messageQueue == queue);
            }
            Trace(SpiTraceOptions.Registration, "Deregister queue");
        }

        /// <summary>
        /// Hands an event to every subscription whose filter matches it.
        /// </summary>
        public void DeliverEvent(SpiDeviceId deviceId, string message, string source)
        {
            Trace(SpiTraceOptions.Delivery, "Event {0} {1}", deviceId, message);
            lock (subscriptions)
            {
                // Delivery runs under the subscription lock, so registering or deregistering waits
                // until the event has been handed out.
                foreach (SpiEventSubscription subscription in subscriptions)
                {
                    if (subscription.Matches(message))
                    {
                        // Events carry id 0 and the given source; OnReceived passes a null source.
                        subscription.messageQueue.Add(new SpiMessage(deviceId, true, 0, message, source));
                    }
                }
            }
        }

        /// <summary>
        /// Null when nothing arrives within the timeout; the timeout is logged when logTimeout.
        /// </summary>
        public SpiMessage WaitForMessage(SpiMessageQueue queue, int millisecondTimeout, string description, bool logTimeout = true)
        {
            // Takes the next message of any kind: unlike ReceiveSPIResponse, it neither checks ids
            // nor puts anything back.
            SpiMessage message = queue.Get(millisecondTimeout);
            if (message == null && logTimeout)
            {
                Logger?.WriteTrace(EventIDs.SPI, string.Format("Timeout after {0} ms waiting for {1}", millisecondTimeout, description));
            }
            return message;
        }

        public void SetNodeState(NodeAddress address, NodeState state)
        {
            lock (nodeStates)
            {
                // Keeps the latest state for each node; a later call for the same address
                // overwrites it.
                nodeStates[address] = state;
            }
            Trace(SpiTraceOptions.Signals, "Node {0} {1}", address, state);
        }

        public bool MainboardSupportsPicReset()
        {
            // Answers from the transport alone; no board is queried.
            return transport.SupportsPicReset;
        }

        public void ResetCanMaster(SpiDeviceId deviceId)
        {
            Trace(SpiTraceOptions.Signals, "Reset CAN master {0}", deviceId);
            transport.ResetCanMaster(deviceId);
        }

        public void SetTracingOptions(int options)
        {
            // The integer is cast straight to the flag set, so options combine by OR-ing their
            // bits.
            tracingOptions = (SpiTraceOptions)options;
        }

        public void DisplayLog()
        {
            lock (log)
            {
                // Printed under the lock, so no trace line is added while printing.
                log.ForEach(Console.WriteLine);
            }
        }

        public void ClearLog()
        {
            lock (log)
            {
                // Clears only the kept lines; the tracing options stay as they are.
                log.Clear();
            }
        }
    }
}
