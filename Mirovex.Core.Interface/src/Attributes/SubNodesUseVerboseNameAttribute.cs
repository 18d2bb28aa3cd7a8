/*
 * Marker attribute carrying no data, allowed once on a class, method or property, and inherited.
 */
using System;

namespace Mirovex.Core.Interface.Attributes
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class SubNodesUseVerboseNameAttribute: Attribute
	{
		public SubNodesUseVerboseNameAttribute()
		{
		}
	}
}
