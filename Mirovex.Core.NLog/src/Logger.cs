/*
 * Defines the category and event ID enums used to tag log entries, marked as data contracts so
 * DataContractSerializer writes them by member name. CoreLogger turns EventIDs into text with
 * ToString, so the member name is what appears in a log's event ID field, and renaming a member
 * changes logged text.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.NLog
{
[DataContract]
public enum Categories
{
  /// <summary>
  /// AxisLimit is 0, and LastCoreCategory is pinned at 1000 whatever members come before it.
  /// </summary>
  [EnumMember]
  AxisLimit,
  [EnumMember]
  LastCoreCategory = 1000,
}
[DataContract]
public enum EventIDs
{
  /// <summary>
  /// Members without explicit values are numbered from 0 in order, so inserting one shifts every
  /// number after it; LastEventID stays 1000.
  /// </summary>
  [EnumMember]
  CmdProcessor,
  [EnumMember]
  ConfigController,
  [EnumMember]
  ConfigIO,
  [EnumMember]
  ConfigMotion,
  [EnumMember]
  EventSystem,
  [EnumMember]
  InstrumentATF,
  [EnumMember]
  InstrumentController,
  [EnumMember]
  InstrumentControllerHW,
  [EnumMember]
  InstrumentDAQ,
  [EnumMember]
  InstrumentEchoExtraction,
  [EnumMember]
  InstrumentIo,
  [EnumMember]
  InstrumentMotion,
  [EnumMember]
  InstrumentPathing,
  [EnumMember]
  InstrumentSPI,
  [EnumMember]
  NodeLoader,
  [EnumMember]
  SPI,
  [EnumMember]
  Pulser,
  [EnumMember]
  AFE,
  [EnumMember]
  SystemControl,
  [EnumMember]
  CoreClient,
  [EnumMember]
  CmdClient,
  [EnumMember]
  SSLCmdClient,
  [EnumMember]
  EventProcessor,
  [EnumMember]
  DataTrigger,
  [EnumMember]
  RunLogger,
  [EnumMember]
  FluidicsController,
  [EnumMember]
  SystemBoard,
  [EnumMember]
  BINARY_FILE_READ,
  [EnumMember]
  CONSOLE_NOTICE,
  [EnumMember]
  Critical,
  [EnumMember]
  DEVICE_MSG,
  [EnumMember]
  Data_Storage,
  [EnumMember]
  Default,
  [EnumMember]
  Error,
  [EnumMember]
  InstrumentCommand,
  [EnumMember]
  MICROMETRIC,
  [EnumMember]
  PrimaryHardware,
  [EnumMember]
  _4_medium,
  [EnumMember]
  uiEvent,
  [EnumMember]
  PULSER,
  [EnumMember]
  ELS_ANALOG_FRONT_END_ERROR,
  [EnumMember]
  MOTION_EVENT_LOG,
  [EnumMember]
  MOTION_TRACE,
  [EnumMember]
  Motion_Event,
  [EnumMember]
  motorCommand,
  [EnumMember]
  Naming_MotionErrors,
  [EnumMember]
  pathCommand,
  [EnumMember]
  IOPeripheral,
  [EnumMember]
  IO_Event,
  [EnumMember]
  FluidicsError,
  [EnumMember]
  FluidicsException,
  [EnumMember]
  LastEventID = 1000,
}
}
