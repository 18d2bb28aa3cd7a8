/*
 * Serves as a base for calibration parameter objects, giving them a deep copy and a way to build a
 * new instance from delimited text. FromString creates a fresh instance of the runtime type and
 * hands each value, in order, to SetPropetyValue. SetPropetyValue follows dotted property paths
 * and converts the text to each target property's type.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class CalibrationParameterBase : DataBase
    {
        /// <summary>
        /// Makes an independent copy by a binary serialize and deserialize round trip through
        /// memory. Every object in the graph must be [Serializable], or Serialize throws.
        /// </summary>
        public virtual object DeepClone()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, this);
                ms.Position = 0;
                return formatter.Deserialize(ms);
            }

        }
        /// <summary>
        /// For example, names {"Gain","Offset.X"} with values "1.5,2" yield a new instance with
        /// Gain 1.5 and Offset.X 2. Tab and comma both split values. The result is null when there
        /// are no names or the values are empty. The new instance is made with the parameterless
        /// constructor of the runtime type.
        /// </summary>
        public virtual object FromString(string[] propertyNames, string orderedValues)
        {
            object retVal = null;
            if ((propertyNames.GetUpperBound(0) > -1) && !string.IsNullOrEmpty(orderedValues))
            {
                char[] separaters = { (char)9, (char)44 };
                string[] updatedValues = orderedValues.Split(separaters);

                // Throws when the number of names differs from the number of split values.
                if (propertyNames.GetUpperBound(0) != updatedValues.GetUpperBound(0)) throw new Exception("FromString error: property vs. value mismatch");

                retVal = Activator.CreateInstance(this.GetType());
                int i = 0;
                foreach (var propertyName in propertyNames)
                {
                    SetPropetyValue(propertyName, retVal, updatedValues[i]);
                    i++;
                }
            }
            return retVal;

        }

        /// <summary>
        /// Helper Function to get property info for next sub-tree
        /// </summary>
        internal void SetPropetyValue(string propertyName, object o, string fieldValue)
        {
            // For "Offset.X", this reads Offset from o and recurses to set X on that object. The
            // path lookup sits outside the try, so a missing intermediate property makes an
            // exception propagate to the caller.
            PropertyInfo prop = null;

            if (propertyName.Contains("."))
            {
                int i = propertyName.IndexOf(".");
                string p = propertyName.Substring(0, i);
                string rest = propertyName.Substring(i + 1);

                prop = o.GetType().GetProperty(p);

                SetPropetyValue(rest, prop.GetValue(o), fieldValue);
            }
            else
            {
                prop = o.GetType().GetProperty(propertyName);
                try
                {
                    if (prop != null)
                    {
                        object val = null;
                        if (prop.PropertyType.IsEnum)
                        {
                            // Enum text is parsed by name or numeric value. Other types go through
                            // Convert.ChangeType using the current culture.
                            val = Enum.Parse(prop.PropertyType, fieldValue);
                        }
                        else
                        {
                            val = Convert.ChangeType(fieldValue, prop.PropertyType);
                        }
                        // Any conversion or assignment failure is swallowed by the catch below,
                        // and the property keeps its existing value.
                        prop.SetValue(o, val);
                    }
                    /// not all properties exist in the configuration but they can be calculated when needed.  NPES are ommitted.
                    /// Those properties must be an enum or object.
                }
                catch { }
            }
        }

    }
}
