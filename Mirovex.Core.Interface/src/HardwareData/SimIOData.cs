/*
 * Carries one simulated I/O value together with a path of names that identifies it, and turns the
 * path into a comma-joined key. The Value setter records the runtime type's assembly-qualified
 * name, which travels with the value through XML. FixupValue then uses it to turn a deserialized
 * integer back into its enum, and FromXml and FromXmlList apply that step after reading.
 */
using Mirovex.Core.Interface;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
	[Serializable]
	[DataContract]
	public class SimIOData
	{
		private Object mValue;

		[DataMember]
		public Object Value
		{
			get
			{
				return mValue;
			}
			set
			{
				// TypeOfValue is rewritten on every assignment, including the one FixupValue
				// makes, so the two stay paired. A null value gives "".
				mValue = value;
				if (mValue == null) TypeOfValue = "";
				else TypeOfValue = mValue.GetType().AssemblyQualifiedName;
			}
		}
		[DataMember]
		public String TypeOfValue { get; set; }

		[DataMember]
		public String[] Path { get; set; }

		public SimIOData()
		{
			Value = null;
			Path = null;
		}

		public SimIOData(Object value , String[] path)
		{
			Value = value;
			Path = path;
		}

		public String Key
		{
			get 
			{
				return GenKey(Path);
			}
		}

		/// <summary>
		/// Joins the elements with commas, so {"A","B","C"} gives "A,B,C". An empty array gives
		/// null and a null array throws, which includes calling Key on an instance made by the
		/// parameterless constructor.
		/// </summary>
		static public String GenKey(String[] path)
		{
			String key = null;

			foreach (String n in path)
			{
				if (key == null)
				{
					key = n;
				}
				else
				{
					key = key + "," + n;
				}
			}

			return key;
		}

		/// <summary>
		/// The last four names are aliases that share a value with an earlier member. Fluidics,
		/// CoolingFluid and FluidicsCtrl therefore produce the same path element and the same key.
		/// </summary>
		[DataContract]
		public enum SimIOObjectType
		{
			[EnumMember]
            DIO,
			[EnumMember]
            IOControl,
            [EnumMember]
            SystemCtrl,
            [EnumMember]
            FluidicsCtrl,
            [EnumMember]
            RF,
            [EnumMember]
            IO,
            [EnumMember]
            IONode,
            [EnumMember]
            SystemBoard = SystemCtrl,
            [EnumMember]
            Fluidics = FluidicsCtrl,
            [EnumMember]
            CoolingFluid = FluidicsCtrl,
            [EnumMember]
            RFGenerator = RF
		};

		/// <summary>
		/// An empty or null subType or name is dropped, and propertyName is always kept. For
		/// example, (DIO, null, "X", "P") yields the path DIO, X, P.
		/// </summary>
		public SimIOData(SimIOObjectType type, String subType, String name, String propertyName, Object value)
		{
			List<String> p = new List<string>();
			p.Add(type.ToString());
			if(!String.IsNullOrEmpty(subType)) p.Add(subType);
			if(!String.IsNullOrEmpty(name)) p.Add(name);
			p.Add(propertyName);

			Path = p.ToArray();
			Value = value;	
		}

		/// <summary>
		/// Builds the path exactly as the matching constructor does, so a key computed here equals
		/// that instance's Key.
		/// </summary>
		static public String GenKey(SimIOObjectType type, String subType, String name, String propertyName)
		{
			List<String> p = new List<string>();
			p.Add(type.ToString());
			if(!String.IsNullOrEmpty(subType)) p.Add(subType);
			if(!String.IsNullOrEmpty(name)) p.Add(name);
			p.Add(propertyName);

			return GenKey(p.ToArray());
		}

		static public SimIOData FromXml(String xmlString)
		{
			SimIOData data = CoreHelper.FromXMLString<SimIOData>(xmlString);
			data.FixupValue();
			return data;
		}

		static public List<SimIOData> FromXmlList(String xmlString)
		{
			List<SimIOData> dataList = CoreHelper.FromXMLString<List<SimIOData>>(xmlString);

			if (dataList != null)
			{
				foreach (SimIOData data in dataList)
				{
					data.FixupValue();
				}
			}

			return dataList;
		}

		//enums will typically deserialize to an int.  Assumption is that we don't care about an int val, we need the enum
		public void FixupValue()
		{
			if (Value != null && !String.IsNullOrEmpty(TypeOfValue))
			{
				Type t = Type.GetType(TypeOfValue);
				// Only enum types are converted. Enum.ToObject turns the stored integral value
				// into a member of that enum.
				if (t.GetTypeInfo().IsEnum)
				{
					Value = Enum.ToObject(t, this.Value);
				}
			}
		}

		static public String ToXml(SimIOData data)
		{
			if (data.Value != null)
			{
				// Refreshes the type name before writing. A null Value leaves TypeOfValue as it
				// was.
				data.TypeOfValue = data.Value.GetType().AssemblyQualifiedName;
			}
			return CoreHelper.ToXMLString(data, false);
		}
	}
}
