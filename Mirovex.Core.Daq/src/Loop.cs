/*
 * Models a begin-loop command whose child Commands repeat count times, or forever. ToStructure
 * packs its settings with the common header into sDaqBeginLoop and converts period from
 * microseconds to hardware ticks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
	[Serializable]
	[XmlRoot(ElementName = "Loop", Namespace = "")]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Loop : DaqCommandHeader
	{
		#region Instance Variables 
		/// <summary>
		/// Shared by every Loop. Each constructor call advances it, which gives default names
		/// Loop0, Loop1, and so on.
		/// </summary>
		public static int nameID = 0;

		public const String CommandName = "Loop";
		#endregion
		
		#region Structures
		[Browsable(false)]
		public struct sDaqBeginLoop
		{
			public DaqCommandHeader.sDaqCommandHeader header;
			public UInt32 count;
			public Boolean forever;
			public UInt32 period;
		};
		#endregion
			
		#region Constructor
		public Loop()
		{
			Name = CommandName + nameID.ToString();
			nameID++;

			type = DaqCmdType.DaqCmdType_BeginLoop;
			sync = false;
		}
		#endregion 
			
		
		#region  DaqBeginLoop Properties

		[DataMember]
		[XmlAttribute("count")]
		[Category("DaqBeginLoop")]
		[Browsable(true)]
		[Description("Number of times to repeat the loop")]
		public UInt32 count
		{
			get;
			set;
		}

		[DataMember]
		[XmlAttribute("forever")]
		[Category("DaqBeginLoop")]
		[Browsable(true)]
		[Description("If true, count is ignored and we loop forever")]
		public Boolean forever
		{
			get;
			set;
		}

		[DataMember]
		[XmlAttribute("period")]
		[Category("DaqBeginLoop")]
		[Browsable(true)]
		[Description("Time between start to start of loop  in μSeconds.  A value of 0 means as fast as possible")]
		public float period
		{
			get;
			set;
		}

		#endregion

		#region Public Methods
        public override object ToStructure()
        {
            sDaqBeginLoop s = new sDaqBeginLoop();
            s.header = (Mirovex.Core.Daq.DaqCommandHeader.sDaqCommandHeader)ToHeaderStructure();
            s.count = this.count;
            s.forever = this.forever;
            // Rounded to 5 ns ticks: 100 µs gives 20000. A period of 0 stays 0, which means run as
            // fast as possible.
            s.period = (UInt32)ConvertMicroSecondsToTicks(this.period);
            return s;
        }

		/// <summary>
		/// BinaryFormatter copies the whole graph, child Commands included. It does not run the
		/// constructor, so the clone keeps its original Name and nameID does not advance.
		/// </summary>
		public override object DeepClone()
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
