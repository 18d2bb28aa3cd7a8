using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Daq;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// This class encapsulates a download DAQ command attribute which is typically a property on a DAQ command object
    /// and the value to be assigned to the attribute.
    /// The class is part of a DaqProgramDataEx object which is used to download a DAQ program remotely with attribute overrides.
    /// It may be useful for various things like creating events with adjustable attributes, etc.
    /// The simplest names and attributes can be found by looking around at the JSON for an existing DAQ program and substituting
    /// the nodename with the name one wants to override and the attribute with a JSON attribute name.
    /// Some nodenames, like DispensePlate, have children that may need to be changed as well. For instance, there may be an
    /// override for the Spacing in X attribute of the DispensePlate under the name DispensePlate_1.PlatePhysical_1.
    /// Also, sometimes these node names run purely sequentially, like DispensePlate0, but I think in general it is
    /// better to listen to the Sound (using Sound Editor, F3 screen) and figure it out.
    /// It's a bit tricky, but you can try out the override values directly in the DAQ program in Sound Editor without
    /// saving to database, and then just convert it this JSON-like syntax and override it in the event name or whatever using this.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DaqCommandOverride
    {
        /// <summary>
        /// Gets or sets the node name
        /// </summary>
        [DataMember]
        [XmlElement("NodeName")]
        [Description("Name of command node")]
        public string NodeName { get; set; }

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
        public DaqCommandOverride()
        {
            // Empty strings rather than nulls keep ToString and the override key comparison
            // working on a fresh instance.
            this.NodeName = "";
            this.Attribute = "";
            this.Value = "";
        }

        /// <summary>
        /// Returns the override as "NodeName.Attribute=Value"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // An override with no node or attribute renders as an empty string, so all such
            // overrides compare equal in IsEquivelent regardless of their values.
            if (String.IsNullOrEmpty(this.NodeName) || String.IsNullOrEmpty(this.Attribute))
            {
                return "";
            }
            else
            {
                return this.NodeName + "." + this.Attribute + "=" + this.Value;
            }
        }

        /// <summary>
        /// Applies a list of DaqCommandOverride objects to a DAQ program
        /// </summary>
        /// <param name="overrideParameters"></param>
        /// <param name="daq"></param>
        public static void ApplyOverrides(System.Collections.Generic.List<DaqCommandOverride> overrideParameters, DaqProgram daq)
        {
            // Overrides are applied in list order, so a later entry for the same node and
            // attribute wins; the first failure aborts the rest, leaving earlier ones already
            // applied.
            foreach (DaqCommandOverride o in overrideParameters)
            {
                try
                {
                    DaqBase node = daq.GetCommandFromCommandName(o.NodeName);
                    if (node == null)
                    {
                        // This is thrown inside the try, so the catch below rewraps it and the
                        // caller sees DAQ_CUSTOMIZATION_ERROR with this text embedded, not
                        // DAQ_FORMAT_ERROR.
                        throw new CoreException(ErrorCode.DAQ_FORMAT_ERROR, SubsystemCode.DAQ_SYSTEM, String.Format("DAQ command node {0} not found", o.NodeName), ErrorSeverity.Low);
                    }

                    // Get the type of the property
                    System.Reflection.PropertyInfo prop = node.GetType().GetProperty(o.Attribute);
                    if (prop == null)
                    {
                        throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM, 
                            String.Format("Attribute {0} not found in DAQ command node {1}", o.Attribute, o.NodeName), ErrorSeverity.Low);
                    }
                    object value = null;

                    // Convert the value to the property type
                    if (prop.PropertyType.IsEnum)
                    {
                        // Enum.Parse is case-sensitive here and also accepts numeric strings, e.g.
                        // "2" maps to the member with value 2 even if undefined.
                        value = Enum.Parse(prop.PropertyType, o.Value);
                    }
                    else
			        {
                        // Convert.ChangeType uses the invariant culture, so "1.5" parses the same
                        // on every machine; a nullable property type makes it
                        // throw.
                        value = Convert.ChangeType(o.Value, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
			        }

                    // Set the property to the new value
                    prop.SetValue(node, value);
                }
                catch (Exception exc)
                {
                    // Every failure, including conversion errors, is reported with the program
                    // name, node and attribute so the remote client can locate the bad override.
                    throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM, 
                        String.Format("Error customizing DAQ program {0}, node {1}, attribute {2}: {3}", 
                        daq.Name, o.NodeName, o.Attribute, exc.Message), ErrorSeverity.Low);
                }
            }
        }

        /// <summary>
        /// Order-insensitive comparison keyed by ToString; matching is one-sided, so duplicates in
        /// one list can hide a missing entry in the other when counts agree.
        /// </summary>
        public static bool IsEquivelent(System.Collections.Generic.List<DaqCommandOverride> overrideList1, System.Collections.Generic.List<DaqCommandOverride> overrideList2, out string reason)
        {
            // Unequal counts fail immediately without inspecting entries.
            bool equivelent = overrideList1.Count == overrideList2.Count;
            reason = "";
            if (equivelent)
            {
                foreach (DaqCommandOverride o1 in overrideList1)
                {
                    string key = o1.ToString();
                    DaqCommandOverride o2 = overrideList2.Find(o => o.ToString() == key);
                    if (o2 == null)
                    {
                        equivelent = false;
                        reason = String.Format("DaqCommandOverride mismatch: {0}", key);
                        break;
                    }
                }
            } else
            {
                reason = "DaqCommandOverride lists are not of equal length";
            }
            return equivelent;
        }
    }
}
