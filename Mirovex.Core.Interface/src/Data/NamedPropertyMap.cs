/*
 * Maps presentation names to the public properties of a CLR type, each with a privilege id. It
 * uses reflection to move values between objects and NamedProperties collections or
 * NamedPropertiesTable rows. Properties is keyed by presentation name, while each entry's
 * MemberName names the CLR property to read or write. The conversion methods resolve names through
 * GetByPropertyName, so unmapped names are skipped or rejected. Header names that start with
 * TagChar are handled as tags: when TagListPropertyName is set, they are read from or appended to
 * the object's List<NamedProperty> under that property. CreateTable and CreateObjects repeat the
 * single-row conversions over lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Linq;

using Mirovex.Core.Interface;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    [KnownType(typeof(NamedPropertyMap))]
    public class NamedPropertyMap
    {
        #region Constants

        /// <summary>
        /// An apostrophe as the first character marks a column as a tag. The full name, apostrophe
        /// included, is what is matched against tag names.
        /// </summary>
        public const char TagChar = '\'';
        #endregion

        #region Properties

        [DataMember]
        public Dictionary<string, NamedPropertyMapEntry> Properties { get; set; }

        /// <summary>
        /// Name of the CLR property that holds a List&lt;NamedProperty&gt; of tags. When it is null
        /// or empty, tag handling is off, and apostrophe names are treated as ordinary property
        /// names.
        /// </summary>
        [DataMember]
        public string TagListPropertyName { get; set; }
        #endregion

        #region Methods

        public NamedPropertyMap() 
        {
            this.Properties = new Dictionary<string, NamedPropertyMapEntry>(); 
        }

        public NamedPropertyMap(List<NamedPropertyMapEntry> entries, string tagListPropertyName = null) : this()
        {
            this.TagListPropertyName = tagListPropertyName;
            foreach (NamedPropertyMapEntry entry in entries)
            {
                // Entries are keyed by PropertyName, so Dictionary.Add throws ArgumentException if
                // two entries share a presentation name.
                this.Properties.Add(entry.PropertyName, entry);
            }
        }

        //  type is the CLR type.  The one corresponding to the entity.
        //  Includes: Instrument, Survey, Plate, etc.  defaultSecurity:  Normal, Admin, Internal
        //  publicList:  leave null to mean everything is not public.  Pass "" is the same thing.
        //  publicList is a comma separated list of properties that will be public if the
        //  node isn't private.
        //  excludedNodes is a comma separated list of properties that will be excluded from serialization.
        //  overrides is a list of properties that have their own entries.

        public NamedPropertyMap(Type type, int defaultSecurity, string publicTypes, string excludedTypes, List<NamedPropertyMapEntry> overrides, string tagListPropertyName = null) : this()
        {
            // Every public property of the type becomes an entry unless it is the tag list or is
            // excluded. An override replaces the generated entry.
            PropertyInfo[] properties = type.GetProperties();
            this.TagListPropertyName = tagListPropertyName;

            // negative type test path taken for now.  If publicList is non-empty empty it contains a list of
            // public types.
            List<string> publicList;
            // Split does not trim, so names in the comma lists must have no surrounding spaces:
            // "A, B" yields " B", which matches no property.
            if (string.IsNullOrEmpty(publicTypes)) 
                publicList = new List<string>();
            else
                publicList = publicTypes.Split(',').ToList();

            List<string> excludedList;
            if (string.IsNullOrEmpty(excludedTypes))
                excludedList = new List<string>();
            else
                excludedList = excludedTypes.Split(',').ToList();

            // Generate a dictionary of NamedPropertyMapEntries that are override for default security.
            Dictionary<string,NamedPropertyMapEntry> overrideDict = new Dictionary<string, NamedPropertyMapEntry>();
            if (overrides != null)
            {
                foreach(NamedPropertyMapEntry entry in overrides)
                {
                    // Overrides are keyed by MemberName, the CLR property they replace. A
                    // duplicate MemberName throws, and an override that names no property of the
                    // type is never used.
                    overrideDict.Add(entry.MemberName, entry);
                }
            }

            foreach (PropertyInfo property in properties)
            {
                if (tagListPropertyName != null && tagListPropertyName == property.Name)
                    continue;   // not a name value pair
                // The override is checked before the exclusion list, so an override is added even
                // for an excluded property. It is stored under its own PropertyName, which may
                // differ from the CLR name.
                if (overrideDict.ContainsKey(property.Name))
                {
                    NamedPropertyMapEntry entry = overrideDict[property.Name];
                    Properties.Add(entry.PropertyName, entry);
                }
                else
                {
                    // don't allow access to Node, for instance, which when combined with AsArray(Node) 
                    // when creating fails because it trys to access the Node tree from the AsArray
                    // property which throws an error because the tree doesn't exist yet.
                    if (excludedList.Contains(property.Name))
                        continue;
                    int privelegeId = defaultSecurity;
                    // Properties on the public list get Security.Normal and all others take
                    // defaultSecurity. Example: publicTypes "Name,Id" leaves Name and Id at Normal
                    // and every other non-override property at defaultSecurity.
                    if (publicTypes != null && publicList.Contains(property.Name))
                    {
                        // property public list match, set public
                        privelegeId = (int)Security.Normal;
                    }
                    NamedPropertyMapEntry entry = new NamedPropertyMapEntry(property.Name, privelegeId, property.PropertyType);
                    // Dictionary.Add throws if an override's PropertyName already took this CLR
                    // name as its key.
                    Properties.Add(property.Name, entry);
                }
            }
        }

        /// <summary>
        /// Matches the CLR property name exactly and case-sensitively. A missing member throws
        /// CoreException instead of returning null, so an entry whose MemberName the object lacks
        /// fails at conversion time.
        /// </summary>
        PropertyInfo GetPropertyInfo(String memberName, PropertyInfo[] propertyInfos)
        {
            PropertyInfo info = propertyInfos.FirstOrDefault(p => p.Name == memberName);
            if (info == null)
            {
                throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, String.Format("Member '{0}' not found", memberName), Mirovex.Core.Interface.Data.ErrorSeverity.Low);
            }
            return info;
        }

        /// <summary>
        /// Reads the property from source through reflection. propertyInfos must come from source's
        /// own type.
        /// </summary>
        object GetMemberValue(String memberName, PropertyInfo[] propertyInfos, object source)
        {
            return this.GetPropertyInfo(memberName, propertyInfos).GetValue(source);
        }

        /// <summary>
        /// Get the NamedPropertyMap entry for a property name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>The entry, or null if there is none</returns>
        public NamedPropertyMapEntry GetByPropertyName(String name)
        {
            NamedPropertyMapEntry entry = null;
            // TryGetValue leaves entry null when the name is absent, so callers test for null
            // instead of catching an exception.
            Properties.TryGetValue(name, out entry);
            return entry;
        }

        public string[] GetAllSupportedHeaders(List<int> privledges)
        {
            List<string> headers = new List<string>();
            // Returns the presentation names whose privilege is in the list, in dictionary
            // enumeration order. An empty list gives an empty array.
            foreach (NamedPropertyMapEntry entry in Properties.Values)
            {
                if (privledges.Contains(entry.PrivilegeId))
                {
                    headers.Add(entry.PropertyName);
                }
            }
            return headers.ToArray();
        }

        public void ValidateColumnHeader(string[] header, List<int> privledges)
        {
            foreach (string name in header)
            {
                NamedPropertyMapEntry entry = GetByPropertyName(name);
                // Every header name must be mapped and allowed, and the first failing name throws.
                // Names starting with TagChar are not in Properties unless explicitly mapped, so
                // tag columns fail here.
                if (entry == null || !privledges.Contains(entry.PrivilegeId))
                {
                    throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, "Invalid property name " + name, Mirovex.Core.Interface.Data.ErrorSeverity.Low);
                }
            }
        }

        public string GetSupportedPropertiesReport(int privelegID, string privelegeName)
        {
            string report = "";
            foreach (NamedPropertyMapEntry entry in Properties.Values)
            {
                // Privilege must match exactly, and each matching entry yields one line,
                // PropertyName,DataType[,privelegeName]. For example, an entry Name of type string
                // with privelegeName "Normal" gives "Name,String,Normal".
                if (entry.PrivilegeId == privelegID)
                {
                    report += entry.PropertyName + "," + entry.DataType;
                    if (!string.IsNullOrEmpty(privelegeName))
                    {
                        report += "," + privelegeName;
                    }
                    report += Environment.NewLine;
                }
            }
            return report;
        }

        public string GetSupportedPropertiesReport(int privelegID, string privelegeName, Type type)
        {
            string report = "";
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (NamedPropertyMapEntry entry in Properties.Values)
            {
                if (entry.PrivilegeId == privelegID)
                {
                    // Produces the same lines as the other overload, plus the property's
                    // Description attribute text when present. MemberName is looked up on the
                    // given type, so an entry that the type lacks throws CoreException.
                    PropertyInfo info = GetPropertyInfo(entry.MemberName, propertyInfos);
                    report += entry.PropertyName + "," + entry.DataType;
                    if (!string.IsNullOrEmpty(privelegeName))
                    {
                        report += "," + privelegeName;
                    }
                    DescriptionAttribute description = info.GetCustomAttribute<DescriptionAttribute>();
                    if (description != null)
                    {
                        report += "," + description.Description;
                    }
                    report += Environment.NewLine;
                }
            }
            return report;
        }

        /// <summary>
        /// Emits C# source text, not a map: one NamedPropertyMapEntry per public property, with
        /// defaultPrivelegeId pasted in verbatim. Example: an int property Id with "0" gives new
        /// NamedPropertyMapEntry("Id", 0, typeof(Int32)),. Type.Name is used, so generic types
        /// appear as names such as List`1.
        /// </summary>
        public static string GenerateDefaultInitializationCode(Type type, string defaultPrivelegeId)
        {
            string code = type.Name + " = new List<NamedPropertyMapEntry> {" + Environment.NewLine;
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                code += "new NamedPropertyMapEntry(\"" + property.Name + "\", " + defaultPrivelegeId + ", typeof(" + property.PropertyType.Name + "))," + Environment.NewLine;
            }
            code += "};" + Environment.NewLine;
            return code;
        }

        public NamedProperties CreateNamedProperties(string[] propertyNames, object source)
        {
            NamedProperties namedProperties = new NamedProperties();
            Type type = source.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (string propertyName in propertyNames)
            {
                string memberName = GetByPropertyName(propertyName)?.MemberName;
                // Names with no map entry are silently skipped, unlike in ValidateColumnHeader. A
                // mapped name whose member is missing on source throws.
                if (memberName != null)
                {
                    object value = GetMemberValue(memberName, propertyInfos, source);
                    namedProperties.SetValue<object>(propertyName, value);
                }
            }
            return namedProperties;
        }

        public T CreateObject<T>(NamedProperties properties)
        {
            Type type = typeof(T);
            // T needs a public parameterless constructor for Activator.CreateInstance. Properties
            // not mentioned keep the values that constructor gives them.
            T obj = (T)Activator.CreateInstance(type);
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (NamedProperty property in properties.Properties.Values)
            {
                string memberName = GetByPropertyName(property.Name)?.MemberName;
                if (memberName != null)
                {
                    PropertyInfo info = GetPropertyInfo(memberName, propertyInfos);
                    // GetValue receives the property's declared type, so any conversion happens
                    // inside NamedProperty before the type check below.
                    object value = property.GetValue(info.PropertyType);
                    // The value's runtime type must equal the property type, or its underlying type
                    // when nullable, exactly. Null is let through to SetValue.
                    if (value != null && value.GetType() != (Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType))
                    {
                        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, String.Format("Type mismatch.  Member '{0}' is of type '{1}' but value is of type '{2}'", property.Name, info.PropertyType, value.GetType()), Mirovex.Core.Interface.Data.ErrorSeverity.Low);
                    }
                    info.SetValue(obj, value);
                }
            }
            return obj;
        }

        public NamedPropertiesRow CreateRow(NamedPropertiesTableHeader columns, object source)
        {
            NamedPropertiesRow row = new NamedPropertiesRow(columns);
            Type type = source.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (KeyValuePair<string, int> col in columns.ColumnHeader)
            {
                // col.Key is the column name and col.Value is its index in the row. With
                // TagListPropertyName empty, apostrophe names fall through to the ordinary lookup.
                if (col.Key[0] == TagChar && !string.IsNullOrEmpty(TagListPropertyName))
                {
                    // A tag column needs a tag of that exact name on every source object, and a
                    // missing tag throws. An unmapped ordinary column, by contrast, just leaves
                    // its cell unset.
                    List<NamedProperty> tags = (List<NamedProperty>)GetMemberValue(TagListPropertyName, propertyInfos, source);
                    NamedProperty tag = tags.FirstOrDefault(p => p.Name == col.Key);
                    if (tag == null)
                    {
                        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, "Tag name '" + col.Key + " not found", Mirovex.Core.Interface.Data.ErrorSeverity.Low);
                    }
                    row.Set<string>(col.Value, tag.Value);
                }
                else
                {
                    string memberName = GetByPropertyName(col.Key)?.MemberName;
                    if (memberName != null)
                    {
                        object value = GetMemberValue(memberName, propertyInfos, source);
                        row.Set<object>(col.Value, value);
                    }
                }
            }
            return row;
        }

        public NamedPropertiesTable CreateTable<T>(string[] header, List<T> objects)
        {
            NamedPropertiesTable table = new NamedPropertiesTable(header);
            // Null or empty objects give a table that has only the header.
            if (objects != null && objects.Count > 0)
            {
                foreach (T obj in objects)
                {
                    table.Rows.Add(CreateRow(table.Columns, obj));
                }
            }
            return table;
        }

        /// <summary>
        /// Delegates to UpdateObject on a fresh instance. If the header has tag columns, T's
        /// constructor must create the tag list, because tags are added to it directly.
        /// </summary>
        public T CreateObject<T>(NamedPropertiesTableHeader columns, NamedPropertiesRow row)
        {
            Type type = typeof(T);
            T obj = (T)Activator.CreateInstance(type);
            UpdateObject(columns, row, obj);
            return obj;
        }

        public void UpdateObject(NamedPropertiesTableHeader columns, NamedPropertiesRow row, object target)
        {
            Type type = target.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (KeyValuePair<string, int> col in columns.ColumnHeader)
            {
                if (col.Key[0] == TagChar && !string.IsNullOrEmpty(TagListPropertyName))
                {
                    List<NamedProperty> tags = (List<NamedProperty>)GetMemberValue(TagListPropertyName, propertyInfos, target);
                    // Tags are appended, never replaced, so updating the same target twice adds a
                    // second tag with the same name. The cell is read as a string.
                    tags.Add(new NamedProperty(col.Key, typeof(string), (string)row.Get(col.Value, typeof(string))));
                }
                else
                {
                    string memberName = GetByPropertyName(col.Key)?.MemberName;
                    if (memberName != null)
                    {
                        PropertyInfo info = GetPropertyInfo(memberName, propertyInfos);
                        // row.Get is asked for the declared property type. The check that follows
                        // is the same as in CreateObject for NamedProperties, and a mismatch names
                        // the column key in its message.
                        object value = row.Get(col.Value, info.PropertyType);
                        if (value != null && value.GetType() != (Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType))
                        {
                            throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, String.Format("Type mismatch.  Member '{0}' is of type '{1}' but value is of type '{2}'", col.Key, info.PropertyType, value.GetType()), Mirovex.Core.Interface.Data.ErrorSeverity.Low);
                        }
                        info.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one new object per row, in row order, each built through UpdateObject with the
        /// table's shared header.
        /// </summary>
        public List<T> CreateObjects<T>(NamedPropertiesTable table)
        {
            List<T> objects = new List<T>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                T obj = this.CreateObject<T>(table.Columns, table.Rows[i]);
                objects.Add(obj);
            }
            return objects;
        }
        #endregion
    }
}
