using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// This class encapsulates an overridden DAQ parameter name and value for a named communication event.
    /// The class is part of a StartEjectEventRequestEx and is used to customize the communication event DAQ parameters.
    /// Use an empty mapList if you wish to use default known formats.
    /// 
    /// The node path is the path of properties to follow to reach the final object
    /// to override.  Each node in the path is a property name of the intermediate object
    /// and can include an array index if the intermediate property is an array.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DaqOverrideParameter
    {
        /// <summary>
        /// Gets or sets the node name
        /// </summary>
        [DataMember]
        [XmlElement("NodePath")]
        [Description("Dot separated node name path")]
        public string NodePath { get; set; }

        /// <summary>
        /// Gets or sets the attribute
        /// </summary>
        [DataMember]
        [XmlElement("Attribute")]
        [Description("Name of the attribute")]
        public string Attribute { get; set; }

        /// <summary>
        /// Gets or sets the attribute value
        /// </summary>
        [DataMember]
        [XmlElement("Value")]
        [Description("The value of the attribute")]
        public string Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DaqOverrideParameter()
        {
            // Empty strings rather than nulls keep ToString and IsEquivelent safe on a fresh
            // instance.
            this.NodePath = "";
            this.Attribute = "";
            this.Value = "";
        }

        /// <summary>
        /// Returns the override as "NodePath.Attribute=Value"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Overrides without a path or attribute render as empty and compare equal to each
            // other in IsEquivelent.
            if (String.IsNullOrEmpty(this.NodePath) || String.IsNullOrEmpty(this.Attribute))
            {
                return "";
            }
            else
            {
                return this.NodePath + "." + this.Attribute + "=" + this.Value;
            }
        }

        /// <summary>
        /// Gets the node object using the nodePath
        /// </summary>
        /// <param name="rootObject">The root object.</param>
        /// <param name="nodePath">The node path.</param>
        /// <returns></returns>
        public static object GetNodeObject(object rootObject, string nodePath)
        {
            // Walks a dotted path such as "Plates[1].Physical" one property per segment; each
            // segment may end in a single index.
            System.Reflection.PropertyInfo prop = null;

            // Split the path into property names (which may include array indexes)
            string[] names = nodePath.Split('.');
            // Accumulates the segments reached so far, so error messages name the exact failing
            // prefix.
            string parsedPath = "";

            // Reach each named node in the path
            foreach (string name in names)
            {
                // Separator is added only between segments, e.g. "A", then "A.B[0]".
                if (!String.IsNullOrEmpty(parsedPath))
                {
                    parsedPath += ".";
                }
                parsedPath += name;

                // Every inner failure is rewrapped below with the parsed path, so the messages
                // thrown inside end up nested in "Error finding node".
                try
                {
                    string strIndex = null;
                    string propertyName = name;

                    // If it's an array, need to remove the index and get the property first
                    if (name.Contains('['))
                    {
                        int indexOf = name.IndexOf('[');
                        // strIndex keeps the brackets, e.g. "Items[3]" gives property "Items" and
                        // strIndex "[3]"; they are trimmed later.
                        strIndex = name.Substring(indexOf);
                        propertyName = name.Substring(0, indexOf);
                    }

                    // Get the propery object
                    prop = rootObject.GetType().GetProperty(propertyName);
                    if (prop == null)
                    {
                        // Lists the available property names so a client can correct a misspelled
                        // segment.
                        string objProperties = "";
                        foreach (var p in rootObject.GetType().GetProperties())
                        {
                            if (!String.IsNullOrEmpty(objProperties))
                            {
                                objProperties += ", ";
                            }
                            objProperties += p.Name;
                        }
                        throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                            String.Format("Failed to get property information for {0}. Possible properties are: {1}", parsedPath, objProperties), ErrorSeverity.Low);
                    }

                    // Read the child object
                    rootObject = prop.GetValue(rootObject);
                    // A null intermediate cannot be walked further, so it is reported rather than
                    // failing with a null reference on the next segment.
                    if (rootObject == null)
                    {
                        throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                            String.Format("Failed to get property object {0}", parsedPath), ErrorSeverity.Low);
                    }

                    // If it was an array, read the array index
                    if (strIndex != null)
                    {
                        if (rootObject is Array)
                        {
                            int index;
                            // The "as object[]" cast yields null for arrays of value types, which
                            // then fails on array.Length and is reported through the catch.
                            object[] array = rootObject as object[];
                            strIndex = strIndex.TrimStart('[');
                            strIndex = strIndex.TrimEnd(']');

                            // Check that index is within bounds and the correct type
                            if (int.TryParse(strIndex, out index) && index < array.Length)
                            {
                                rootObject = array[index];
                            }
                            else
                            {
                                throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                                    String.Format("Invalid array index geting property object {0}", parsedPath), ErrorSeverity.Low);
                            }
                        }
                        else
                        {
                            throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                                String.Format("Failed to get property object {0} because property {1} is not an array", parsedPath, propertyName), ErrorSeverity.Low);
                        }
                    } 
                    else
                    {
                        // Override path has no index but property is an array. It should probably have an index so throw
                        if (rootObject is Array)
                        {
                            throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                                String.Format("Failed to get property object {0} because property {1} is an array but there is no array index", parsedPath, propertyName), ErrorSeverity.Low);
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                        String.Format("Error finding node {0}: {1}", parsedPath, exc.Message), ErrorSeverity.Low);
                }
            }
            // Returns the object at the end of the path; an empty path yields a property named ""
            // and therefore an error.
            return rootObject;
        }



        /// <summary>
        /// Applies a list of DaqOverrideParameter objects to a DAQ program
        /// </summary>
        /// <param name="rootObject"></param>
        /// <param name="overrideParameters"></param>
        public static void ApplyOverrides(object rootObject, System.Collections.Generic.List<DaqOverrideParameter> overrideParameters, string programName, string nodePrefix)
        {
            // Overrides are applied in list order and the first failure stops the loop, with
            // earlier overrides already set.
            foreach (DaqOverrideParameter o in overrideParameters)
            {
                try
                {
                    // Get the object specified by the NodePath
                    object node = GetNodeObject(rootObject, o.NodePath);

                    // Get the type of the property
                    System.Reflection.PropertyInfo prop = node.GetType().GetProperty(o.Attribute);
                    object value = null;

                    // Convert the value to the property type
                    if (prop.PropertyType.IsEnum)
                    {
                        value = Enum.Parse(prop.PropertyType, o.Value);
                    }
                    else
                    {
                        // Conversion uses the invariant culture, so "1.5" parses the same on every
                        // machine.
                        value = Convert.ChangeType(o.Value, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Set the property to the new value
                    prop.SetValue(node, value);
                }
                catch (Exception exc)
                {
                    // nodePrefix is only prepended in the message, to show the full path the
                    // client supplied; it is not used to locate the node.
                    throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM, 
                        String.Format("Error applying DAQ override to program {0}, node {1}, attribute {2}: {3}", 
                            programName, nodePrefix + o.NodePath, o.Attribute, exc.Message), ErrorSeverity.Low);
                }
            }
        }

        /// <summary>
        /// Order-insensitive match by ToString; lists are compared only one way, so duplicates can
        /// mask differences when counts are equal.
        /// </summary>
        public static bool IsEquivelent(List<DaqOverrideParameter> overrideList1, List<DaqOverrideParameter> overrideList2, out string reason) 
        {
            bool equivelent = overrideList1.Count == overrideList2.Count;
            reason = "";
            if (equivelent)
            {
                foreach (DaqOverrideParameter o1 in overrideList1)
                {
                    string key = o1.ToString();
                    DaqOverrideParameter o2 = overrideList2.Find(o => o.ToString() == key);
                    if (o2 == null)
                    {
                        equivelent = false;
                        reason = String.Format("DaqOverrideParameter mismatch: {0}", key);
                        break;
                    }
                }
            }
            else
            {
                reason = "DaqOverrideParameter lists are not of equal length";
            }
            return equivelent;
        }
    }
}
