/*
 * Marker attribute carrying no data, allowed once on a method, property or field, and inherited.
 */
using System;

namespace Mirovex.Core.Interface.Attributes
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class FlattenAttribute: Attribute
	{
		public FlattenAttribute()
		{
		}
	}
}
