/*
 * Collects three independent helpers. Context is a fixed ITypeDescriptorContext that carries just
 * an object and one of its property descriptors, enough for type converters that read Instance and
 * PropertyDescriptor. PerformanceTimer wraps a Stopwatch to accumulate the total, maximum and
 * count of timed intervals, and its static methods keep named timers in a caller-owned dictionary,
 * creating them on first use and printing a table through Report. SystemEventProcessor matches an
 * event message against trigger regular expressions, logs and runs the script of each matching
 * trigger, and hands back the events marked for refiring.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.NLog;
using Mirovex.Core.IScript;
using Mirovex.Core.Script;

namespace Mirovex.Core.Interface
{
    /// <summary>
    /// Both fields are set once in the constructor and only returned afterwards; there is no
    /// container and no services, so GetService and Container give null.
    /// </summary>
    [ImmutableObject(true)]
    public sealed class Context : ITypeDescriptorContext
    {
        private readonly object component;
        private readonly PropertyDescriptor property;

        public Context(object component, PropertyDescriptor property)
        {
            this.component = component;
            this.property = property;
        }

        // ITypeDescriptorContext Members
        IContainer ITypeDescriptorContext.Container
        {
            get { return null; }
        }

        object ITypeDescriptorContext.Instance
        {
            get { return component; }
        }

        void ITypeDescriptorContext.OnComponentChanged()
        {
        }

        /// <summary>
        /// Change notifications do nothing, and this always returns true, so any requested change
        /// may go ahead.
        /// </summary>
        Boolean ITypeDescriptorContext.OnComponentChanging()
        {
            return true;
        }

        PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor
        {
            get { return property; }
        }

        // IServiceProvider Members
        Object IServiceProvider.GetService(Type serviceType)
        {
            return null;
        }
    }

    /// <summary>
    /// Times are whole milliseconds from Stopwatch.ElapsedMilliseconds, so an interval under 1 ms
    /// adds 0 to the total but still counts as a measurement.
    /// </summary>
    public class PerformanceTimer
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public double TotalElapsedTimeMs { get; private set; }
        public double MaxElapsedTimeMs { get; private set; }
        public int NumMeasurments { get; private set; }
        public int NumStarts { get; private set; }
        /// <summary>
        /// With no measurements this is 0.0 / 0, which yields NaN rather than throwing; Report
        /// prints that value as it is.
        /// </summary>
        public double Average { get { return this.TotalElapsedTimeMs / this.NumMeasurments; } }

        private Stopwatch Timer { get; set; }

        public PerformanceTimer(string name)
        {
            Name = name;
            ResetTimer();
        }

        /// <summary>
        /// Replaces the Stopwatch with a new stopped one, so an interval in progress is dropped
        /// without being counted.
        /// </summary>
        public void ResetTimer()
        {
            this.TotalElapsedTimeMs = 0.0;
            this.MaxElapsedTimeMs = 0.0;
            this.NumMeasurments = 0;
            this.NumStarts = 0;
            Timer = new Stopwatch();
        }

        /// <summary>
        /// NumStarts counts every call, including one made while already running; its difference
        /// from NumMeasurments is what Report flags.
        /// </summary>
        public void Start()
        {
            bool wasRunning = this.Timer.IsRunning;
            this.NumStarts++;
            // The restart comes before the check, so on a second Start the earlier interval is
            // discarded and timing begins again before the CoreException reaches the caller.
            Timer.Restart();

            if (wasRunning)
            {
                throw new CoreException(ErrorCode.PERF_TIMER_ALREADY_RUNNING, SubsystemCode.GENERAL,
                    string.Format("Performance timer {0} is already running", this.Name),
                    ErrorSeverity.Low);
            }

        }

        /// <summary>
        /// Stop on a timer that is not running is ignored, so only a Start followed by a Stop adds
        /// a measurement. Example: intervals of 12 ms and 30 ms give total 42, count 2, max 30 and
        /// average 21.
        /// </summary>
        public void Stop()
        {
            if (Timer.IsRunning)
            {
                Timer.Stop();
                this.TotalElapsedTimeMs = this.TotalElapsedTimeMs + this.Timer.ElapsedMilliseconds;
                this.NumMeasurments++;
                if (Timer.ElapsedMilliseconds > this.MaxElapsedTimeMs)
                {
                    this.MaxElapsedTimeMs = Timer.ElapsedMilliseconds;
                }
            }
        }

        /// <summary>
        /// Start and Stop on an unknown name both create and store a timer; Stop on such a new
        /// timer then records nothing.
        /// </summary>
        private static PerformanceTimer Get(Dictionary<string, PerformanceTimer> timerCollection, string name)
        {
            PerformanceTimer pt = null;
            if (timerCollection.ContainsKey(name))
            {
                pt = timerCollection[name];
            }
            else
            {
                pt = new PerformanceTimer(name);
                timerCollection.Add(name, pt);
            }
            return pt;
        }

        public static void Start(Dictionary<string, PerformanceTimer> timerCollection, string name)
        {
            PerformanceTimer timer = Get(timerCollection, name);
            timer.Start();

        }

        public static void Stop(Dictionary<string, PerformanceTimer> timerCollection, string name)
        {
            PerformanceTimer timer = Get(timerCollection, name);
            timer.Stop();
        }

        /// <summary>
        /// Removes every timer rather than zeroing them, so the next Start for a name creates a
        /// fresh instance.
        /// </summary>
        public static void Reset(Dictionary<string, PerformanceTimer> timerCollection)
        {
            timerCollection.Clear();
        }

        /// <summary>
        /// Returns one header line followed by one line per timer in dictionary order; an empty
        /// collection returns an empty list with no header. Only the timer lines, not the header,
        /// are also written to the console.
        /// </summary>
        public static List<string> Report(Dictionary<string, PerformanceTimer> timerCollection, string delimitor)
        {
            List<string> reportString = new List<string>();
            bool first = true;
            foreach (PerformanceTimer timer in timerCollection.Values)
            {
                string rString;

                if (first)
                {
                    string header = string.Format("Name{0}Total{0}#Samples{0}Avg{0}Max", delimitor);
                    first = false;
                    reportString.Add(header);
                }

                rString = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}",
                            delimitor, timer.Name, timer.TotalElapsedTimeMs, timer.NumMeasurments, timer.Average, timer.MaxElapsedTimeMs);

                // A timer started 5 times but stopped 3 times gets a warning naming 2 unmatched
                // starts, whose intervals never reached the totals.
                if (timer.NumStarts != timer.NumMeasurments)
                {
                    rString = rString + string.Format("{0}!!!WARNING: Started without stopping {1} times - those instance are excluded from totals!!!", delimitor, (timer.NumStarts - timer.NumMeasurments));
                }

                reportString.Add(rString);
                Console.WriteLine(rString);
            }
            return reportString;
        }

    }

    public class SystemEventProcessor
    {
        /// <summary>
        /// Public, static and writable, so changing it alters the class name passed to every later
        /// script run.
        /// </summary>
        public static string DefaultMasterClassName = "MasterClass";

        public static void OnScriptError(object sender, ScriptRunInfoArgs e)
        {
            LogScriptStatus(e.Info, null);
        }

        /// <summary>
        /// Logs nothing unless the run returned errors; then one heading line, worded by whether a
        /// trigger name was given, and one line per error.
        /// </summary>
        private static void LogScriptStatus(ScriptRunInfo sri, string name)
        {
            if (sri.Errors != null && sri.Errors.Count > 0)
            {
                if (string.IsNullOrEmpty(name))
                {
                    CoreLogger.WriteToLog(LogLevel.Error, EventIDs._4_medium,
                            string.Format("Failed to execute event script{0}:", sri.Name));
                }
                else
                {
                    CoreLogger.WriteToLog(LogLevel.Error, EventIDs._4_medium,
                                        string.Format("Failed to execute script for event {0}:", name));
                }
                foreach (var error in sri.Errors)
                {
                    CoreLogger.WriteToLog(LogLevel.Error, EventIDs._4_medium,
                                    string.Format("ScriptError: {0}:", error));
                }
            }
        }

        /// <summary>
        /// Triggers are checked in list order and one message can match several, each logging,
        /// running its script and possibly being refired. A null trigger list leaves eventsToRefire
        /// empty.
        /// </summary>
        public static void ProcessSystemEvent(bool isInstrumentController, string source, string eventMessage, object Client, List<EventTriggerDefinition> EventTriggers, ScriptController ScriptController,
                    out List<SystemEventData> eventsToRefire)
        {
            eventsToRefire = new List<Data.SystemEventData>();
            try
            {
                if (EventTriggers != null)
                {
                    foreach (EventTriggerDefinition eventTrigger in EventTriggers)
                    {
                        // EventFilter is used as a regular expression searched anywhere in the
                        // message, so a filter without anchors also matches substrings.
                        if (Regex.Match(eventMessage, eventTrigger.EventFilter.ToString()).Success)
                        {
                            SystemEventData eventToProcess = new SystemEventData(eventTrigger.Name, source, eventMessage);

                            // trigger logging for event
                            if (eventTrigger.LogLevel != LogLevel.Off)
                            {
                                string logMessage;
                                // A non-empty format string receives the raw message as {0};
                                // either way the text is prefixed with the source in square
                                // brackets.
                                if (String.IsNullOrEmpty(eventTrigger.LogFormatString))
                                {
                                    logMessage = eventMessage;
                                }
                                else
                                {
                                    logMessage = string.Format(eventTrigger.LogFormatString, eventMessage);
                                }
                                CoreLogger.WriteToLog(eventTrigger.LogLevel, EventIDs._4_medium, string.Format("[{0}]{1}", source, logMessage));
                            }

                            // set up the script
                            if (!string.IsNullOrEmpty(eventTrigger.Script.ScriptAssembly))
                            {
                                // The client and the event are packed into one object array, which
                                // is itself the single script argument.
                                object[] arguments = new object[] { new object[] { Client, eventToProcess } };

                                //Preprocessor commands to get script to compile - allows code re-use

                                string code;
                                // On the instrument controller side the CLIENT_SIDE define line is
                                // removed from the source, so code guarded by that symbol is
                                // compiled out there.
                                if (isInstrumentController)
                                {
                                    code = eventTrigger.Script.ScriptAssembly.Replace("#define CLIENT_SIDE", "");
                                }
                                else
                                {
                                    code = eventTrigger.Script.ScriptAssembly;
                                }

                                // A failing script run is caught and logged here, so the refire
                                // step and the remaining triggers still run for this event.
                                try
                                {
                                    ScriptRunInfo sri = ScriptController.RunScript(DefaultMasterClassName, code, arguments, true, null);
                                    LogScriptStatus(sri, eventTrigger.Name);
                                }
                                catch (Exception e)
                                {
                                    CoreLogger.WriteToLog(LogLevel.Error, EventIDs._4_medium, String.Format("proecessing event script {0}: {1}", eventTrigger.Name, e.ToString()));
                                }

                            }

                            // add event to refire oppertunity
                            if (eventTrigger.Refire)
                            {
                                eventsToRefire.Add(eventToProcess);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, for example from the regular expression or from reading a
                // trigger, ends the loop; later triggers are skipped and eventsToRefire keeps only
                // what was added before it.
                CoreLogger.WriteToLog(LogLevel.Error, EventIDs._4_medium, "proecessing event: " + e.ToString());
            }
        }

        /// <summary>
        /// Always passes false, so scripts run through this overload keep the CLIENT_SIDE define.
        /// </summary>
        public static void ProcessSystemEvent(Data.SystemEventArgs systemEventArgs, object Client, List<Data.EventTriggerDefinition> EventTriggers,
                                                ScriptController ScriptController, out List<SystemEventData> eventsToRefire)
        {
            ProcessSystemEvent(false, systemEventArgs.SystemEventData.Source, 
                                systemEventArgs.SystemEventData.Message, Client,
                                    EventTriggers, ScriptController, out eventsToRefire);
        }
    }
}
