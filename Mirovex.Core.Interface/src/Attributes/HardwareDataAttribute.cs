/*
 * Marker attribute carrying no data, allowed once per class and inherited by subclasses.
 */
using System;

namespace Mirovex.Core.Interface.Attributes
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class HardwareDataAttribute: Attribute
	{
		public HardwareDataAttribute()
		{
		}
	}
}
