/*
 * Parses and builds the text event lines an IO node sends for analog, digital and leak sensors. A
 * line holds "I", the CAN index, the node id and a type code. ParseEvent follows the same table
 * path as the fluidics parser, but first finds the sending node in the shared nodes list by CAN
 * index and node id, then takes the sensor name from that node. A digital input named EMO turns
 * the event into an emergency-stop type. GenerateEventString reverses the tables through a reverse
 * dictionary that is built on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Interface.HardwareData;
using System.Text.RegularExpressions;

namespace Mirovex.Core.Interface.Data
{
    public static class IoNodeEvents
    {
        /// <summary>
        /// Shared list of configured nodes that ParseEvent searches; while it is null, sensor names
        /// fall back to the numeric id.
        /// </summary>
        public static List<IONode> nodes;

        /// <summary>
        /// Regex prefix used to id events from an IO node
        /// </summary>
        public const string EventPrefix = @"I . .+";

        /// <summary>
        /// Category taken from the type code's first letter; it selects which of the node's sensor
        /// lists is searched.
        /// </summary>
        public enum EventClass
        {
            None,
            Analog,    // A
            Digital,   // D
            Leak      // L
        };

        public const string EventClassAnalog = "A";
        public const string EventClassDigital = "D";
        public const string EventClassLeak = "L";

        /// <summary>
        /// Keyed by the first letter of the type code, e.g. "D13" gives Digital.
        /// </summary>
        private static readonly Dictionary<string, EventClass> EventClassDictionary =
            new Dictionary<string, EventClass>
                {
                    { EventClassAnalog, EventClass.Analog },
                    { EventClassDigital, EventClass.Digital },
                    { EventClassLeak, EventClass.Leak },
                };

        // Event type single character codes
        public const string AnalogSensorOK = "0";
        public const string AnalogSensorAlert = "1";
        private const string _eventTypeAnalogOK = AnalogSensorOK;
        private const string _eventTypeAnalogAlert = AnalogSensorAlert;

        public enum AnalogEventType
        {
            Ok,
            Alert
        }

        /// <summary>
        /// Full codes are a class letter plus a state digit; a device id, when present, follows
        /// directly after them.
        /// </summary>
        public const string AnalogSensorOKEventStr = "A0";
        public const string AnalogSensorAlertEventStr = "A1";

        public const string DigitalDeAsserted = "D0";
        public const string DigitalAsserted = "D1";
        private const string _eventTypeDigitalDeAsserted = "0";
        private const string _eventTypeDigitalAsserted = "1";


        /// <summary>
        /// Every code here has two characters, so any longer code is read as a code plus a device
        /// id. Values must be distinct for the reverse map to build.
        /// </summary>
        private static readonly Dictionary<string, NodeEventType> EventTypeDictionary =
            new Dictionary<string, NodeEventType>
                {
                    { DigitalDeAsserted, NodeEventType.DigitalInputOff },
                    { DigitalAsserted, NodeEventType.DigitalInputOn },
                    { AnalogSensorOKEventStr, NodeEventType.AnalogSensorOk },
                    { AnalogSensorAlertEventStr, NodeEventType.AnalogSensorError },
                    { "L1", NodeEventType.LeakDetected },
                    { "L0", NodeEventType.NoLeakDetected },
                };

        /// <summary>
        /// Reverse of EventTypeDictionary: maps a NodeEventType back to its
        /// event string. Built on first use.
        /// </summary>
        private static Dictionary<NodeEventType, string> ReversEventTypeDictionary = null;

        /// <summary>
        /// Every template contains "{0}", so GenerateEventString always appends the id for the
        /// types known here.
        /// </summary>
        private static readonly Dictionary<NodeEventType, string> DisplayStringFormat =
            new Dictionary<NodeEventType, string>
                {
                    { NodeEventType.DigitalInputOff, "Digital input {0} off" },
                    { NodeEventType.DigitalInputOn, "Digital input {0} on" },
                    { NodeEventType.AnalogSensorOk, "Analog sensor {0} state Normal" },
                    { NodeEventType.AnalogSensorError, "Analog sensor {0} state Error" },
                    { NodeEventType.LeakDetected, "Leak detected on sensor {0}" },
                    { NodeEventType.NoLeakDetected, "Leak sensor not reporting a leak {0}" },
                };

        /// <summary>
        /// Converts a string from a node into display text.
        /// </summary>
        /// <param name="fullEventString">The event string to parse.</param>
        /// <param name="eventClass">OUT: Parsed EventClass.</param>
        /// <param name="eventType">OUT: Parsed NodeEventType.</param>
        /// <param name="ID">OUT: The ID component of the event type if one was given in the string.</param>
        /// <param name="eventArgs">OUT: IOStatusEventArgs that can be passed to an IO status event handler for this event.</param>
        /// <returns>A local string holding a formatted version of 'fullEventString'.</returns>
        public static string ParseEvent(string fullEventString,
                                        out EventClass eventClass,
                                        out NodeEventType eventType,
                                        out int ID,
                                        out IOStatusEventArgs eventArgs)
        {
            string str = null;
            eventClass = EventClass.None;
            eventType = NodeEventType.None;
            ID = -1;
            int deviceId = -1; // ID for the specific device within it's class (sensor, pump, etc)
            string deviceName = null; // nam as it appears in the config
            eventArgs = null;
            if (Regex.Match(fullEventString, EventPrefix).Success)
            {
                string[] chunks = fullEventString.Split(' '); // I {canIndex} {NodeId} {TypeCode}+ {id}
                // The four-part shape and a type code of at least two characters are checked
                // together, before any substring is taken.
                if (chunks.Length == 4 && chunks[3].Length >= 2)
                {
                    int canIndex;
                    int nodeId;
                    IONode node = null;
                    // The node is resolved only when both address parts parse as integers and the
                    // list is set; otherwise node stays null and names fall back to the id.
                    if (int.TryParse(chunks[1], out canIndex) && int.TryParse(chunks[2], out nodeId) && nodes != null)
                    {
                        // The first node with a matching CAN index and id is used.
                        node = nodes.Find(n => n.CanBusIndex == canIndex && n.ID == nodeId);
                    }

                    string eventTypeString = chunks[3];
                    string eventClassString = eventTypeString.Substring(0, 1);
                    bool idPresent = false;

                    if (EventClassDictionary.ContainsKey(eventClassString))
                    {
                        eventClass = EventClassDictionary[eventClassString];
                        // Exact match first: a bare "D1" sets no id, while "D13" falls to the
                        // two-character branch with id 3.
                        if (EventTypeDictionary.ContainsKey(eventTypeString))
                        {
                            eventType = EventTypeDictionary[eventTypeString];
                        }
                        else if (EventTypeDictionary.ContainsKey(eventTypeString.Substring(0, 2)))
                        {
                            idPresent = true;
                            eventType = EventTypeDictionary[eventTypeString.Substring(0, 2)];
                        }
                    }

                    if (idPresent && eventTypeString.Length > 2)
                    {
                        // If the digits do not parse, TryParse sets deviceId to 0.
                        int.TryParse(eventTypeString.Substring(2), out deviceId);
                        ID = deviceId;
                    }

                    string formatStr = null;
                    if (DisplayStringFormat.ContainsKey(eventType))
                    {
                        formatStr = DisplayStringFormat[eventType];
                    }

                    if (formatStr != null)
                    {
                        switch (eventClass)
                        {
                            case EventClass.Leak:
                                if (node != null && node.LeakSensors != null)
                                {
                                    LeakSensor f = node.LeakSensors.Find(f2 => f2.ID == deviceId);
                                    if (f != null)
                                    {
                                        deviceName = f.Name;
                                    }
                                }
                                break;
                            case EventClass.Analog:
                                // The null-conditional lookups give null when there is no node or
                                // no analog list, leaving the name unset.
                                AnalogSensor aio = node?.AnalogSensors?.Find(ai => deviceId == ai.ID);
                                if (aio != null)
                                {
                                    deviceName = aio.Name;
                                }
                                break;
                            case EventClass.Digital:
                                DigitalSensor digitalInput = node?.DigitalInputs?.Find(f => deviceId == f.ID);
                                if (digitalInput != null)
                                {
                                    deviceName = digitalInput.Name;

                                    // Matched by the configured name, not by id. DigitalInputOn
                                    // becomes EmergencyStop and any other type becomes
                                    // EmergencyStopDeasserted. The text still comes from the
                                    // digital template chosen above, e.g. "Digital input EMO on".
                                    if (IONode.DigitalInputNames.EMO.ToString() == deviceName)
                                    {
                                        eventType = eventType == NodeEventType.DigitalInputOn
                                                        ? NodeEventType.EmergencyStop
                                                        : NodeEventType.EmergencyStopDeasserted;
                                    }
                                }
                                break;
                        }
                    }

                    // If we don't have a formatted string by now then use a default format.
                    if (str == null)
                    {
                        // With an id, the template is filled with the sensor name, or with the id
                        // as text when there is no name.
                        if (idPresent)
                        {
                            if (string.IsNullOrEmpty(deviceName))
                            {
                                deviceName = string.Format("{0}", ID);
                            }
                            str = string.Format(formatStr, deviceName);
                        }
                        else
                            str = formatStr;
                    }
                }
                // Text for lines that match EventPrefix but fail the shape or lookup checks.
                if (str == null)
                {
                    str = string.Format("Uknown IONode event '{0}'. Class: {1}, type: {2}, ID: {3}", fullEventString, eventClass, eventType, ID);
                }

                // The type passed here may have been rewritten, so an EMO input reports
                // EmergencyStop rather than DigitalInputOn.
                eventArgs = new IOStatusEventArgs(deviceName, eventType, str, (int)eventType);
            }
            return str;
        }

        /// <summary>
        /// Emergency-stop types are not in EventTypeDictionary, so they have no code and give null
        /// here.
        /// </summary>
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
        /// DigitalInputOn with CAN index 1, node 5 and id 3 returns "I 1 5 D13"; types without a
        /// code give an empty string.
        /// </summary>
        public static string GenerateEventString(NodeEventType eventType, NodeAddress address, int id)
        {
            string result = "";
            string eventStr = GetEventString(eventType);
            if (eventStr != null)
            {
                if (DisplayStringFormat.ContainsKey(eventType) && DisplayStringFormat[eventType].Contains("{0}"))
                {
                    eventStr = string.Format("{0}{1}", eventStr, id);
                }

                result = string.Format("I {0} {1} {2}", address.CanBusIndex, address.NodeId, eventStr);
            }
            return result;
        }
    }
}
