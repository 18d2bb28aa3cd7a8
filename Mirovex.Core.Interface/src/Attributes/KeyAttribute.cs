/*
 * Attribute holding a parent class name, class name and property name, allowed once on a class,
 * method or property; ToString joins the three with dots.
 */
using System;

namespace Mirovex.Core.Interface.Attributes
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class KeyAttribute: Attribute
	{
		public string ParentClassName { get; set; }

		public string ClassName { get; set; }

		public string PropertyName { get; set; }

		/// <summary>
		/// ParentClassName stays null here, and string.Format renders null as empty, so a default
		/// instance prints "..".
		/// </summary>
		public KeyAttribute()
		{
			ClassName = string.Empty;
			PropertyName = string.Empty;
		}

		public KeyAttribute(string parentClassName, string className, string propertyName)
		{
			ParentClassName = parentClassName;
			ClassName = className;
			PropertyName = propertyName;
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", ParentClassName, ClassName, PropertyName);
		}

	}
}
