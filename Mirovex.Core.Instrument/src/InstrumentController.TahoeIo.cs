using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.Remoting;
using System.Security.Authentication.ExtendedProtection.Configuration;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;

using Mirovex.Core.Hardware;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;


namespace Mirovex.Core.Instrument
{
	/// <summary>
	/// This is the main CORE Instrument server object thats exposed through CORE's IPC communication
	/// to clients - not strictly a Singleton service because the constructor is private - we use
	/// "ServiceBehaviour" attributes to make it a multi-client Singleton.
	/// </summary>
	public partial class InstrumentController : IInstrumentController, ICmdCoreServer
	{
		#region Tahoe IO

		/// <summary>
		/// Read the firmware build date of the TahoeIO module
		/// </summary>
		/// <returns>The build date of the most recent firmware</returns>
		public string GetTahoeIOFirmwareBuildDate()
		{
			string buildDate = "";

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				buildDate = "01-01-1999";
				return buildDate;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?D");
				string result = SendReceiveTahoeSPICommand(command);

				if (result.Length != 6)
					throw new CoreException(ErrorCode.DataCoercionError, SubsystemCode.Device,
						"GetTahoeIOFirmwareBuildDate invalid response format [" + result + "]");

				buildDate = string.Format("{0}-{1}-20{2}", result.Substring(0, 2),
					result.Substring(2, 2), result.Substring(4, 2));
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetTahoeIOFirmwareBuildDate", ex);
			}

			return buildDate;
		}

		/// <summary>
		/// Read the current board temperature of the TahoeIO
		/// </summary>
		/// <returns>The current board temp [C]</returns>
		public double GetTahoeIOBoardTempC()
		{
			double boardTemp = 0;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return 22;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?T");
				string result = SendReceiveTahoeSPICommand(command);

				if (parseDoubleCommandResponse(result, out boardTemp, 1) != CommandResponse.OK)
				{
					throw new Exception("Error reading TahoeIO board temperature: " + result);
				}
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetTahoeIOBoardTempC", ex);
			}

