/*
 * Adds to DaqBase one untyped command field serialized as a "command" element. The XmlInclude and
 * KnownType lists let the XML and data-contract serializers resolve Loop, Ping, Eject and NOP
 * instances stored there.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlInclude(typeof(Loop))]
	[XmlInclude(typeof(Ping))]
	[XmlInclude(typeof(Eject))]
	[XmlInclude(typeof(NOP))]
	[KnownType(typeof(Loop))]
	[KnownType(typeof(Ping))]
	[KnownType(typeof(Eject))]
	[KnownType(typeof(NOP))]
	public class DaqCommand : DaqBase
	{
		#region public Properties
		
		[DataMember]
		[XmlElement("command")]
		[Category("DaqCommand")]
		[Browsable(true)]
		[Description("Common header")]
		public Object command;
		#endregion
	}
}
