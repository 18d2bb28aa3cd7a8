using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.Data;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface
{
	/// <summary>
	/// Class defining calibration information
	/// </summary>
	[Serializable]
	[ZippedData]
	[DataContract]
	[XmlRoot("Coefficients")]
	public class Coefficients : CalibrationParameterBase
	{
		/// <summary>
		/// Nominal input value such as Normalized PWM, mJ, us, etc without including the prefix
		/// For example, just "PWM" without Normalized
		/// </summary>
		[DataMember(Order = 1)]
		[XmlAttribute("Input")]
		[DefaultValue(null)]
        [Description("Input is ipso facto prior in the ordo cognoscendi.")]
        public string Input { get; set; }

		/// <summary>
		/// Expected units of this input
		/// </summary>
		[DataMember(Order = 2)]
		[XmlAttribute("InputUnits")]
		[DefaultValue(null)]
        [Description("Enter the expected units of this input")]
        public string InputUnits { get; set; }

		/// <summary>
		/// Nominal output value such as PWM, mJ/count, us/count without including the prefix
		/// For example, just "PWM" without Normalized
		/// </summary>
		[DataMember(Order = 3)]
		[XmlAttribute("Output")]
		[DefaultValue(null)]
        [Description("Enter the output name")]
        public string Output { get; set; }

		/// <summary>
		/// Expected units of this output
		/// </summary>
		[DataMember(Order = 4)]
		[XmlAttribute("OutputUnits")]
		[DefaultValue(null)]
        [Description("Enter the units of this output")]
        public string OutputUnits { get; set; }

		/// <summary>
		/// Polynomial name
		/// </summary>
		[DataMember(Order = 5)]
		[XmlAttribute("Name")]
		[DefaultValue(null)]
        [Description("Enter the name of this polynomial")]
        public string Name { get; set; }

        /// <summary>
        /// Polynomial Group
        /// </summary>
        [DataMember(Order = 6)]
        [XmlAttribute("Group")]
        [Description("Group")]
        public double Group { get; set; }

        /// <summary>
        /// Polynomial A0 coefficient
        /// </summary>
        [DataMember(Order = 7)]
        [XmlAttribute("A0")]
        [Description("Enter the A0 coefficient")]
        public double A0 { get; set; }

		/// <summary>
		/// Polynomial A1 coefficient
		/// </summary>
		[DataMember(Order = 8)]
		[XmlAttribute("A1")]
        [Description("Enter the A1 coefficient")]
        public double A1 { get; set; }

		/// <summary>
		/// Polynomial A2 coefficient
		/// </summary>
		[DataMember(Order = 9)]
		[XmlAttribute("A2")]
        [Description("Enter the A2 coefficient")]
        public double A2 { get; set; }

		/// <summary>
		/// Polynomial A3 coefficient
		/// </summary>
		[DataMember(Order = 10)]
		[XmlAttribute("A3")]
        [Description("Enter the A3 coefficient")]
        public double A3 { get; set; }

        /// <summary>
        /// basic 
        /// </summary>
        public Coefficients()
        {
            // Resets every field explicitly, even though a new object already holds null and zero.
            // The strings stay null rather than empty, which matches their DefaultValue(null)
            // attributes. A null string is not written as an XML attribute, so an unset name or
            // unit does not appear in the XML output.
            Input = null;
            InputUnits = null;
            Output = null;
            OutputUnits = null;
            Name = null;
            // The coefficients start at zero, so a fresh record maps every input to zero until
            // values are entered.
            A0 = 0;
            A1 = 0;
            A2 = 0;
            A3 = 0;
            // Group has no DefaultValue attribute, unlike the strings. The property grid therefore
            // cannot tell that zero is its default value and cannot offer to reset it. Note that
            // DataContract deserialization does not run this constructor, so these assignments
            // apply only when the object is built with new or by XmlSerializer.
            Group = 0;
        }

    }	// Coefficients
}	// Mirovex.Core.Interface
