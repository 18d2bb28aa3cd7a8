/*
 * Marker attribute carrying no data, allowed once on a class, method, property or field, and
 * inherited.
 */
using System;

namespace Mirovex.Core.Interface.Attributes
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class DrillDownAttribute: Attribute
	{
		public DrillDownAttribute()
		{
		}
	}
}
