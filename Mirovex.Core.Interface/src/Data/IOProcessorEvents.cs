using System.Collections.Generic;
using System;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// The processor's event strings are whole fixed codes with no address or device ID.
    /// </summary>
    public static class IoProcessorEvents
    {
        public const string EventPrefix = "IOP";

        public const string AmpOn = "IOP0";
        public const string AmpOff = "IOP1";
        public const string AmpFaulted = "IOP2";
        public const string PulserTempNormal = "IOP3";
        public const string PulserOverTemp = "IOP4";

        private static Dictionary<string, NodeEventType> EventTypeDictionary =
            new Dictionary<string, NodeEventType>
                {
                    { AmpOn, NodeEventType.AmpOn },
                    { AmpOff, NodeEventType.AmpOff },
                    { AmpFaulted, NodeEventType.AmpFaulted },
                    { PulserTempNormal, NodeEventType.PulserTempNormal },
                    { PulserOverTemp, NodeEventType.PulserOverTemp },
                };

        /// <summary>
        /// Reverse of EventTypeDictionary: maps a NodeEventType back to its
        /// event string. Built on first use.
        /// </summary>
        private static Dictionary<NodeEventType, string> ReversEventTypeDictionary = null;

        private static Dictionary<NodeEventType, string> DisplayStringFormat =
            new Dictionary<NodeEventType, string>
                {
                    { NodeEventType.AmpOn, "Amplifier On" },
                    { NodeEventType.AmpOff, "Amplifier off" },
                    { NodeEventType.AmpFaulted, "Amplifier Faulted" },
                    { NodeEventType.PulserTempNormal, "Pulser temp normal" },
                    { NodeEventType.PulserOverTemp, "Pulser over temperature" },
                };

        /// <summary>
        /// Converts a string from ioProcessor into display text.
        /// </summary>
        /// <param name="fullEventString">The event string to parse.</param>
        /// <param name="eventType">Parsed NodeEventType.</param>
        /// <param name="eventArgs">IOStatusEventArgs for this event, or null if the string is not known.</param>
        /// <returns>String holding a formatted version of 'fullEventString'.</returns>
        public static string ParseEvent(string fullEventString, out NodeEventType eventType, out IOStatusEventArgs eventArgs)
        {
            string str = null;
            eventType = NodeEventType.None;
            string deviceDescription = ""; //there is no device associated with these events.
            eventArgs = null;

            // Needs an exact match on the whole string; any added text or address makes it unknown
            // and the method returns null.
            if (EventTypeDictionary.ContainsKey(fullEventString))
            {
                eventType = EventTypeDictionary[fullEventString];

                if (DisplayStringFormat.ContainsKey(eventType))
                {
                    str = DisplayStringFormat[eventType];
                }

                // No device goes with these events, so the description is empty rather than null.
                eventArgs = new IOStatusEventArgs(deviceDescription, eventType, str, (int)eventType);
            }

            return str;
        }

        static private string GetEventString(NodeEventType eventType)
        {
            string result = null;
            if (ReversEventTypeDictionary == null)
            {
                ReversEventTypeDictionary = new Dictionary<NodeEventType, string>();
                foreach (var pair in EventTypeDictionary)
                {
                    ReversEventTypeDictionary.Add(pair.Value, pair.Key);
                }
            }
            if (ReversEventTypeDictionary.ContainsKey(eventType))
            {
                result = ReversEventTypeDictionary[eventType];
            }

            return result;
        }

        /// <summary>
        /// Returns the number after "IOP", e.g. AmpFaulted gives 2, or -1 for a type this class
        /// does not know.
        /// </summary>
        public static int GetEventIndex(NodeEventType eventType)
        {
            int result = -1;
            string eventTypeStr = GetEventString(eventType);
            if (eventTypeStr != null)
            {
                int.TryParse(eventTypeStr.Substring(EventPrefix.Length), out result);
            }

            return result;
        }
        /// <summary>
        /// Generates an event string from a given event type.
        /// </summary>
        /// <param name="eventType">The event to generate a string for. Null is returned if we don't know the string.</param>
        /// <returns>The event string, or null.</returns>
        public static string GenerateEventString(NodeEventType eventType)
        {
            return GetEventString(eventType);
        }
    }
}
