using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [Serializable]
	[DataContract]
	public class NodeHardware
	{
		/// <summary>
		/// Name of the node
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("Name")]
		[Description("Name of the node")]
		public string Name { get; set; }

		/// <summary>
		/// Version information about this node
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("Version")]
		[Description("Verions information for the node")]
		public NodeVersionInfo Version { get; set; }
		
		/// <summary>
		/// Constructor
		/// </summary>
		public NodeHardware() 
		{
			// The default constructor fills both members, which deserializers that call it rely
			// on. The two-argument constructor stores whatever it is given, including null.
			Name = "";
			Version = new NodeVersionInfo();
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public NodeHardware(string name, NodeVersionInfo version) 
		{
			Name = name;
			Version = version;
		}
	}
}
