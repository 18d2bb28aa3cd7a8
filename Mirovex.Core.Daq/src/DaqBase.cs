using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using Mirovex.Core.Daq.ResultData;
using System.ComponentModel;

namespace Mirovex.Core.Daq
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class StopDrillDownAttribute : Attribute
	{
		public StopDrillDownAttribute()
		{
		}
	}

	/// <summary>
	/// Base class for all DaqCommands.
	/// </summary>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class DaqBase
	{
		public const int SAMPLE_RATE_MHZ = 200;
		public const int MAX_PEAKS = 32;
		public const int NANOSECONDS_PER_SAMPLE = 5;
		public const double MICROSECONDS_PER_SAMPLE = 0.005;
		public const int HARDWARE_TICKS_PER_SAMPLE = 5; // The hardware/firmware does not operate at the true sample rate
		public const int MAX_AMPLIFIER_COUNTS = 0xFFFF; // amplifier is a 16 unsigned dac
		public const int MAX_ADC_COUNTS = 0x7FF;  // DN has a 12bit signed ADC
		public const int MIN_ADC_COUNTS = -2048;
		public const int PEAK_PRECISION_MULTIPLIER = 10;
		public const uint RING_OFFSET_NULL = UInt32.MaxValue;
		public const uint MAX_DAQ_PROGRAM_LOOP_INST_COUNT = 0xFFF;

		// This defines the name of the properties visible in the Daq Editor UI
		[DataMember]
		[XmlAttribute("name")]
		[Category("Command")]
		[Browsable(true)]
		[Description("Name of the DAQ command")]
		public String Name { get; set; }

		#region Instance variables
		private List<DaqBase> _commands;
		#endregion

		#region Serialization Methods
		/// <summary>
		/// Only Ping, Eject, Loop, DaqEndLoop and NOP elements are read; any other element name is
		/// skipped together with its whole subtree, so an unknown parent hides known children.
		/// </summary>
		protected void DeserializeNodeIntoCommandObject(XmlNode node, List<DaqBase> commandObjects)
		{
			DaqBase childCommand = null;
			XmlSerializer serializer = null;

			if (node.Name == Ping.CommandName)
			{
				serializer = new XmlSerializer(typeof(Ping));
			}
			else if (node.Name == "Eject")
			{
				serializer = new XmlSerializer(typeof(Eject));
			}
			else if (node.Name == Loop.CommandName)
			{
				serializer = new XmlSerializer(typeof(Loop));
			}
			else if (node.Name == "DaqEndLoop")
			{
				serializer = new XmlSerializer(typeof(DaqEndLoop));
			}
			else if (node.Name == NOP.CommandName)
			{
				serializer = new XmlSerializer(typeof(NOP));
			}

			if (serializer != null)
			{
				XmlNodeReader reader = new XmlNodeReader(node);
				childCommand = (DaqBase)serializer.Deserialize(reader);
				commandObjects.Add(childCommand);
			}

			// Children are recursed only for a recognised element, so childCommand is never null
			// here. Commands stays null rather than empty when no child was recognised.
			if (serializer != null && node.HasChildNodes)
			{
				List<DaqBase> commandList = new List<DaqBase>();

				foreach (XmlNode childNode in node.ChildNodes)
				{
					childCommand.DeserializeNodeIntoCommandObject(childNode, commandList);
				}
				if (commandList.Count > 0)
				{
					childCommand.Commands = commandList;
				}
			}
		}

		/// <summary>
		/// Each recognised object is appended as a new XML child of parentNode, and its own
		/// Commands are then written under that new element (parentNode.LastChild).
		/// </summary>
		protected void SerializeCommandObjectToNode(XmlNode parentNode, List<DaqBase> commandObjects)
		{
			XmlSerializer serializer = null;

			foreach (Object o in commandObjects)
			{
				if (o is Ping)
				{
					serializer = new XmlSerializer(typeof(Ping));
				}
				else if (o is Eject)
				{
					serializer = new XmlSerializer(typeof(Eject));
				}
				else if (o is Loop)
				{
					serializer = new XmlSerializer(typeof(Loop));
				}
				else if (o is DaqEndLoop)
				{
					serializer = new XmlSerializer(typeof(DaqEndLoop));
				}
				else if (o is NOP)
				{
					serializer = new XmlSerializer(typeof(NOP));
				}

				// The serializer variable is not reset per item, so an unrecognised object is
				// written with whichever serializer the previous item chose.
				if (serializer != null)
				{
					System.Xml.XPath.XPathNavigator navigator = parentNode.CreateNavigator();
					XmlWriter writer = navigator.AppendChild();
					DaqBase shallowCommand = o as DaqBase;
					List<DaqBase> savedCommands = shallowCommand != null ? shallowCommand.Commands : null;
					if (shallowCommand != null)
					{
						shallowCommand.Commands = null;
					}
					try
					{
						writer.WriteWhitespace("");
						serializer.Serialize(writer, o);
					}
					catch (Exception ex)
					{
						string msg = ex.Message;
					}
					finally
					{
						if (shallowCommand != null)
						{
							shallowCommand.Commands = savedCommands;
						}
					}
					writer.Flush();
					writer.Close();

					if (o is DaqBase)
					{
						DaqBase childCommand = o as DaqBase;
						if (childCommand.Commands != null)
						{
							childCommand.SerializeCommandObjectToNode(parentNode.LastChild, childCommand.Commands);
						}
					}
				}
			}
		}

		/// <summary>
		/// This gets and sets the child commands.  Commands are things like eject, dma, etc.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		[XmlElement(typeof(Loop))]
        [XmlElement(typeof(DaqEndLoop))]
		[XmlElement(typeof(Ping))]
		[XmlElement(typeof(Eject))]
		[XmlElement(typeof(NOP))]
		[StopDrillDown]
		public List<DaqBase> Commands
		{
			get { return _commands; }
			set { _commands = value; }
		}

		/// <summary>
		/// Depth-first, pre-order: each command is followed by its descendants. Returns null, not
		/// an empty list, for a null or empty input.
		/// </summary>
		public static List<DaqBase> GetFlattenedCommandList(List<DaqBase> commands)
		{
			List<DaqBase> allCommandList = null;
			if (commands != null && commands.Count > 0)
			{
				foreach (DaqBase command in commands)
				{
					if (allCommandList == null)
					{
						allCommandList = new List<DaqBase>();
					}
					allCommandList.Add(command);
					if (command.Commands != null && command.Commands.Count > 0)
					{
						allCommandList.AddRange(GetFlattenedCommandList(command.Commands));
					}
				}
			}

			return allCommandList;
		}

		/// <summary>
		/// Depth-first search that returns the first command whose Name matches, with a parent
		/// checked before its children; returns null when none match.
		/// </summary>
		public DaqBase GetCommandFromCommandName(String commandName)
		{
			DaqBase result = null;

			if (_commands != null && _commands.Count > 0)
			{
				foreach (DaqBase command in _commands)
				{
					if (command.Name == commandName)
					{
						result = command;
						break;
					}
					else if (command.Commands != null && command.Commands.Count > 0)
					{
						result = GetCommandFromCommandName(commandName, command.Commands);
						if (result != null)
							break;
					}
				}
			}

			return result;
		}

		private DaqBase GetCommandFromCommandName(string commandName, List<DaqBase> commands)
		{
			DaqBase result = null;

			if (commands != null && commands.Count > 0)
			{
				foreach (DaqBase command in commands)
				{
					if (command.Name == commandName)
					{
						result = command;
						break;
					}
					else if (command.Commands != null && command.Commands.Count > 0)
					{
						result = command.GetCommandFromCommandName(commandName);
						if (result != null)
							break;
					}
				}
			}

			return result;
		}

		public static bool IsDmaPing(DaqBase command)
		{
			return command is Ping && (command as Ping).dma;
		}

		public static bool IsDvaPing(DaqBase command)
		{
			return command is Ping && (command as Ping).dva;
		}

		/// <summary>
		/// This function is used to count the Ping commands in a command list.
		/// It sums the Ping commands in the list until it encounters a specified terminating command,
		/// at which point it returns the accumulated sum.
		///
		/// Commands like Loop are recursivly stepped into and checked.  
		/// </summary>
		/// <param name="commands">Any command</param>
		/// <param name="terminator">If null, all commands are processed from index 0 to end</param>
		/// <returns></returns>
		public static int CountPings(List<DaqBase> commands, DaqBase terminator)
		{
			// A null list, as a Loop with no children keeps, counts nothing. A Loop contributes
			// count times its own ping total, for example a Loop with count 3 holding two Pings adds
			// 6; nested loops multiply.
			int numPings = 0;
			foreach (DaqBase command in commands ?? new List<DaqBase>())
			{
				// This is a reference comparison, so the terminator must be the same instance held
				// in the list; when it sits inside a Loop, that loop is still counted in full.
				if (command == terminator)
				{
					break;
				}
				else if (command is Ping)
				{
					numPings++;
				}
				else if (command is Loop)
				{
					Loop loop = command as Loop;
					numPings += (int)loop.count * CountPings(command.Commands, null);
				}
			}
			return numPings;
		}

        public delegate bool CommandQualifier(DaqBase command);

		/// <summary>
		/// This method overlays a logical index on top of the ping commands; the list visits all end point commands in the daq.
		/// Pings inside a loop are named after the ping followed by one "[n]" subscript per loop iteration.
		/// </summary>
		/// <param name="commands">A list of commands</param>
		/// <param name="qualifier">A function that qualifies ping commands</param>
		/// <param name="subscript">This is calculated per invocation</param>
		/// <param name="startIndex">This is the current count</param>
		/// <param name="pingIndicies"></param>
		/// <param name="pingNameMap"></param>
		/// <returns>the last count generated by the routine</returns>
		private static int CreatePingMap(List<DaqBase> commands, CommandQualifier qualifier, string subscript, int startIndex, List<int> pingIndicies, List<string> pingNameMap)
		{
			// Every Ping advances the index whether or not the qualifier accepts it, so stored
			// indices are positions among all pings. For example, with Loop count 2 holding pings
			// A and B where only B qualifies, the result is indices 1 and 3, the names "B[0]" and
			// "B[1]", and a return of 4.
			int currentIndex = startIndex;
			foreach (DaqBase command in commands ?? new List<DaqBase>())
			{
				if (command is Ping)
				{
					if (qualifier(command))
					{
						pingIndicies.Add(currentIndex);
						pingNameMap.Add(command.Name + subscript);
					}
					currentIndex++;
				}
				else if (command is Loop)
				{
					Loop loop = command as Loop;
					for (int i = 0; i < loop.count; i++)
					{
						currentIndex = CreatePingMap(loop.Commands, qualifier, (subscript + String.Format("[{0}]", i)), currentIndex, pingIndicies, pingNameMap);
					}
				}
			}

			return currentIndex;
		}

		/// <summary>
		/// Result is in microseconds. Every command must be a DaqCommandHeader, or cmdHeader is
		/// null and the start access throws. Pings and Ejects that receive leave a wait until the
		/// capture window ends (captureStart + captureLength), which the following command's start
		/// and delay can absorb.
		/// </summary>
		public static double CalcExecutionTime(bool inTxMode, DaqCapture capture, double txDelay, List<DaqBase> commands, DaqBase terminator)
		{
			// Return approximate execution time including ejects and pings in microseconds.

			double total = 0.0;
			double switchDelayRemaining = 0.0;

			// The capture end is measured from the start of the ping or eject, so a pulse longer
			// than endRange adds no receive wait.
			double endRange = capture.captureStart + capture.captureLength;

			foreach (DaqBase command in commands ?? new List<DaqBase>())
			{
				if (command == terminator)
				{
					break;
				}

				DaqCommandHeader cmdHeader = command as DaqCommandHeader;

				// Add the firmware delay before this command
				total += cmdHeader.start;

				if (!inTxMode && ((command is Ping) || (command is Eject)))
				{
					// transition from rx to tx
					switchDelayRemaining += txDelay;
					inTxMode = true;
				}

				// this is the deadlock fix, where we need to wait to send before we deasert receive
				if (switchDelayRemaining >= cmdHeader.start)
				{
					// This is charged if this command is a ping or the next command is
					total += (switchDelayRemaining - cmdHeader.start);
				}

				// This is the normal delay outside of the pre ping delay
				switchDelayRemaining = 0.0;

				if (command is Ping)
				{
					Ping p = command as Ping;

					// parse the ping waveform
					String[] waveformSegments = p.waveform.Split(new char[] { '+', '-', '=' });

					double pingDuration = 0.0;
					foreach (String s in waveformSegments)
					{
						UInt32 ticks;
						if (UInt32.TryParse(s, out ticks))
						{
							pingDuration += DaqBase.ConvertTicksToMicroSeconds(ticks);
						}
					}

					total += pingDuration;

					// Handle waiting till receive is complete
					if (p.receive)
					{
						// need to wait if ping time is less than capture
						// record the extra time and bail
						if (pingDuration < endRange)
						{
							// save the remainder
							switchDelayRemaining += (endRange - pingDuration);
						}
						inTxMode = false; // set rx mode
					}
				}
				else if (command is Eject)
				{
					Eject eject = command as Eject;
					total += eject.length;

					// Handle waiting till receive is complete
					if (eject.receive)
					{
						// need to wait if ping time is less than capture
						// record the extra time and bail
						if (eject.length < endRange)
						{
							// save the remainder
							switchDelayRemaining += (endRange - eject.length);
						}
						inTxMode = false; // set rx mode
					}
				}
				else if (command is Loop)
				{
					Loop loop = command as Loop;
					// A period of zero means the loop runs back to back, so its body is timed
					// recursively with the current tx/rx state. A nonzero period charges count ×
					// period, whatever the body takes.
					if (loop.period == 0.0)
					{
						// This is a serial execution loop
						// This loops until the block count
						// is exhausted
						total += loop.count * CalcExecutionTime(inTxMode, capture, txDelay, command.Commands, null);
					}
					else
					{
						total += loop.count * loop.period;
					}
				}

				// Add the delay after this command
				total += cmdHeader.delay;

				if (switchDelayRemaining < cmdHeader.delay)
				{
					// the switch delay has been completed chewed by the delay
					switchDelayRemaining = 0.0;
				}
				else
				{
					switchDelayRemaining -= cmdHeader.delay;
				}

			}

			// Any receive wait still pending after the last command is added to the total.
			return total + switchDelayRemaining;
		}

		/// <summary>
		/// Uses the PowerSweepLoop command, or DropLoop when that is absent. With neither present,
		/// both counts are 0 and both lists are empty. numPingsPerCycle counts every ping in one
		/// pass of the loop body, including those the qualifier rejects.
		/// </summary>
		public static void CreatePingMap(DaqProgram daq, CommandQualifier qualifier, out int numPingsBeforeLoop, out int numPingsPerCycle, out List<int> pingIndicies, out List<string> pingNameMap)
		{
			pingIndicies = new List<int>();
			pingNameMap = new List<string>();
			numPingsBeforeLoop = 0;
			numPingsPerCycle = 0;

			// The cast throws InvalidCastException if a non-Loop command carries this name.
			Loop loop = (Loop)daq.GetCommandFromCommandName(DaqBase.CommandReferenceNames.PowerSweepLoop.ToString());
            if (loop == null)
            {
                loop = (Loop)daq.GetCommandFromCommandName(DaqBase.CommandReferenceNames.DropLoop.ToString());
            }
 
			if (loop != null)
			{
				numPingsBeforeLoop = CountPings(daq.Commands, loop);

				int indexInPingCommands = CreatePingMap(loop.Commands, qualifier, "", 0, pingIndicies, pingNameMap);
				numPingsPerCycle = indexInPingCommands;
			}
		}

		#endregion

		#region Conversion methods
		/// <summary>
		/// Converts a microseconds value into a DN hardware ticks representation
		/// </summary>
		/// <param name="timeInMicroSeconds">time in μseconds scale</param>
		/// <returns>an integer rounded count in DN hardware tick units</returns>
		public static int ConvertMicroSecondsToTicks(float timeInMicroSeconds)
		{
			float nsTime = timeInMicroSeconds * 1000;

			// Rounds half to even at 5 ns per tick. For example, 0.0125 µs is 12.5 ns, which is
			// 2.5 ticks and rounds to 2.
			return (int)Math.Round(nsTime / NANOSECONDS_PER_SAMPLE, MidpointRounding.ToEven);
		}

		public static int ConvertMicroSecondsToSamples(float timeInMicroSeconds)
		{
			// For example, 1 µs × 200 MHz gives 200 samples.
			return (int)Math.Round(SAMPLE_RATE_MHZ * timeInMicroSeconds, MidpointRounding.ToEven);
		}

        public static float ConvertTicksToMicroSeconds(UInt32 ticks)
		{
            return (float)MICROSECONDS_PER_SAMPLE * ticks;
		}

		public static double ConvertDecaPeakToMicroseconds(int peak)
		{
			// A peak value is stored in tenths of a sample. For example, 1000 is 100 samples,
			// which is 500 ns or 0.5 µs.
			return (double)peak * NANOSECONDS_PER_SAMPLE / PEAK_PRECISION_MULTIPLIER / 1000;
		}

		public static int ConvertDecaPeakToNanoseconds(int peak)
		{
			// Integer division truncates, so peak values below 2 give 0 ns.
			return peak * NANOSECONDS_PER_SAMPLE / PEAK_PRECISION_MULTIPLIER;
		}

		/// <summary>
		/// Maps 0–5 V linearly onto 0–0xFFFF and truncates; for example, 2.5 V gives 32767. Input
		/// outside that range throws.
		/// </summary>
		public static UInt32 ConvertVoltageToScaledAmplifier(float voltage)
		{
			UInt32 result;
			if (voltage > 5.0 || voltage < 0.0)
			{
				throw new Exception(string.Format("Invalid Voltage {0}: Must be between 0 and 5 volts", voltage));
			}
			else
			{
				result = (UInt32)(voltage * MAX_AMPLIFIER_COUNTS / 5.0);
			}
			return result;
		}

		public static float ConvertScaledAmplifierOutToVoltage(UInt32 scaledVolts)
		{
			return (float)(5.0f * scaledVolts / MAX_AMPLIFIER_COUNTS);
		}

		public static float ConvertScaledAmplitudeInToVoltage(int scaledInputVolts)
		{
			return (float)(5.0f * scaledInputVolts / MAX_ADC_COUNTS);
		}

		public static double ConvertScaledAmplitudeInToVoltage(double scaledInputVolts)
		{
			return 5.0 * scaledInputVolts / MAX_ADC_COUNTS;
		}

		public static int ConvertVoltageToScaledAmplitudeIn(float voltage)
		{
			int result = 0;
			// Rounds to the nearest count for non-negative input by adding half of the 5 V divisor
			// before dividing. For example, 1.0 V gives (2047 + 2.5) / 5, which truncates to 409.
			result = (int)(((voltage * MAX_ADC_COUNTS) + 2.5f) / 5);
			return result;
		}
		#endregion

		#region DAQ Program Methods
		/// <summary>
		/// Leaves counts up to 0xFFF unchanged. A larger count becomes the smallest product a×b (a,
		/// b ≤ 0xFFF) at or above it. An exact factorisation stops the search and keeps the
		/// original count. For example, 4097 has no such factors within range, so it becomes 2×2049
		/// = 4098.
		/// </summary>
		public static uint RoundUpDaqLoopCount(uint loopCount)
		{
			/*
			 * when using a loop as an iterator on the PCIe DMA counting the blocks transfered, the count limit is 2^12(i.e. 4096)
			 * rounding up modifies the count according to the rule that we need an iteration count that while impacting the dma block capacity,
			 * produces less or equal a maximum loop count.
			 *
			 * In the case where loopCount == 4096, the Dma Block count is left unchanged.
			 * In the case where loopCount is a timer value, it is unmodified, since it only needs 2 words to represent it.
			 * In the case where loopCount < (Wmax+1), loopCount is unchanged
			 * In the case where loopCount is > (Wmax+1) we encounter a situation where we need to determine an adjustment that
			 * increases loop execution but confimrs (through multiplication) that the blockMultiplier times loopCount counts precisely how
			 * many dma blocks are sent.
			 * Our approach here is to brute force the problem and find the least amount if block delay that fits the loopDelayMultiplier
			 * to the known correct dma block count of the loopCount.
			*/
			const UInt32 Wmax = 0xFFF;  // twelve bits FFF
			uint newCount = loopCount;

			// The loop returns unchanged when no candidate is found, which happens for counts
			// above 0xFFF × 0xFFF.
			if (loopCount > Wmax)
			{
				uint dropSetAdjustment = 0;
				for (uint loopDelayMultiplier = 1; loopDelayMultiplier <= Wmax; loopDelayMultiplier++)
				{
					uint blockMultiplier = loopCount / loopDelayMultiplier;
					if (blockMultiplier > Wmax)
						continue;   // the delay multiplier was not large enough to compensate for loopCount adjustment
					else
					{
						uint check = loopCount - blockMultiplier * loopDelayMultiplier;
						if (check == 0)
						{
							dropSetAdjustment = 0;
							break;  // minimal dropset has been found
						}
						else
						{
							uint useCase = 0;
							if (blockMultiplier < Wmax)
							{
								useCase = (blockMultiplier + 1) * loopDelayMultiplier;
							}
							else if (loopDelayMultiplier < Wmax)
							{
								useCase = blockMultiplier * (loopDelayMultiplier + 1);
							}

							if (dropSetAdjustment == 0 || useCase < dropSetAdjustment)
							{
								dropSetAdjustment = useCase;
							}
						}
					}
				}

				if (dropSetAdjustment != 0)
				{
					// we have a minimal dropset
					newCount = dropSetAdjustment;
				}
			}

			return newCount;
		}
		#endregion

		#region Public Methods

		[DataContract]
		public enum DaqProgramStatus : int
		{
			Idle = 0,
			Done = 1,
			Running = 2,
			Reset = 3,
			ExceptionIllInstr = 4,
			ExeptionStkUndrflow = 5,
			ExceptionStkOflo = 6,
			ExceptInstr = 7,
			NotStarted = Idle,
			Completed = Done,
		}

        [DataContract]
        public enum CommandReferenceNames  : int
        {
            [EnumMember]
            Eject1=0,
            [EnumMember]
            Eject2=1,
            [EnumMember]
            Eject3=2,
            [EnumMember]
            DropLoop=3,
            [EnumMember]
            PowerSweepLoop=4,
            [EnumMember]
            InterrogationLoop=5,
            [EnumMember]
            Loop0=6,
        }

		[DataContract]
		public enum DaqCmdType : int
		{
			[EnumMember]
			DaqCmdType_Eject,				// Eject bubble through PCIe or Fiber tx
			[EnumMember]
			DaqCmdType_Ping,				// Send sinusoidal waveform to BST and measure response
			[EnumMember]
			DaqCmdType_BeginLoop,			// Start of programmibale loop
			[EnumMember]
			DaqCmdType_EndLoop,				// End of programmable loop
			[EnumMember]
			DaqCmdType_NOP,               // No operation
		};

		public override String ToString()
		{
			return Name;
		}

		public virtual object ToStructure()
		{
			return null;
		}

		public virtual bool Validate()
		{
			return true;
		}

		/// <summary>
		/// Deep copy by a binary round trip, which requires every object reachable from this
		/// instance to be [Serializable].
		/// </summary>
		public virtual object DeepClone()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ms.Position = 0;
				return (bf.Deserialize(ms));
			}
		}

		#endregion
	}
}
