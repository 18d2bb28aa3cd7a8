/*
 * Translates system-controller board event strings such as "S 0 0 SC1" into a NodeEventType, an
 * ID, a display message and per-node IOStatusEventArgs, and builds such strings back from a type
 * and an ID. Three static tables drive both directions: codes to types, a reverse map built lazily
 * on first use, and display formats, some with a {0} slot for a node. Codes that carry a trailing
 * number give a power-switch ID. ParseEvent turns that ID into node names through the
 * GetNodesUsingPowerSwitch callback; without the callback, the message shows the number instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mirovex.Core.Interface.Data
{
    public static class SystemControllerBoardEvents
    {
        // Lookup dictionary between event and description

        #region Defines
        public const string PowerFail                = "SC0";
        public const string PowerRestored            = "SC1";
        /// <summary>
        /// The three Prefix codes are followed by a number in the event string, as in SCK2; the
        /// other codes are matched whole.
        /// </summary>
        public const string NodeLoadOKPrefix         = "SCK";
        public const string NodeLoadDisconnectedPrefix = "SCD";
        public const string NodeLoadOverPoweredPrefix  = "SCO";
        public const string TempNormal               = "SCT0";
        public const string TempWarning              = "SCT1";
        public const string OverTemp                 = "SCT2";
        public const string BadCaseTemp              = "SCT3";
        public const string FanOk                    = "SCF0";
        public const string FanDisconnected          = "SCF1";
        public const string FanOverCurrent           = "SCF2";
        public const string EStopActuated            = "SCE";
        public const string EstopReset               = "SCR";
        public const string UPSBatteryLow            = "SCU0";
        public const string UPSBatteryCharged        = "SCU1";
        public const string UPSBatteryFailure        = "SCU2";
        public const string UPSBatteryDisconnected   = "SCU3";
        public const string SoftPowerButtonPushed    = "SCS";
        public const string AnalogPowerSupplyEvent   = "SCA";

        #endregion


        #region NodeEventDictionarys

        /// <summary>
        /// Maps each event code to its type. Every type appears once as a value, so GetEventString
        /// can invert the map without duplicate keys.
        /// </summary>
        private static Dictionary<string, NodeEventType> EventTypeDictionary = new Dictionary<string, NodeEventType>
        {
            {PowerFail            , NodeEventType.PowerFail},
            {PowerRestored        , NodeEventType.PowerRestored},
            {NodeLoadOKPrefix     , NodeEventType.NodeLoadOk},
            {NodeLoadDisconnectedPrefix, NodeEventType.NodeLoadDisconnected},
            {NodeLoadOverPoweredPrefix , NodeEventType.NodeLoadOverPowered},
            {TempNormal           , NodeEventType.CaseTempNormal},
            {TempWarning          , NodeEventType.CaseTempWarning},
            {OverTemp             , NodeEventType.CaseOverTemp},
            {BadCaseTemp          , NodeEventType.BadCaseTemp },
            {FanOk                , NodeEventType.FanOk},
            {FanDisconnected      , NodeEventType.FanDisconnected},
            {FanOverCurrent       , NodeEventType.FanOverCurrent},
            {EStopActuated        , NodeEventType.EStopActuated},
            {EstopReset           , NodeEventType.EstopReset},
            {UPSBatteryLow        , NodeEventType.UPSBatteryLow},
            {UPSBatteryCharged    , NodeEventType.UPSBatteryCharged},
            {UPSBatteryFailure    , NodeEventType.UPSBatteryFailure},
            {UPSBatteryDisconnected, NodeEventType.UPSBatteryDisconnected},
            {SoftPowerButtonPushed, NodeEventType.SoftPowerButtonPushed},
            {AnalogPowerSupplyEvent, NodeEventType.AnalogPowerSupplyEvent},
        };


        /// <summary>
        /// Built on the first call to GetEventString and reused afterwards.
        /// </summary>
        private static Dictionary<NodeEventType, string> ReversEventTypeDictionary = null;

        /// <summary>
        /// Display messages for ParseEvent. Those with {0} receive node names or an ID, and
        /// GenerateEventString appends the id only for those.
        /// </summary>
        private static Dictionary<NodeEventType, string> DisplayStringFormat = new Dictionary<NodeEventType, string>
        {
            {NodeEventType.PowerFail             , "Power failure, running on UPS"},
            {NodeEventType.PowerRestored         , "Power restored"},
            {NodeEventType.NodeLoadOk            , "Node {0} connection is good"},
            {NodeEventType.NodeLoadDisconnected  , "Node {0} disconnected"},
            {NodeEventType.NodeLoadOverPowered   , "Node {0} over power detected"},
            {NodeEventType.CaseTempNormal        , "Enclosure temperature is normal"},
            {NodeEventType.CaseTempWarning       , "Enclosure temperature warning"},
            {NodeEventType.CaseOverTemp          , "Enclosure over temp!"},
            {NodeEventType.BadCaseTemp ,           "Bad Case Temp sensor reading - a bad or disconnected case temperature sensor"},
            {NodeEventType.FanOk                 , "Fan is operating properly"},
            {NodeEventType.FanDisconnected       , "Fan is disconnected"},
            {NodeEventType.FanOverCurrent        , "Fan over current error"},
            {NodeEventType.EStopActuated         , "Estop actuated"},
            {NodeEventType.EstopReset            , "Estop reset"},
            {NodeEventType.UPSBatteryLow         , "UPS battery low"},
            {NodeEventType.UPSBatteryCharged     , "UPS battery charged"},
            {NodeEventType.UPSBatteryFailure     , "UPS battery failed!"},
            {NodeEventType.UPSBatteryDisconnected, "UPS battery disconnected!"},
            {NodeEventType.SoftPowerButtonPushed , "Soft power button pushed" },
            {NodeEventType.AnalogPowerSupplyEvent, "Analog power supply event" },
        };

        #endregion

        /// <summary>
        /// Supplies the names of the nodes fed by a given power switch ID.
        /// </summary>
        public delegate List<string> GetNodesUsingPowerSwitchDelegate(int powerSwitchId);

        public static GetNodesUsingPowerSwitchDelegate GetNodesUsingPowerSwitch { get; set; }

        /// <summary>
        /// Returns null when the string lacks the "S . ." pattern, a formatted message when the
        /// code resolves, and the unknown-event message otherwise. eventType starts as None and ID
        /// as -1, and eventArgs is set to a new list before any return, even when it stays empty.
        /// </summary>
        public static string ParseEvent(string fullEventString, out NodeEventType eventType, out int ID, out List<IOStatusEventArgs> eventArgs)
        {
            //example: "S 0 0 SC1"
            string strRet = null;
            eventType = NodeEventType.None;
            ID = -1;
            List<string> instanceNames = new List<string>();

            eventArgs = new List<IOStatusEventArgs>();
            // The pattern matches S, a space, any character, a space and any character anywhere in
            // the text, not only at the start; the split below does the exact checks.
            if (Regex.Match(fullEventString, "S . .").Success)
            {
                string[] splitEvent = fullEventString.Split(' ');
                // Exactly four space-separated parts are required, and the code must have at least
                // three characters so the Substring(0, 3) below stays in range.
                if (splitEvent.Length == 4 && splitEvent[3].Length >= 3)
                {
                    string eventTypeString = splitEvent[3];
                    string firstChar = eventTypeString.Substring(0, 1);
                    bool lastCharIsInt = false;

                    // An exact match wins, so SCT1 is CaseTempWarning with no ID. Otherwise the
                    // first three characters are tried as a prefix, so SCK2 resolves to NodeLoadOk
                    // with an ID.
                    if (EventTypeDictionary.ContainsKey(eventTypeString))
                    {
                        eventType = EventTypeDictionary[eventTypeString];
                    }
                    else if (EventTypeDictionary.ContainsKey(eventTypeString.Substring(0,3)))
                    {
                        lastCharIsInt = true;
                        eventType = EventTypeDictionary[eventTypeString.Substring(0, 3)];
                    }

                    //check for the last character being an int. This means the event type also need an ID
                    if(lastCharIsInt && eventTypeString.Length > 3)
                    {
                        // For SCK2 the digits 2 parse and ID becomes 3, one above the number in
                        // the code. If parsing fails, TryParse leaves ID at 0.
                        if(Int32.TryParse(eventTypeString.Substring(3), out ID))
                        {
                            ID = ID + 1;
                        }
                    }
                    
                    string formatString = null;
                    if (DisplayStringFormat.ContainsKey(eventType))
                    {
                        formatString = DisplayStringFormat[eventType];
                    }



                    // No format means eventType stayed None, so the unknown-event message below is
                    // used.
                    if (formatString != null)
                    {
                        if (lastCharIsInt)
                        {
                            string instanceString = "";
                            // Example with ID 3: if the callback returns A and B, two args are
                            // added and the message is "Node A,B connection is good". If it
                            // returns no names, the message is "Node 3 connection is good".
                            instanceNames = GetNodeNames(ID);

                            foreach (string instanceName in instanceNames)
                            {
                                if (!String.IsNullOrEmpty(instanceString))
                                    instanceString += ",";
                                instanceString += instanceName;
                                eventArgs.Add(new IOStatusEventArgs(instanceName, eventType, String.Format(formatString, instanceName), ID));
                            }

                            if (String.IsNullOrEmpty(instanceString))
                            {
                                instanceNames.Add(ID.ToString());
                                strRet = String.Format(formatString, ID);
                            }
                            else
                            {
                                strRet = String.Format(formatString, instanceString);
                            }
                            
                        }
                        else
                        {
                            // Codes without an ID report the fixed text and add one arg with an
                            // empty instance name and ID -1.
                            strRet = formatString;
                            eventArgs.Add(new IOStatusEventArgs("", eventType, formatString, ID));
                        }
                    }
                }

                if (strRet == null)
                {
                    // Reached when the pattern matched but the part count, code length or lookup
                    // failed.
                    strRet = string.Format("Uknown system board event '{0}' type: {1}, ID: {2}", fullEventString, eventType, ID);
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns an empty list when id is -1 or no callback is assigned; otherwise returns
        /// whatever the callback gives.
        /// </summary>
        private static List<string> GetNodeNames(int id)
        {
            List<string> strRet = new List<string>();
            if (id != -1 && GetNodesUsingPowerSwitch != null)
            {
                strRet = GetNodesUsingPowerSwitch(id);
            }
            return strRet;
        }

        /// <summary>
        /// Looks up the code for a type, building the reverse map on first use; returns null for
        /// types with no code, such as None.
        /// </summary>
        private static string GetEventString(NodeEventType eventType)
        {
            string strRet = null;
            if(ReversEventTypeDictionary == null)
            {
                ReversEventTypeDictionary = new Dictionary<NodeEventType, string>();
                foreach(KeyValuePair<string, NodeEventType> pr in EventTypeDictionary)
                {
                    ReversEventTypeDictionary.Add(pr.Value, pr.Key);
                }
            }

            if(ReversEventTypeDictionary.ContainsKey(eventType))
            {
                strRet = ReversEventTypeDictionary[eventType];
            }
            return strRet;
        }

        /// <summary>
        /// Builds the wire form "S &lt;class&gt; 0 &lt;code&gt;", appending id to the code only
        /// when the display format has a {0} slot. NodeLoadDisconnected with id 2 gives code SCD2,
        /// while PowerFail ignores id and gives SC0. ParseEvent adds one to the digits, so parsing
        /// SCD2 back reports ID 3. Types with no code give an empty string.
        /// </summary>
        public static string GenerateEventString(NodeEventType eventType, int id)
        {
            string retString = "";
            string evntString = SystemControllerBoardEvents.GetEventString(eventType);

            if (evntString != null)
            {
                if (DisplayStringFormat.ContainsKey(eventType) && DisplayStringFormat[eventType].Contains("{0}"))
                {
                    evntString = String.Format("{0}{1}", evntString, id);
                }
                retString = String.Format("S {0} 0 {1}", (int)DataEventClass.IIPCSystemController, evntString);
            }

            return retString;
        }
    }
}
