using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.Feature;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// This class encapsulates a download FDML attribute which is typically a property on a FDML Feature object
    /// and the value to be assigned to the attribute.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FDMLOverride
    {
        /// <summary>
        /// Gets or sets the node name
        /// </summary>
        [DataMember]
        [XmlElement("NodeName")]
        [Description("The feature to override")]
        public string Feature { get; set; }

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
        [Description("The new value of the attribute")]
        public string Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public FDMLOverride()
        {
            // Empty strings keep ToString working on a fresh instance.
            this.Feature = "";
            this.Attribute = "";
            this.Value = "";
        }

        /// <summary>
        /// Returns the override as "NodeName.Attribute=Value"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(this.Feature) || String.IsNullOrEmpty(this.Attribute))
            {
                return "";
            }
            else
            {
                return this.Feature + "." + this.Attribute + "=" + this.Value;
            }
        }

        /// <summary>
        /// Applies a list of FDMLOverride objects to a Fdml
        /// </summary>
        /// <param name="overrideParameters"></param>
        /// <param name="fdml"></param>
        public static void ApplyOverrides(System.Collections.Generic.List<FDMLOverride> overrideParameters, Fdml fdml)
        {
            foreach (FDMLOverride o in overrideParameters)
            {
                try
                {
                    FeatureEnum feature = 0x0;
                    // An unrecognised or differently cased feature name matches no defined
                    // feature.
                    bool parsed = Enum.TryParse(o.Feature, out feature);
                    // Only the first defined feature with the matching enum value is changed.
                    FdmlFeature f = parsed ? fdml.DefinedFeatures.Find(x => x.Feature == feature) : null;
                    if (f == null)
                    {
                        // Thrown inside the try, so the catch rewraps it as
                        // DAQ_CUSTOMIZATION_ERROR with this message embedded.
                        throw new CoreException(ErrorCode.DAQ_FORMAT_ERROR, SubsystemCode.DAQ_SYSTEM, String.Format("FDML override feature {0} not found", o.Feature), ErrorSeverity.Low);
                    }

                    // Get the type of the property
                    PropertyInfo prop = f.GetType().GetProperty(o.Attribute);
                    if (prop == null)
                    {
                        throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                            String.Format("Attribute {0} not found in FDML feature {1}", o.Attribute, o.Feature), ErrorSeverity.Low);
                    }
                    object value = null;

                    // Convert the value to the property type
                    if (prop.PropertyType.IsEnum)
                    {
                        // Enum names are matched case-sensitively; numeric strings are also
                        // accepted.
                        value = Enum.Parse(prop.PropertyType, o.Value);
                    }
                    else
                    {
                        // Conversion uses the invariant culture for numbers and dates.
                        value = Convert.ChangeType(o.Value, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Set the property to the new value
                    prop.SetValue(f, value);
                }
                catch (Exception exc)
                {
                    // The first failing override stops the rest; earlier ones remain applied to
                    // fdml.
                    throw new CoreException(ErrorCode.DAQ_CUSTOMIZATION_ERROR, SubsystemCode.DAQ_SYSTEM,
                        String.Format("Error customizing FDML {0}, feature {1}, attribute {2}: {3}",
                        fdml.Name, o.Feature, o.Attribute, exc.Message), ErrorSeverity.Low);
                }
            }
        }


    }
}