			return boardTemp;
		}

		/// <summary>
		/// Allow client software to interogate the on/off state of the 24V from the TahoeIO off the FluidicsController
		/// </summary>
		/// <returns>The state of the system's 24 power</returns>
		public bool IsTahoe24VPowerEnabled()
		{
			bool Status = false;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return true;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?W");
				string result = SendReceiveTahoeSPICommand(command);

				if (parseIntegerCommandResponse(result, out int onOff, 1) != CommandResponse.OK)
				{
					throw new Exception("Error reading TahoeIO board 24V enable status");
				}

				Status = onOff > 0;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("IsTahoe24VPowerEnabled", ex);
			}

			return Status;
		}

		/// <summary>
		/// Read Digital Input Status for the passed in Tahoe IO Sensor
		/// </summary>
		/// <param name="snsrID">ID of digital input sensor to read</param>
		/// <returns>The current state of the passed in digital input</returns>
		public bool ReadTahoeDigitalInput(int snsrID)
		{
			bool curState = false;
			try
			{
				if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
				{
					DigitalSensor input = tahoeIo.GetDigitalSensorByID(snsrID);
					if (input == null)
						throw new Exception("Invalid DIO ID");
					return (bool)GetSimulatedDIOState(input).Value;
				}

				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?D{2}", snsrID);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseIntegerCommandResponse(result, out int currentState, 1) != CommandResponse.OK)
				{
					throw new Exception(string.Format("Failed to read TahoeIO digital input {0}: {1}", snsrID, result));
				}

				curState = currentState > 0;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("ReadTahoeDigitalInput", ex);
			}
			return curState;
		}

		/// <summary>
		/// Gets all doors closed interlock value
		/// </summary>
		/// <returns></returns>
		public bool AllDoorsClosed()
		{
			bool isClosed = false;

			if (IsTahoeIOStubbedThrow("AllDoorsClosed", out TahoeIO tahoeIo))
			{
				return false;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?SD");
				string result = SendReceiveTahoeSPICommand(command);
				if (parseIntegerCommandResponse(result, out int response, 2) != CommandResponse.OK)
				{
					throw new Exception("Failed to get doors closed state: " + result);
				}

				isClosed = response > 0;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("AllDoorsClosed", ex);
			}

			return isClosed;
		}

		/// <summary>
		/// Read a switch group by ID
		/// </summary>
		/// <param name="id">ID of switch group to read</param>
		/// <returns>The state of the switch group</returns>
		public SwitchGroup.State GetSwitchGroupState(int id)
		{
			SwitchGroup.State state = SwitchGroup.State.Min;
			try
			{
				bool isStubbed = IsTahoeIOStubbed(out TahoeIO tahoeIo);
				SwitchGroup switchGroup = tahoeIo?.GetSwitchGroup(id);
				if (switchGroup == null) throw new Exception("Invalid switch group ID");
				if (isStubbed) return (SwitchGroup.State)GetSimulatedSwitchGroup(switchGroup).Value;

				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?S{2}", id);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseIntegerCommandResponse(result, out int stateInt, 2) != CommandResponse.OK)
				{
					throw new Exception("Error parsing command response: " + result);
				}
				state = (SwitchGroup.State)stateInt;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetSwitchGroupState", ex);
			}

			return state;
		}

		public SwitchGroup.State GetSwitchGroupStateByName(string name)
		{
			SwitchGroup sw = null;
			try
			{
				bool isStubbed = IsTahoeIOStubbed(out TahoeIO tahoeIo);
				sw = tahoeIo?.GetSwitchGroup(name);
				if (sw == null) throw new Exception("Did not find Switch Group " + name);
				if (isStubbed) return (SwitchGroup.State)GetSimulatedSwitchGroup(sw).Value;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetSwitchGroupStateByName", ex);
			}

			return GetSwitchGroupState(sw.ID);
		}

		/// <summary>
		/// Wait until a switch group is the specified state.
		/// </summary>
		/// <param name="group">The name of the switch group to wait for</param>
		/// <param name="waitState">The state to wait for the switch group</param>
		/// <param name="timeoutMs">How long to wait -1 = default,</param>
		/// <returns>true once the switch group is in the specified state</returns>
		public bool WaitForSwitchGroupState(string group, int waitState, int timeoutMs = 0)
		{
			bool success = true;
			SpiMessageQueue q = null;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo) || ConfigController.Simulation)
			{
				Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS);
				return true;
			}

			try
			{
				int timeout = timeoutMs > 0 ? timeoutMs : 10000;

				SwitchGroup sw = tahoeIo.GetSwitchGroup(group);
				if (sw == null)
				{
					throw new Exception(group + " not found");
				}

				// we need events enabled so we can recieve async events from the tahoe io module.
				if (!sw.EventsEnabled)
				{
					throw new Exception("Events for switch group " + group + " are disabled. Wait will always fail");
				}

				if (!Enum.TryParse(string.Format("{0}", waitState), out SwitchGroup.State testState))
				{
					throw new Exception(string.Format("Invalid wait state specified: {0}", waitState));
				}

				// get the event string that we are going to wait for.
				string eventString = TahoeIoNodeEvents.GetSwitchGroupEventString(testState, sw.ID);

				// use a message queue to register for the event.
				q = _spi.RegisterForEvent(eventString);

				// check to see if our switch group is in the correct state before listening for events
				SwitchGroup.State currentState = GetSwitchGroupStateByName(group);
				if (currentState != testState)
				{
					bool continueTesting = true;
					while (continueTesting)
					{
						// wait for our event.
						SpiMessage m = _spi.WaitForMessage(q, timeout, eventString, true);
						if (string.IsNullOrEmpty(m?.message))
						{
							throw new Exception("Timeout waiting for switch group " + group);
						}

						continueTesting = !m.message.Contains(eventString);
					}
				}
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("WaitForSwitchGroupState", ex);
			}
			finally
			{
				if (q != null)
				{
					_spi.DeregisterForEvent(q);
				}
			}

			return success;
		}

		/// <summary>
		/// Read Analoge input from the TahoeIO
		/// </summary>
		/// <param name="id">ID of Analog Input</param>
		/// <returns>Read back value</returns>
		public double ReadTahoeAnalogInput(int id)
		{
			double value = 0;
			try
			{
				bool isStubbed = IsTahoeIOStubbed(out TahoeIO tahoeIo);
				AnalogInput input = tahoeIo?.GetAnalogInput(id);
				if (input == null) throw new Exception(string.Format("Invalid analog sensor id: {0}", id));
				if (isStubbed)
				{
					switch (input)
					{
						case TemperatureSensor temperatureSensor:
							return (double)GetSimulatedTemperatureSensorState(input as TemperatureSensor).Value;
						case HumiditySensor sensor:
							return (double)GetSimulatedHumiditySensorState(input as HumiditySensor).Value;
						case AnalogSensor sensor:
							return (double)GetSimulatedAnalogSensorState(input as AnalogSensor).Value;
						default:
							return (double)GetSimulatedAIOState(input).Value;
					}
				}

				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?A{2}", id);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseDoubleCommandResponse(result, out value, 1) != CommandResponse.OK)
				{
					throw new Exception(string.Format("Error reading Tahoe ADC (id {0}): {1}", id, result));
				}

			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("ReadTahoeAnalogInput", ex);
			}
			return value;
		}

		/// <summary>
		/// Enables the high voltage grid power.
		/// </summary>
		/// <param name="enable"> enable or disable the high voltage grid</param>
		/// <returns>Command was successful.</returns>
		public bool UltraVoltEnable(bool enable)
		{
			bool sent = false;

			if (IsTahoeIOStubbedThrow("UltraVoltEnable", out TahoeIO tahoeIo))
			{
				GetSimulatedHighVoltageGridEnable().Value = enable;
				return true;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} VE{2}", enable ? 1 : 0);
				string result = SendReceiveTahoeSPICommand(command);

				if (parseCommandResponse(result, out string strResult, 2) != CommandResponse.OK)
				{
					throw new Exception("Failed to enable high voltage grid: " + result);
				}

				sent = true;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("UltraVoltEnable", ex);
			}

			return sent;
		}

		/// <summary>
		/// Read back the Tahoe's high voltage grid enable status
		/// </summary>
		/// <returns>True Tahoe's high voltage grid power is enabled or disabled</returns>
		public bool IsUltraVoltEnabled()
		{
			bool state = false;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return (bool)GetSimulatedHighVoltageGridEnable().Value;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?VE");
				string result = SendReceiveTahoeSPICommand(command);

				if (parseIntegerCommandResponse(result, out int value, 2) != CommandResponse.OK)
				{
					throw new Exception("Error reading high voltage grid enabled status: " + result);
				}

				state = value > 0;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("IsUltraVoltEnabled", ex);
			}

			return state;
		}

		/// <summary>
		/// Set the Tahoe's high voltage output
		/// </summary>
		/// <param name="kV">Desired output voltage, in kilovolts</param>
		/// <returns>true if the voltage is set (not achieved, however)</returns>
		public bool SetUltraVoltOutputVoltage(double kV)
		{
			bool sent = false;

			if (IsTahoeIOStubbedThrow("SetUltraVoltOutputVoltage", out TahoeIO tahoeIo))
			{
				GetSimulatedHighVoltageGridOuput().Value = kV;
				return true;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} PVv{2}", kV);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseCommandResponse(result, out string strResult, 2) != CommandResponse.OK)
				{
					throw new Exception(string.Format("Error setting voltage to: {0:0.00} kV : {1}", kV, result));
				}

				sent = true;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("SetUltraVoltOutputVoltage", ex);
			}

			return sent;
		}

		/// <summary>
		/// Read Back the Tahoe's voltage output value
		/// </summary>
		/// <returns>"Value of the ADC that represents the actual voltage output</returns>
		public double GetUltraVoltOutputVoltage()
		{
			double actualVoltage = 0;

			if (IsTahoeIOStubbedThrow("GetUltraVoltOutputVoltage", out TahoeIO tahoeIo))
			{
				return (double)GetSimulatedHighVoltageGridOuput().Value;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?VV");
				string result = SendReceiveTahoeSPICommand(command);
				if (parseDoubleCommandResponse(result, out actualVoltage, 2) != CommandResponse.OK)
				{
					throw new Exception("Failed reading high voltage grid output: " + result);
				}
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetUltraVoltOutputVoltage", ex);
			}

			return actualVoltage;
		}

		/// <summary>
		/// Set the Tahoe's high voltage output current limit
		/// </summary>
		/// <param name="limit">New current limit, in Amps</param>
		/// <returns>true if the new limit is accepted by the PREQ</returns>
		public bool SetUltraVoltCurrentLimit(double limit)
		{
			bool sent = false;

			if (IsTahoeIOStubbedThrow("SetUltraVoltCurrentLimit", out TahoeIO tahoeIo))
			{
				GetSimulatedHighVoltageCurrentLimit().Value = limit;
				return true;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} PVi{2}", limit);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseCommandResponse(result, out string strResult, 2) != CommandResponse.OK)
				{
					throw new Exception(string.Format("Error setting high voltage grid current limit to {0:0.000} amps: {1}", limit, result));
				}

				sent = true;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("SetUltraVoltCurrentLimit", ex);
			}

			return sent;
		}

		/// <summary>
		/// Read back the Tahoe's output current
		/// </summary>
		/// <returns>Current in Amps</returns>
		public double GetUltraVoltCurrent()
		{
			double actualValue = 0;

			if (IsTahoeIOStubbedThrow("GetUltraVoltCurrent", out TahoeIO tahoeIo))
			{
				return (double)GetSimulatedHighVoltageCurrentLimit().Value;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?VI");
				string result = SendReceiveTahoeSPICommand(command);
				if (parseDoubleCommandResponse(result, out actualValue, 2) != CommandResponse.OK)
				{
					throw new Exception("Error reading high voltage grid current: " + result);
				}
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetUltraVoltCurrent", ex);
			}

			return actualValue;
		}

		/// <summary>
		/// Enables disables the deionizer.
		/// </summary>
		/// <param name="enable"> enable or disable the deionizer</param>
		/// <returns>Command was successfull.</returns>
		public bool EnableDeIonizer(bool enable)
		{
			bool success = false;
			if (IsTahoeIOStubbedThrow("EnableDeIonizer", out TahoeIO tahoeIo))
			{
				GetSimulatedDeIonizerState().Value = enable;
				return true;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, enable ? "nio {0} {1} IE" : "nio {0} {1} ID");
				SendTahoeSPICommand(command);
				success = true;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("EnableDeIonizer", ex);
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Gets the status of the de-inonizer.
		/// </summary>
		/// <returns>On or Off - the state of the deinonizer.</returns>
		public bool IsDeIonizerEnabled()
		{
			bool status = false;
			if (IsTahoeIOStubbedThrow("IsDeIonizerEnabled", out TahoeIO tahoeIo))
			{
				return (bool)GetSimulatedDeIonizerState().Value;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?I");
				string result = SendReceiveTahoeSPICommand(command);
				if (parseIntegerCommandResponse(result, out int currState, 1) != CommandResponse.OK)
				{
					throw new Exception("Failed to read deionizer enable status: " + result);
				}

				status = currState > 0;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("IsDeIonizerEnabled", ex);
			}

			return status;
		}

		/// <summary>
		/// This method takes and id for the fan...
		/// </summary>
		/// <param name="fan"></param>
		/// <returns></returns>
		public int GetECageFanSpeedRPM(int fan)
		{
			int state = -1;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return (int)GetSimulatedFanSpeedRPM(tahoeIo, fan).Value;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?F{2}", fan);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseIntegerCommandResponse(result, out int speed, 2) != CommandResponse.OK)
				{
					throw new Exception("Failed to read fan speed: " + result);
				}

				state = speed;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetECageFanSpeedRPM", ex);
			}

			return state;
		}

		/// <summary>
		/// Read the current status of the non-contact charging nozzle heater from the PREQ
		/// This heater is purely thermostatic and will not report a closed-loop temperature
		/// </summary>
		/// <returns>Sensor Value</returns>
		public double ReadChargingNozzleHeater()
		{
			double sensorValue = 0.0;

			int chargingNozzleHeaterID = 2;
			if (IsTahoeIOStubbedThrow("ReadChargingNozzleHeater", out TahoeIO tahoeIo))
			{
				return sensorValue;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?A{2}", chargingNozzleHeaterID);
				string result = SendReceiveTahoeSPICommand(command);
				if (parseDoubleCommandResponse(result, out sensorValue, 2) != CommandResponse.OK)
				{
					throw new Exception("Error reading UltraVolt's temperature: " + result);
				}
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("ReadChargingNozzleHeater", ex);
			}

			return sensorValue;
		}

		/// <summary>
		/// Get the state of plate sensors
		/// </summary>
		/// <returns>Return the state of plate sensors</returns>
		public int GetPlateSensorState()
		{
			int plateSensorState = 0;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return 1;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} ?L");
				string result = SendReceiveTahoeSPICommand(command);

				if (parseIntegerCommandResponse(result, out plateSensorState, 1) != CommandResponse.OK)
				{
					throw new Exception("Error getting plate sensor state: " + result);
				}
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("GetPlateSensorState", ex);
			}

			return plateSensorState;
		}

		/// <summary>
		/// Read the current value of the plate sensor STlevel pin
		/// </summary>
		/// <returns>Return the current value of plate sensor STlevel</returns>
		public double ReadPlateSensorVoltage()
		{
			int stLevelId = 7;
			return ReadTahoeAnalogInput(stLevelId);
		}

		/// <summary>
		/// Allows client to update IODevice's threshold value for plate sensor.
		/// </summary>
		/// <param name="thresh">Value to write</param>
		/// <returns>Return true is successful</returns>
		public bool SetPlateSensorThresh(double thresh)
		{
			bool success = false;

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return true;
			}

			try
			{
				string voltage = string.Format("{0:0.000}", thresh);
				string command = FormatTahoeSPICommand(tahoeIo, "nio {0} {1} PL{2}", voltage);
				SendTahoeSPICommand(command);
				success = true;
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("SetPlateSensorThresh", ex);
			}

			return success;
		}

		/// <summary>
		/// Read the barcode directly from the Tahoe IO module
		/// </summary>
		/// <returns>The barcode read from the TahoeIO module</returns>
		public string ReadBarcode()
		{
			string barcode = "";

			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return "0123456789";
			}

			try
			{
				// Start the barcode read
				SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, "nio {0} {1} BC"));

				// Read the Barcode
				int retries = 6, iteration = 0;
				StringBuilder barcodeBuilder = new StringBuilder();

				do
				{
					string result = SendReceiveTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, "nio {0} {1} B?"));
					if (parseCommandResponse(result, out string barcodeChunk, 0) != CommandResponse.OK)
					{
						throw new Exception(result);
					}

					if (barcodeChunk.Last().Equals('\u0003'))
					{
						barcodeBuilder.Append(barcodeChunk.TakeWhile(c => !c.Equals('\u0003')).ToArray());
						break;
					}

					barcodeBuilder.Append(barcodeChunk);
				}
				while (++iteration < retries);

				if (iteration >= retries)
					throw new Exception("Failed to read full barcode - exceeded max tries");

				barcode = barcodeBuilder.ToString();
				Logger.WriteTrace(EventIDs.MICROMETRIC, "Read barcode " + barcode);
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("ReadBarcode", ex);
			}

			return barcode;
		}

		/// <summary>
		/// Allows client control the enable/disable the laser barcode scanner
		/// </summary>
		/// <param name="on">true to turn on laser</param>
		/// <returns>TRUE if the message is sent successfully</returns>
		public bool TurnBarcodeLaserOnOff(bool on)
		{
			bool success = true;
			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return true;
			}

			try
			{
				string command = FormatTahoeSPICommand(tahoeIo, on ? "nio {0} {1} BLn" : "nio {0} {1} BLf");
				SendTahoeSPICommand(command);
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("TurnBarcodeLaserOnOff", ex);
			}

			return success;
		}

		/// <summary>
		/// Allows client software to reset the Barcode Reader, 
		/// increasing the robustness for the asynchronous operational design.
		/// </summary>
		/// <returns></returns>
		public bool ResetBarcodeReader()
		{
			bool success = true;
			if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
			{
				return true;
			}

			try
			{
				SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, "nio {0} {1} BR"));
			}
			catch (Exception ex)
			{
				ThrowTahoeIOException("ResetBarcodeReader", ex);
			}

			return success;
		}

		/// <summary>
		/// This routine make a bitfield representing the waste tank sensor states
		/// </summary>
		/// <returns></returns>
		public uint GetWasteTankSensorStates()
		{
			uint result = 0;

			return result;
		}

		public static double LastTriggerPosition { get; set; }

		#endregion Tahoe IO

		#region Initialization

		/// <summary>
		/// Instrument level initialization method
		/// </summary>
		/// <returns>success</returns>
		public bool Initialize()
		{
			Logger.WriteTrace(EventIDs.DEVICE_MSG, "Initialize()");
			return true;
		}

		#endregion Initialization

		#region Instrument Hardware Version Management

		/// <summary>
		/// E-Cage external eeprom version info getter.
		/// </summary>
		/// <param name="nodeAddress">the NodeAddress of the node whose EEProm we are querying.</param>
		/// <param name="externalEEPROMId">ID to differentiate if this node has more than onen one EEPrOM and to choose which one we are intested in.</param>
		/// <returns>the version information</returns>
		public HardwareVersionInfo GetExternalEEPromVersionInfo(NodeAddress nodeAddress, int externalEEPROMId)
		{
			HardwareVersionInfo versionInfo = new HardwareVersionInfo();

			try
			{
				byte[] versionBuffer = ReadEEProm(nodeAddress, externalEEPROMId, 0, 128);
				int bufferIndex = 0;

				// 'Decode' the EEProm according
				int crc16 = versionBuffer[bufferIndex++];
				crc16 |= (versionBuffer[bufferIndex++] << 8);
				byte Id = versionBuffer[bufferIndex++];
				int length = versionBuffer[bufferIndex++];
				int headerBytes = 2;

				// Check to see if the EEPROM is programmed at all
				const int minBuffLenAfterHdr = 9;

				if (length < (headerBytes + minBuffLenAfterHdr) || length > versionBuffer.Length)
				{
					return versionInfo;
				}

				// Copy the Data into a sub buffer and CRC-Check it.
				byte[] buffer = new byte[length - headerBytes];
				Array.Copy(versionBuffer, headerBytes, buffer, 0, length - headerBytes);

				// Challenge the values to see if we believe that the EEProm Is programmed
				// in the style we expect. 
				int berylCrc16 = CoreHelper.CalculateCrc16(buffer.ToList());

				if (berylCrc16 != crc16)
				{
					return versionInfo;
				}

				// Use the NodeType to control whether we are interpretting this as a dspVersion, tahoeVersion 
				// or other version info types.
				versionInfo = new NodeVersionInfo();
				((NodeVersionInfo)versionInfo).BoardType = versionBuffer[bufferIndex++];
				((NodeVersionInfo)versionInfo).BoardType |= (versionBuffer[bufferIndex++] << 8);

				((NodeVersionInfo)versionInfo).BoardMajorVersion = versionBuffer[bufferIndex++];
				((NodeVersionInfo)versionInfo).BoardMinorVersion = versionBuffer[bufferIndex++];
				((NodeVersionInfo)versionInfo).VendorId = versionBuffer[bufferIndex++];

				// Start HW/FW version info
				((NodeVersionInfo)versionInfo).SerialNumber = versionBuffer[bufferIndex++];
				((NodeVersionInfo)versionInfo).SerialNumber |= (versionBuffer[bufferIndex++] << 8);
				((NodeVersionInfo)versionInfo).SerialNumber |= (versionBuffer[bufferIndex++] << 16);
				((NodeVersionInfo)versionInfo).SerialNumber |= (versionBuffer[bufferIndex++] << 24);
			}
			catch (Exception ex)
			{
			}

			return versionInfo;
		}

		/// <summary>
		/// Retrieves the hardware versionInfo for each SystemComponent in the device
		/// </summary>
		/// <returns>Hardware Versionizing Information for all SystemComponents in the system</returns>
		public List<NodeHardware> GetNodeHardwareVersions(out NodeVersionInfo IOProcessorVersion)
		{
			List<NodeHardware> nodes = new List<NodeHardware>();

			IOProcessorVersion = GetNodeVersionInfoNoThrow(new NodeAddress(CanBusID.Main));
			nodes.Add(new NodeHardware("IOProcessor", IOProcessorVersion));
			nodes.Add(new NodeHardware("LogProcessor", GetNodeVersionInfoNoThrow(new NodeAddress(CanBusID.Secondary))));

			if ((ConfigController.SystemBoardParameters?.SystemBoard != null) &&
				!ConfigController.SystemBoardParameters.SystemBoard.Stubbed)
				nodes.Add(new NodeHardware("SystemController", GetNodeVersionInfoNoThrow(new NodeAddress(CanBusID.Secondary, NodeType.SystemController))));

			if ((ConfigController.FluidicsPneumaticsIO?.FluidicsController != null) &&
				!ConfigController.FluidicsPneumaticsIO.FluidicsController.Stubbed)
				nodes.Add(new NodeHardware("FluidicsController", GetNodeVersionInfoNoThrow(ConfigController.FluidicsPneumaticsIO.FluidicsController.Address)));

			if ((ConfigController.TahoeIOParameters?.TahoeIOController != null) &&
				!ConfigController.TahoeIOParameters.TahoeIOController.Stubbed)
				nodes.Add(new NodeHardware("TahoeIOController", GetNodeVersionInfoNoThrow(ConfigController.TahoeIOParameters.TahoeIOController.Address)));

			//  Determine all addresses on which to check for node versions.
			//  Filters down to including only each CAN address once
			var iOPorts = ConfigController.IOParameters.IOPorts
							.Select(IOPort => IOPort.Address)
							.Distinct();

			// Axis Board Versions
			foreach (var axis in ConfigController.AxisParameters.Axes)
			{
				// We let the Axis parameters tell us which cards are stubbed i.e. rather than 
				// check the stubbed state of the EEProms as above - the config tells us which is present.
				nodes.Add(new NodeHardware(axis.Name, GetNodeVersionInfoNoThrow(axis.Address)));
			}

			// IOProcessor Node Versions
			IOPort port;
			foreach (var address in iOPorts)
			{
				// Maps Address back onto the IOPort Name - provides a mechanism for client
				// to understand the context of the Version information
				port = ConfigController.IOParameters.IOPorts.Find(x => x.Address == address);
				nodes.Add(new NodeHardware(port.Name, GetNodeVersionInfoNoThrow(address)));
			}

			return nodes;
		}

		#endregion Instrument Hardware Version Management
	}
}
