using System;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Interface = Mirovex.Core.Interface;
using HardwareData = Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Hardware
{
   /// <summary>
   /// Message Object. These are the messages sent and received via the SPI Server
   /// </summary>
   public class SpiMessage
   {
      /// <value>
      /// Gets the device id this message was sent from/received by
      /// </value>
      public HardwareData.SpiDeviceId deviceId { get; set; }

      /// <value>
      /// Gets the Reference Id (if any) of this message.
      /// </value>
      public int refId { get; set; }

      /// <value>
      /// Gets the contents of this message.
      /// </value>
      public string message { get; set; }

      /// <value>
      /// Gets a value indicatig if this message is an event.
      /// </value>
      public bool isEvent { get; set; }

      /// <value>
      /// Gets the source Name of this message.
      /// </value>
      public string source { get; set; }

      public SpiMessage(HardwareData.SpiDeviceId deviceId, bool isEvent, int refId, string message, string source = null)
      {
         this.deviceId = deviceId;
         this.isEvent = isEvent;
         this.refId = refId;
         this.message = message;
         if (source == null)
         {
            // A null source falls back to a name built from the device id, e.g. "SpiDeviceId.X"
            // for device X.
            this.source = string.Format("SpiDeviceId.{0}", deviceId);
         }
         else
         {
            this.source = source;
         }
      }
   }

   /// <summary>
   /// This is a thread safe queue ideal for message passing
   /// </summary>
   public class SpiMessageQueue
   {
      private EventWaitHandle _event;
      private Queue<SpiMessage> messageQueue;
      private Boolean shuttingDown = false;
      public SpiMessageQueue()
      {
         shuttingDown = false;
         // AutoReset releases one waiter per Set, and a Set with no waiter stays signalled until
         // the next wait consumes it.
         _event = new EventWaitHandle(false, EventResetMode.AutoReset);
         messageQueue = new Queue<SpiMessage>();
      }

      public void Add(SpiMessage message)
      {
         lock (messageQueue)
         {
            messageQueue.Enqueue(message);
            // Set runs inside the lock so a signal never comes before its item is in the queue.
            _event.Set();
         }
      }
      /// <summary>
      /// Gets the next available Message
      /// </summary>
      /// <returns>
      /// Null if no current ones awaiting processing
      /// </returns>
      private SpiMessage GetMsg()
      {
         SpiMessage msg = null;
         lock (messageQueue)
         {
            if (messageQueue.Count > 0) msg = messageQueue.Dequeue();
         }
         return msg;
      }
      /// <summary>
      /// Waits to recieve next available message if non available
      /// </summary>
      /// <returns>
      /// Message or null if shutting down.
      /// </returns>
      public SpiMessage Get()
      {
         SpiMessage msg = GetMsg();
         // Waits with no timeout, so this blocks until Add or Shutdown sets the event. It loops so
         // that a wake whose item another reader took waits again; a waiter woken by Shutdown
         // returns null.
         while ((msg == null) && (!shuttingDown) && _event.WaitOne())
         {
            msg = GetMsg();
         }
         if (shuttingDown) _event.Set();
         return msg;
      }

      public int MessageCount()
      {
         return messageQueue.Count;
      }
      public SpiMessage GetRequestedMessage(int index)
      {
         // Copies the queue without removing anything. An index out of range throws
         // IndexOutOfRangeException.
         return messageQueue.ToArray()[index];
      }
      public SpiMessage Get(int millesecondsTimeout)
      {
         SpiMessage msg = GetMsg();
         // Loops so that a wake whose item was taken by another reader waits again. It ends with
         // null on timeout, so each wait gets the full timeout and the total can exceed it.
         while ((msg == null) && (!shuttingDown) && _event.WaitOne(millesecondsTimeout))
         {
            msg = GetMsg();
         }
         if (shuttingDown) _event.Set();
         return msg;
      }

      public void Shutdown()
      {
         // Set wakes one waiter, which sets the event again so the next blocked reader wakes too.
         shuttingDown = true;
         _event.Set();
      }
   }

   /// <summary>
   /// Object used to hold a Regex filter and its associated Message queue.
   /// </summary>
   public class SpiEventSubscription
   {
      public Regex eventFilter { get; }
      public SpiMessageQueue messageQueue { get; }

      public SpiEventSubscription(string filter, SpiMessageQueue messageQueue)
      {
         eventFilter = new Regex(filter);
         this.messageQueue = messageQueue;
      }

      public bool Matches(string eventMessage)
      {
         // Any substring match counts unless the filter is anchored.
         return eventFilter.Match(eventMessage).Success;
      }
   }
}
