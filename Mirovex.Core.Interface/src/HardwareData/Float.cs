/*
 * Configuration for a fluid reservoir level sensor: four level thresholds in millimetres and an
 * event condition for each level band. GetLevelState classifies a measured level into a State by
 * testing the thresholds from lowest to highest. Init resets every threshold to 0 and every
 * condition to Never, and both constructors call it.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
	[Serializable, DataContract]
	[ParentNode(35)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Float : Sensor
	{
		/// <summary>
		/// The numeric values are explicit, with Unknown as 0, so a default State value is Unknown.
		/// GetLevelState never returns Invalid or Unknown.
		/// </summary>
		[DataContract]
		public enum State
		{
			[EnumMember]
			Empty = 1,
			[EnumMember]
			Low = 2,
			[EnumMember]
			Normal = 3,
			[EnumMember]
			High = 4,
			[EnumMember]
			Full = 5,
			[EnumMember]
			Disconnected = 6,
			[EnumMember]
			Invalid = 7,
			[EnumMember]
			Unknown = 0,
		}

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelEmptyMm")]
		[Description("The level indicating an empty reservoir")]
		public double FluidLevelEmptyMm { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelLowMm")]
		[Description("The fluid level indicating that the reservoir is low")]
		public double FluidLevelLowMm { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelHighMm")]
		[Description("The fluid level indicating that the reservoir is getting full")]
		public double FluidLevelHighMm { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelFullMm")]
		[Description("The fluid level indicating that the reservoir is full")]
		public double FluidLevelFullMm { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelEmptyEventCondition")]
		[Description("Controls how events are generated when the resevoir is empty.")]
		public EventConditionType FluidLevelEmptyEventCondition { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelLowEventCondition")]
		[Description("Controls how events are generated when the fluid level is low.")]
		public EventConditionType FluidLevelLowEventCondition { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelNormalEventCondition")]
		[Description("Controls how events are generated when the fluid level is normal.")]
		public EventConditionType FluidLevelNormalEventCondition { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelHighlEventCondition")]
		[Description("Controls how events are generated when the fluid level is high.")]
		public EventConditionType FluidLevelHighlEventCondition { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("FluidLevelFullEventCondition")]
		[Description("Controls how events are generated when the resevoir is full.")]
		public EventConditionType FluidLevelFullEventCondition { get; set; }

		public Float()
		{
			// Replaces the "Sensor" name set by the base constructor with an empty string, which
			// is also what ToString then returns.
			Name = "";
			Init();
		}

		public Float(string name, int id)
			: base(name, id)
		{
			Init();
		}

		/// <summary>
		/// Public, so callers can reset a configured instance. The name and ID are left untouched.
		/// </summary>
		public void Init()
		{
			FluidLevelEmptyMm = 0;
			FluidLevelLowMm = 0;
			FluidLevelHighMm = 0;
			FluidLevelFullMm = 0;
			FluidLevelEmptyEventCondition = EventConditionType.Never;
			FluidLevelLowEventCondition = EventConditionType.Never;
			FluidLevelNormalEventCondition = EventConditionType.Never;
			FluidLevelHighlEventCondition = EventConditionType.Never;
			FluidLevelFullEventCondition = EventConditionType.Never;
		}

		public Float.State GetLevelState(double levelMm)
		{
			Float.State state = Float.State.Normal;

			// The sensor is treated as unconfigured only when all four thresholds are NaN, and
			// then even a NaN level reports Normal. Thresholds left at Init's zeros do not count
			// as unconfigured.
			if (double.IsNaN(FluidLevelEmptyMm) && double.IsNaN(FluidLevelLowMm) && double.IsNaN(FluidLevelHighMm) && double.IsNaN(FluidLevelFullMm))
			{
				state = Float.State.Normal;
			}
			else if (double.IsNaN(levelMm))
			{
				// Once any threshold is configured, a NaN reading is reported as Disconnected.
				state = Float.State.Disconnected;
			}
			else if (levelMm <= FluidLevelEmptyMm)
			{
				state = Float.State.Empty;
			}
			else if (levelMm <= FluidLevelLowMm)
			{
				state = Float.State.Low;
			}
			else if (levelMm < FluidLevelHighMm)
			{
				state = Float.State.Normal;
			}
			else if (levelMm < FluidLevelFullMm)
			{
				// A high band exists only when FluidLevelHighMm is nonzero. With Low 2, High 0 and
				// Full 10, a level of 5 fails the normal test and lands here, but it is reported
				// as Normal.
				state = FluidLevelHighMm == 0d? Float.State.Normal : Float.State.High;
			}
			else
			{
				// Reached when the level is at or above every threshold, or when a NaN threshold
				// fails the tests above. With Init's all-zero thresholds, any positive level is
				// Full and any level at or below 0 is Empty.
				state = Float.State.Full;
			}
			return state;
		}

		public override string ToString()
		{
			return Name;
		}

	}
}
