/*
 * Wraps a single SystemBoard configuration as a DataBase item saved as systemBoard.cfg, with a
 * default board created in both the constructor and Init.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.Data
{
	[Serializable]
	[Attributes.ZippedData]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SystemBoardParameters : DataBase
	{
		public const string SYSTEMBOARD_NAME = "systemBoard.cfg";

		[ParentNode("System", 5)]
		[DataMember]
		[Category("SytemBoard")]
		[XmlElement("SystemBoard")]
		[Browsable(true)]
		[Description("The system board configuration")]
		public SystemBoard SystemBoard { get; set; }

		[Browsable(false)]
		[XmlIgnore]
		public override string Filename => SYSTEMBOARD_NAME;

		public SystemBoardParameters()
		{
			SystemBoard = new SystemBoard();
		}

		/// <summary>
		/// Only a null SystemBoard is replaced; an existing board keeps its settings.
		/// </summary>
		public override void Init()
		{
			if (SystemBoard == null)
			{
				SystemBoard = new SystemBoard();
			}
		}
	}
}
