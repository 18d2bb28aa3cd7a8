using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// IO Peripheral types, used in IP220 and anywhere else where Peripheral fits into.
    /// </summary>
    [DataContract]
    public enum IOPeripheralType
    {
        /// <summary>
        /// The names in comments are kept as written. Values run from 0 in declaration order.
        /// </summary>
        [EnumMember]
        //_apSchedulerIoDevice
        DIGITAL_OUT = 0,
        [EnumMember]
        DIGITAL_IN,
        [EnumMember]
        ANALOG_OUT,
        [EnumMember]
        //_apSchedulerAdDevice
        ANALOG_IN,
        [EnumMember]
        //_apSchedulerAdDevice
        THERMISTOR_IN,
        [EnumMember]
        LED_ARRAY,
        [EnumMember]
        //AP_SCHEDULER_BARCODE_READER
        BARCODE_READER,
        [EnumMember]
        HIGH_VOLTAGE_CONTROL,
        [EnumMember]
        ULTRA_VIOLET_LED_CONTROL,
        [EnumMember]
        CHILLER,
        [EnumMember]
        LCD,
        [EnumMember]
        //_apSchedulerTristateDevice
        TRISTATE,
        [EnumMember]
        IO_LCD = LCD,
    }

    /// <summary>
    /// IO Peripheral types.
    /// </summary>
    [DataContract]
    public enum IOType
    {
        /// <summary>
        /// The first six values match IOPeripheralType except TRISTATE, which is 5 here and 11
        /// there. Cast by name, not by number.
        /// </summary>
        [EnumMember]
        DIGITAL_OUT = 0,    // - (IP_AD_SCHEDULER_DIGITAL)
        [EnumMember]
        DIGITAL_IN,         // - (IP_AD_SCHEDULER_DIGITAL)
        [EnumMember]
        ANALOG_OUT,         // - (IP_AD_SCHEDULER_D)
        [EnumMember]
        ANALOG_IN,          // - (IP_AD_SCHEDULER_D)
        [EnumMember]
        THERMISTOR_IN,      // - (RTD??)
        [EnumMember]
        TRISTATE,           // _apSchedulerTristateDevice
        [EnumMember]
        AdcIn = ANALOG_IN
    }
}
