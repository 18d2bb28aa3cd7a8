/*
 * Defines IO node event codes as strings made of a one-letter class followed by a state digit.
 * Nested classes hold the state digits for each class, EventClass holds the letters, and the
 * top-level static fields join the two. GetSwitchGroupEventString also appends a device id to a
 * switch-group code. No parsing happens here.
 */
using System;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{    
    public  class TahoeIoNodeEvents
    {
        
        public static class SystemEvents {
            public static readonly string PowerFailure24V = "0";
        }

        public static class ResetEvents {
            public static readonly string PowerOn = "0";
            public static readonly string LowVoltage = "1";
            public static readonly string MasterClear = "2";
            public static readonly string Brownout = "3";
            public static readonly string WatchDogWakeup = "4";
            public static readonly string WatchDogTimeout = "5";
            public static readonly string Unknown = "6";
        }
               
        /// <summary>
        /// Joined from EventClass constants and the nested classes' fields; each nested class is
        /// initialized on its first use, so declaration order in this file does not change the
        /// results. For example, ResetEventBrownout is "R" + "3", i.e. "R3".
        /// </summary>
        public static readonly string System24VPowerFailure =  EventClass.System + SystemEvents.PowerFailure24V;
        public static readonly string ResetEventPowerOn =  EventClass.Reset + ResetEvents.PowerOn;
        public static readonly string ResetEventLowvoltage = EventClass.Reset + ResetEvents.LowVoltage;
        public static readonly string ResetEventMasterClear = EventClass.Reset + ResetEvents.MasterClear;
        public static readonly string ResetEventBrownout = EventClass.Reset + ResetEvents.Brownout;
        public static readonly string ResetEventWatchDogWakeUp = EventClass.Reset + ResetEvents.WatchDogWakeup;
        public static readonly string ResetEventWatchDogTimeout = EventClass.Reset + ResetEvents.WatchDogTimeout;
        public static readonly string ResetEventUnknown = EventClass.Reset + ResetEvents.Unknown;

        public static class PlateHeightEvents
        {
            public static readonly string NoConfig = "0";
            public static readonly string Clear = "1";
            public static readonly string Blocked = "2";
        }
        /// <summary>
        /// For example, PlateSenseBlocked is "H2".
        /// </summary>
        public static readonly string PlateSenseEventNoConfig =   EventClass.PlateHeight + PlateHeightEvents.NoConfig;
        public static readonly string PlateSenseClear =           EventClass.PlateHeight + PlateHeightEvents.Clear;
        public static readonly string PlateSenseBlocked =         EventClass.PlateHeight + PlateHeightEvents.Blocked;


        public static class SwitchGroupEvents
        {
            /// <summary>
            /// The digit is the integer value of the SwitchGroup.State member, so these codes
            /// follow that enum's numbering.
            /// </summary>
            public static readonly string Unkown = Convert.ToInt32(SwitchGroup.State.Unknown).ToString();
            public static readonly string Open = Convert.ToInt32(SwitchGroup.State.Open).ToString();
            public static readonly string Closed = Convert.ToInt32(SwitchGroup.State.Closed).ToString();
            public static readonly string Fault = Convert.ToInt32(SwitchGroup.State.Fault).ToString();
        }
        public static readonly string SwitchEventUnknown = EventClass.SwitchGroup + SwitchGroupEvents.Unkown;
        public static readonly string SwitchEventOpen = EventClass.SwitchGroup + SwitchGroupEvents.Open;
        public static readonly string SwitchEventClosed = EventClass.SwitchGroup + SwitchGroupEvents.Closed;
        public static readonly string SwitchEventFault = EventClass.SwitchGroup + SwitchGroupEvents.Fault;


        /// <summary>
        /// Appends the id to the switch-group code with no separator, giving "D", the state number,
        /// then the id. States other than the four named ones return null.
        /// </summary>
        public static string GetSwitchGroupEventString(SwitchGroup.State type, int id)
        {
        
            switch (type)
            {
                case SwitchGroup.State.Unknown:
                    return $"{TahoeIoNodeEvents.SwitchEventUnknown}{id}";
                case SwitchGroup.State.Open:
                    return $"{TahoeIoNodeEvents.SwitchEventOpen}{id}";
                case SwitchGroup.State.Closed:
                    return $"{TahoeIoNodeEvents.SwitchEventClosed}{id}";
                case SwitchGroup.State.Fault:
                    return $"{TahoeIoNodeEvents.SwitchEventFault}{id}";
                default:
                    return null;
            }
        }


        public static class UltraVoltEvents {
            public static readonly string Unkown = "0";
            public static readonly string Connected = "1";
            public static readonly string Disconnected = "2";
        }

        /// <summary>
        /// For example, HighVoltConnected is "U1".
        /// </summary>
        public static readonly string HighVoltEventUnkown =  EventClass.HighVoltage + UltraVoltEvents.Unkown;
        public static readonly string HighVoltConnected =  EventClass.HighVoltage + UltraVoltEvents.Connected;
        public static readonly string HighVoltDisconnected =  EventClass.HighVoltage + UltraVoltEvents.Disconnected;


        /// <summary>
        /// Humidity codes use the shared SensorEvents digits, e.g. HumidityEventWarning is "M2".
        /// </summary>
        public static readonly string HumidityEventNormal = EventClass.Humidity + SensorEvents.Normal;
        public static readonly string HumidityEventTransition = EventClass.Humidity + SensorEvents.Transition;
        public static readonly string HumidityEventWarning = EventClass.Humidity + SensorEvents.Warning;
        public static readonly string HumidityEventError = EventClass.Humidity + SensorEvents.Error;
        public static readonly string HumidityEventDisconnected = EventClass.Humidity + SensorEvents.Disconnected;


        public static class EventClass
        {
            public const string Reset = "R";
            public const string System = "Y";
            public const string SwitchGroup = "D";
            public const string PlateHeight = "H";
            public const string HighVoltage = "U";
            public const string Temperatuer = "T";
            public const string Humidity = "M";
        }

        /// <summary>
        /// State digits shared across classes; being const, they can be used by the fields above
        /// that are declared earlier.
        /// </summary>
        public static class SensorEvents{
            public const string Normal = "0";
            public const string Transition = "1";
            public const string Warning = "2";
            public const string Error = "3";
            public const string Disconnected = "4";
        }

        public const string TBD = "n/a";
              
        /// <summary>
        /// Two-letter codes that are not built from an EventClass letter.
        /// </summary>
        public const string RobotDoorOpened = "do";
        public const string RobotDoorClosed = "dc";

        /// <summary>
        /// Same pattern as the IO node prefix: "I", one character between spaces, then the rest of
        /// the line.
        /// </summary>
        public const string EventPrefix = @"I . .+";
    }
}
