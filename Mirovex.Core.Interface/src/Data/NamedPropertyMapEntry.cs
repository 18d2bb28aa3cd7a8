/*
 * Describes one mapped property: the name shown to users, the CLR property it reads and writes,
 * the privilege id that controls access, and a readable type name stored as text. The
 * three-argument constructor uses one name for both presentation and member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mirovex.Core.Interface;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    [KnownType(typeof(NamedPropertyMapEntry))]
    public class NamedPropertyMapEntry
    {
        #region Properties

        // name seen in presentation, reflects case of xml property
        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public string MemberName { get; set; }

        [DataMember]
        public int PrivilegeId { get; set; }

        [DataMember]
        public string DataType { get; set; }
        #endregion

        #region Methods
        public NamedPropertyMapEntry()
        {
        }

        public NamedPropertyMapEntry(string propertyName, string memberName, int privilegeId, Type dataType)
        {
            this.PropertyName = propertyName;
            this.MemberName = memberName;
            this.PrivilegeId = privilegeId;
            this.DataType = GetTypeName(dataType);
        }

        /// <summary>
        /// Expands List&lt;T&gt; recursively, so List&lt;List&lt;int&gt;&gt; becomes
        /// List&lt;List&lt;Int32&gt;&gt;. Other types, generic ones included, use Type.Name, giving
        /// names like Nullable`1 or Dictionary`2.
        /// </summary>
        private string GetTypeName(Type type)
        {
            string name = "";
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                name = "List<" + GetTypeName(type.GenericTypeArguments[0]) + ">";
            }
            else
            {
                name = type.Name;
            }
            return name;
        }

        public NamedPropertyMapEntry(string name, int privilegeId, Type dataType) : this(name, name, privilegeId, dataType) { }
        #endregion
    }
}
