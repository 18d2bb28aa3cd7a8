/*
 * Translates the text event lines a fluidics controller sends into a class, a NodeEventType, an
 * optional device id and display text, and builds such lines back from a NodeEventType. A line
 * holds "F", the CAN index, the node id and a type code. ParseEvent reads the type code's first
 * letter through EventClassDictionary, the whole or two-character code through
 * EventTypeDictionary, and the message through DisplayStringFormat. It fills any "{0}" with a
 * device name from the shared FluidicsPneumaticsIO configuration, or with the numeric id.
 * GenerateEventString walks the same tables backwards through a reverse dictionary that is built
 * on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// FluidicsController event constants and parsing helpers.
    /// </summary>
    public static class FluidicsControllerEvents
    {
        /// <summary>
        /// Represents that data required in order to format the
        /// textual information of an event.
        /// </summary>
        public static FluidicsPneumaticsIO FluidicsPneumaticsIO;

        /// <summary>
        /// Regex prefix used to id events from the FluidicsController
        /// </summary>
        public const string EventPrefix = @"F . .+";

        /// <summary>
        /// Coarse category taken from the first letter of a type code. It decides which device list
        /// ParseEvent searches for a name and whether the reset prefix is added.
        /// </summary>
        public enum EventClass
        {
            /// <summary>
            /// Stays set when the first letter is not a key of EventClassDictionary.
            /// </summary>
            None,
            Reset,          // R
            Temp,           // T
            Pump,           // P
            FluidLevel,     // W
            Leak,           // L
            CDA,            // C
            Vaccuum,        // V
            SwToggle,       // S
            Digital,        // D
        };

        /// <summary>
        /// Keyed by the single leading letter of the type code, so "P12" and "P1" both resolve to
        /// Pump. The Digital class has no named constant and is keyed by a literal.
        /// </summary>
        private static Dictionary<string, EventClass> EventClassDictionary =
            new Dictionary<string, EventClass>
                {
                    { EventClassReset, EventClass.Reset },
                    { EventClassTemp, EventClass.Temp },
                    { EventClassPump, EventClass.Pump },
                    { EventClassFluidLevel, EventClass.FluidLevel },
                    { EventClassLeak, EventClass.Leak },
                    { EventClassCDA, EventClass.CDA },
                    { EventClassVac, EventClass.Vaccuum },
                    { EventClassSwToggle, EventClass.SwToggle},
                    {"D", EventClass.Digital}
                };

        /// <summary>
        /// Being const, these are substituted at compile time, so the dictionary above can use them
        /// even though they are declared after it.
        /// </summary>
        public const string EventClassReset = "R";
        public const string EventClassTemp = "T";
        public const string EventClassPump = "P";
        public const string EventClassFluidLevel = "W";
        public const string EventClassLeak = "L";
        public const string EventClassCDA = "C";
        public const string EventClassVac = "V";
        public const string EventClassSwToggle = "S";

        /// <summary>
        /// Full type codes are a class letter plus state digits. Most have two characters, which
        /// ParseEvent relies on when it splits a longer code into a code and a device id. The
        /// unknown reset code has three characters and is found only by the exact-match lookup.
        /// </summary>
        public const string PowerOnReset = "R0";
        public const string LowVoltageReset = "R1";
        public const string MasterClearReset = "R2";
        public const string BrownoutReset = "R3";
        public const string WatchdogWakeupReset = "R4";
        public const string WatchdogTimeoutReset = "R5";
        public const string UnknownReset = "R99";

        /// <summary>
        /// Temperature events show their display text unchanged; digits after the two-character
        /// code are still parsed into ID but do not appear in the text.
        /// </summary>
        public const string TempNormal  = "T0";
        public const string TempWarning = "T1";
        public const string TempError   = "T2";
        public const string TempDisconnected = "T3";
    
        /// <summary>
        /// A pump code may be followed by a pump id, e.g. "P12" means state P1 for pump 2.
        /// </summary>
        public const string PumpStopped = "P0";
        public const string PumpRunning = "P1";
        public const string PumpFlushing = "P2";
        public const string PumpPoweredOff = "P3";
        public const string PumpDisconnected = "P4";
        public const string PumpDry = "P5";

        /// <summary>
        /// Float and reservoir codes take their device name from the configured Floats list,
        /// matched by the trailing id.
        /// </summary>
        public const string FloatDisconnected = "W0";
        public const string ReservoirEmpty = "W1";
        public const string ReservoirLow = "W2";
        public const string ReservoirNormal = "W3";
        public const string ReservoirHigh = "W4";
        public const string ReservoirFull = "W5";

        public const string NoLeakDetected = "L0";
        public const string LeakDetected = "L1";

        public const string CompressedAirPessureLow  = "C0";
        public const string CompressedAirPessureNormal = "C1";

        /// <summary>
        /// Vacuum codes, like temperature codes, are displayed without a device name.
        /// </summary>
        public const string VacuumPressureHigh = "V0";
        public const string VacuumPressureNormal = "V1";

        /// <summary>
        /// Software toggle events have no case in ParseEvent's switch, so their text comes from the
        /// default formatting path.
        /// </summary>
        public const string SoftwareToggleOff = "S0";
        public const string SoftwareToggle1 = "S1";
        public const string SoftwareToggle2 = "S2";

        /// <summary>
        /// Maps a full type code to its NodeEventType; ParseEvent tries the whole code first and
        /// then its first two characters. GetEventString inverts this map, and adding a value that
        /// is already a key would throw, so each NodeEventType may come from only one code.
        /// </summary>
        private static Dictionary<string, NodeEventType> EventTypeDictionary =
            new Dictionary<string, NodeEventType>
                {
                    { PowerOnReset, NodeEventType.FluidicsPowerOnReset},
                    { LowVoltageReset, NodeEventType.FluidicsLowVoltageReset},
                    { MasterClearReset, NodeEventType.FluidicsMasterClearReset},
                    { BrownoutReset, NodeEventType.FluidicsBrownoutReset},
                    { WatchdogWakeupReset, NodeEventType.FluidicsWatchdogWakeupReset},
                    { WatchdogTimeoutReset, NodeEventType.FluidicsWatchdogTimeoutReset},
                    { UnknownReset, NodeEventType.FluidicsUnknownReset},
                    { TempNormal, NodeEventType.FluidTempNormal},
                    { TempWarning, NodeEventType.FluidTempWarning},
                    { TempError, NodeEventType.FluidTempError},
                    { TempDisconnected, NodeEventType.FluidTempDisconnected},
                    { PumpStopped, NodeEventType.PumpStopped},
                    { PumpRunning, NodeEventType.PumpRunning},
                    { PumpFlushing, NodeEventType.PumpFlushing},
                    { PumpDisconnected, NodeEventType.PumpDisconnected},
                    { PumpDry, NodeEventType.PumpDry},
                    { PumpPoweredOff, NodeEventType.PumpPoweredOff},
                    { FloatDisconnected, NodeEventType.FloatDisconnected},
                    { ReservoirEmpty, NodeEventType.ReservoirEmpty},
                    { ReservoirLow, NodeEventType.ReservoirLow},
                    { ReservoirNormal, NodeEventType.ReservoirNormal},
                    { ReservoirHigh, NodeEventType.ReservoirHigh},
                    { ReservoirFull, NodeEventType.ReservoirFull},
                    { LeakDetected, NodeEventType.LeakDetected},
                    { NoLeakDetected, NodeEventType.NoLeakDetected},
                    { CompressedAirPessureLow, NodeEventType.CompressedAirPessureLow},
                    { CompressedAirPessureNormal, NodeEventType.CompressedAirPessureNormal},
                    { VacuumPressureHigh, NodeEventType.VacuumPressureHigh},
                    { VacuumPressureNormal, NodeEventType.VacuumPressureNormal},
                    { SoftwareToggleOff, NodeEventType.FluidicsSoftwareToggleOff},
                    { SoftwareToggle1, NodeEventType.FluidicsSoftwareToggle1},
                    { SoftwareToggle2, NodeEventType.FluidicsSoftwareToggle2},
                    {"D0", NodeEventType.DigitalInputOff},
                    {"D1", NodeEventType.DigitalInputOn}
                };

        /// <summary>
        /// Reverse of EventTypeDictionary: maps a NodeEventType back to its
        /// event string. Built on first use.
        /// </summary>
        private static Dictionary<NodeEventType, string> ReversEventTypeDictionary = null;

        /// <summary>
        /// Display templates per NodeEventType. A "{0}" is filled with the device name or the
        /// numeric id. GenerateEventString also checks for "{0}" to decide whether to append an id
        /// to the code.
        /// </summary>
        private static Dictionary<NodeEventType, string> DisplayStringFormat =
            new Dictionary<NodeEventType, string>
                {
                    {NodeEventType.FluidicsPowerOnReset, "Power On"},
                    {NodeEventType.FluidicsLowVoltageReset, "Low voltage"},
                    {NodeEventType.FluidicsMasterClearReset, "Master clear asserted"},
                    {NodeEventType.FluidicsBrownoutReset, "Brownout"},
                    {NodeEventType.FluidicsWatchdogWakeupReset, "Watchdog wakeup"},
                    {NodeEventType.FluidicsWatchdogTimeoutReset, "Watchdog timeout"},
                    {NodeEventType.FluidicsUnknownReset, "Reason unknown"},
                    {NodeEventType.FluidTempNormal, "Temperature transitioned into the normal operating range"},
                    {NodeEventType.FluidTempWarning, "Temperature transitioned into the warning range"},
                    {NodeEventType.FluidTempError, "Temperature transitioned into the Error range"},
                    {NodeEventType.FluidTempDisconnected, "Temperature Controller is disconnected"},
                    {NodeEventType.PumpStopped, "Pump {0} Stopped"},
                    {NodeEventType.PumpRunning, "Pump {0} is running"},
                    {NodeEventType.PumpFlushing, "Pump {0} is flushing"},
                    {NodeEventType.PumpDisconnected, "Pump {0} Disconnected"},
                    {NodeEventType.PumpDry, "Pump {0} Stopped, running dry"},
                    {NodeEventType.PumpPoweredOff, "Pump {0} is powered off"},
                    {NodeEventType.FloatDisconnected, "Float {0} is disconnected"},
                    {NodeEventType.ReservoirEmpty, "Reservoir {0} is empty"},
                    {NodeEventType.ReservoirLow, "Reservoir {0} is running low"},
                    {NodeEventType.ReservoirNormal, "The fluid level in reservoir {0} is normal"},
                    {NodeEventType.ReservoirHigh, "The fluid level in reservoir {0} is high"},
                    {NodeEventType.ReservoirFull, "Reservoir {0} is full"},
                    {NodeEventType.LeakDetected, "Leak detected on sensor {0}"},
                    {NodeEventType.NoLeakDetected, "Leak sensor not reporting a leak {0}"},
                    {NodeEventType.CompressedAirPessureLow, "Compressed air pressure on sensor {0} below threshold"},
                    {NodeEventType.CompressedAirPessureNormal, "Compressed air pressure on sensor {0} is normal"},
                    {NodeEventType.VacuumPressureHigh, "Vacuum pressure is above threshold"},
                    {NodeEventType.VacuumPressureNormal, "Vacuum pressure back to normal"},
                    {NodeEventType.FluidicsSoftwareToggleOff, "Software toggle off"},
                    {NodeEventType.FluidicsSoftwareToggle1, "Software toggle 1 active"},
                    {NodeEventType.FluidicsSoftwareToggle2, "Software toggle 2 active"},
                    {NodeEventType.DigitalInputOff, "Digital input {0} off"},
                    {NodeEventType.DigitalInputOn, "Digital input {0} on"}
                };

        /// <summary>
        /// Converts an event string from the fluidics controller into display text.
        /// </summary>
        /// <param name="fullEventString">The event string to parse.</param>
        /// <param name="eventClass">OUT: Parsed EventClass.</param>
        /// <param name="eventType">OUT: Parsed NodeEventType.</param>
        /// <param name="ID">OUT: The ID component of the event type if one was given in the string.</param>
        /// <param name="eventArgs">OUT: IOStatusEventArgs event args that can be passed to an IO status event handler for this event.</param>
        /// <returns>A local string holding a formatted version of 'fullEventString'.</returns>
        public static string ParseEvent(string fullEventString,
                                        out EventClass eventClass,
                                        out NodeEventType eventType,
                                        out int ID,
                                        out IOStatusEventArgs eventArgs)
        {
            // Stays null for input that does not match EventPrefix; in that case it is returned as
            // is and eventArgs stays null.
            string str = null;
            eventClass = EventClass.None;
            eventType = NodeEventType.None;
            // -1 means no device id was parsed; it is kept for codes that match the dictionary
            // exactly.
            ID = -1;
            int deviceId = -1; // ID for the specific device within it's class (sensor, pump, etc)
            string deviceName = null; // nam as it appears in the config
            eventArgs = null;
            // The pattern is not anchored and needs exactly one character between "F " and the
            // next space.
            if (Regex.Match(fullEventString, EventPrefix).Success)
            {
                string[] chunks = fullEventString.Split(' '); // F {canIndex} {NodeId} {TypeCode}+ {id}
                // Exactly four space-separated parts are required; any other count falls through
                // to the unknown-event message.
                if (chunks.Length == 4)
                {
                    string eventTypeString = chunks[3];

                    // At least a class letter and a state digit are needed before the
                    // two-character substring below can be taken.
                    if (eventTypeString.Length >= 2)
                    {
                        string eventClassString = eventTypeString.Substring(0, 1);
                        bool isIdPresent = false;

                        // An unknown first letter leaves both class and type at None, which ends
                        // in the unknown-event message.
                        if (EventClassDictionary.ContainsKey(eventClassString))
                        {
                            eventClass = EventClassDictionary[eventClassString];
                            // The exact match is tried first, so a longer code such as the unknown
                            // reset code is not split into a two-character code plus an id.
                            if (EventTypeDictionary.ContainsKey(eventTypeString))
                            {
                                eventType = EventTypeDictionary[eventTypeString];
                            }
                            else if (EventTypeDictionary.ContainsKey(eventTypeString.Substring(0, 2)))
                            {
                                // Only a match on the first two characters marks the rest of the
                                // code as a device id.
                                isIdPresent = true;
                                eventType = EventTypeDictionary[eventTypeString.Substring(0, 2)];
                            }
                        }

                        // For "P12" the id text is "2", so deviceId and ID become 2. If the digits
                        // do not parse, TryParse sets deviceId to 0, and ID reports 0.
                        if (isIdPresent && eventTypeString.Length > 2)
                        {
                            int.TryParse(eventTypeString.Substring(2), out deviceId);
                            ID = deviceId;
                        }
                        
                        string formatStr = null;
                        // Every type in EventTypeDictionary has an entry here, so formatStr is
                        // null only while eventType is still None.
                        if (DisplayStringFormat.ContainsKey(eventType))
                        {
                            formatStr = DisplayStringFormat[eventType];
                        }

                        if (formatStr != null)
                        {
                            // Only the Reset, Temp and Vaccuum cases produce the final text here.
                            // The device classes only look up a name and leave str null for the
                            // default formatting below.
                            switch (eventClass)
                            {
                                case EventClass.Reset:
                                    // Reset templates have no "{0}", so a trailing id is ignored;
                                    // a brownout gives "Fluidics controller reset: Brownout".
                                    str = string.Format("Fluidics controller reset: {0}", formatStr);
                                    break;
                                case EventClass.Temp:
                                case EventClass.Vaccuum:
                                    str = formatStr;
                                    break;
                                case EventClass.FluidLevel:
                                    // Names are looked up only when the shared configuration is
                                    // set; otherwise the id number is used in the text.
                                    if (FluidicsPneumaticsIO?.FluidicsController != null)
                                    {
                                        // Matched by the parsed id, so a code without an id
                                        // searches for ID -1.
                                        Float fluidFloat = FluidicsPneumaticsIO.FluidicsController.Floats?.Find(f => f.ID == deviceId);
                                        if (fluidFloat != null)
                                        {
                                            deviceName = fluidFloat.Name;
                                        }
                                    }
                                    break;
                                case EventClass.Leak:
                                    if (FluidicsPneumaticsIO?.FluidicsController != null)
                                    {
                                        LeakSensor ls = FluidicsPneumaticsIO.FluidicsController.LeakSensors?.Find(f => f.ID == deviceId);
                                        if (ls != null)
                                        {
                                            deviceName = ls.Name;
                                        }
                                    }
                                    break;
                                case EventClass.CDA:
                                    if (FluidicsPneumaticsIO?.FluidicsController != null)
                                    {
                                        PressureSensor ps = FluidicsPneumaticsIO.FluidicsController.PressureSensors?.Find(f => f.ID == deviceId);
                                        if (ps != null)
                                        {
                                            deviceName = ps.Name;
                                        }
                                    }
                                    break;
                                case EventClass.Pump:
                                    if (FluidicsPneumaticsIO?.FluidicsController != null)
                                    {
                                        // List.Find returns the first pump whose ID equals the
                                        // parsed id, or null if none does.
                                        Pump p = FluidicsPneumaticsIO.FluidicsController.Pumps?.Find(f => f.ID == deviceId);
                                        if (p != null)
                                        {
                                            deviceName = p.Name;
                                        }
                                    }
                                    break;
                                case EventClass.Digital:
                                    if (FluidicsPneumaticsIO?.FluidicsController != null)
                                    {
                                        // Digital inputs are matched the same way, taking the
                                        // first one with the parsed id.
                                        DigitalSensor ds = FluidicsPneumaticsIO.FluidicsController.DigitalInputs?.Find(dio => deviceId == dio.ID);
                                        if (ds != null)
                                        {
                                            deviceName = ds.Name;
                                        }
                                    }
                                    break;
                            }
                        }

                        // If we don't have a formatted string by now then use a default format.
                        if (str == null)
                        {
                            // With an id, the template's "{0}" is filled: "F 0 3 P12" with no pump
                            // 2 configured gives "Pump 2 is running". Without an id the template
                            // is used as is, and for eventType None that leaves str null.
                            if (isIdPresent)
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
                }
                // Reached both when the shape checks fail and when no type matched, so every line
                // that passes EventPrefix gets some text.
                if (str == null)
                {
                    str = string.Format("Uknown fluidics event '{0}'. Class: {1}, type: {2}, ID: {3}", fullEventString, eventClass, eventType, ID);
                }

                // Built for every line that matched EventPrefix, unknown ones included, which
                // carry NodeEventType.None. The numeric code is the enum's integer value.
                eventArgs = new IOStatusEventArgs(deviceName, eventType, str, (int)eventType);
            }
            return str;
        }

        /// <summary>
        /// Returns the type code for a NodeEventType, or null if it has none.
        /// </summary>
        static private string GetEventString(NodeEventType eventType)
        {
            string result = null;
            // The reverse map is built once from EventTypeDictionary on the first call and reused
            // afterwards.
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
        /// Builds a line in the shape ParseEvent reads. PumpRunning with CAN index 0, node 3 and id
        /// 2 gives "F 0 3 P12", while a reset type gets no id, e.g. "F 0 3 R3". Types without a
        /// code give an empty string, not null.
        /// </summary>
        public static string GenerateEventString(NodeEventType eventType, NodeAddress address, int id)
        {
            string result = "";
            string eventStr = GetEventString(eventType);
            if (eventStr != null)
            {
                // Only templates that show a device get the id appended, matching how ParseEvent
                // treats trailing digits as a device id.
                if (DisplayStringFormat.ContainsKey(eventType) && DisplayStringFormat[eventType].Contains("{0}"))
                {
                    eventStr = string.Format("{0}{1}", eventStr, id);
                }

                result = string.Format("F {0} {1} {2}", address.CanBusIndex, address.NodeId, eventStr);
            }
            return result;
        }
    }
}
