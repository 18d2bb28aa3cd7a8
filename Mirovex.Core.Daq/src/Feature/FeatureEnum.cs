/*
 * Lists feature kinds as a data-contract enum whose values follow declaration order, None at 0
 * through Raw at 11, so reordering renumbers them.
 */
using Mirovex.Core.Daq.Attributes;
using System.Runtime.Serialization;

namespace Mirovex.Core.Daq.Feature
{
	[DataContract]
	public enum FeatureEnum
	{
		[EnumMember]
		None,
		[EnumMember]
		BB,
		[EnumMember]
		TB,
		[EnumMember]
		SR,
		[EnumMember]
		TB1,
		[EnumMember]
		TB2,
		[EnumMember]
		IR1,
		[EnumMember]
		IR2,
		[EnumMember]
		IR3,
		[EnumMember]
		SR2,
		[EnumMember]
		SR3,
		[EnumMember]
		Raw
	};
}
