/*
 * Attribute holding a display name and an image index, allowed once on a class, method or
 * property; each constructor fills the value it is not given with an empty name or index 0.
 */
using System;

namespace Mirovex.Core.Interface.Attributes
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class ParentNodeAttribute: Attribute
	{
		public string DisplayName { get; set; }
		public int ImageIndex { get; set; }

		public ParentNodeAttribute(string displayName)
		{
			DisplayName = displayName;
			ImageIndex = 0;
		}

		public ParentNodeAttribute(string displayName, int imageIndex)
		{
			DisplayName = displayName;
			ImageIndex = imageIndex;
		}

		public ParentNodeAttribute(int imageIndex)
		{
			DisplayName = string.Empty;
			ImageIndex = imageIndex;
		}
	}
}
