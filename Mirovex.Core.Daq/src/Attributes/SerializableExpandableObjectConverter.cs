/*
 * Keeps an object expandable, as ExpandableObjectConverter does, but reports that it cannot
 * convert to or from string; every other type is left to the base converter.
 */
using System;
using System.ComponentModel;

namespace Mirovex.Core.Daq.Attributes
{
	public class SerializableExpandableObjectConverter : ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return false;
			}
			return base.CanConvertTo(context, destinationType);
		}
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return false;
			}
			return base.CanConvertFrom(context, sourceType);
		}
	}
}
