using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// A row of values for a named value table.
    /// </summary>
    [DataContract]
    public class NamedPropertiesRow
    {
        /// <summary>
        /// Gets or sets the values
        /// </summary>
        [DataMember]
        public string[] Values { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPropertiesRow"/> class.
        /// </summary>
        public NamedPropertiesRow()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPropertiesRow"/> class. The number of values is
        /// based on the column header object's count.
        /// </summary>
        /// <param name="columnHeader">The column header.</param>
        public NamedPropertiesRow(NamedPropertiesTableHeader columnHeader)
        {
            // The row starts with one null value per column; ToCsv throws on those nulls if they
            // are never set.
            Values = new string[columnHeader.Count];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPropertiesRow"/> class with given values.
        /// </summary>
        /// <param name="values">The values.</param>
        public NamedPropertiesRow(string[] values)
        {
            // The array is stored by reference, so later changes by the caller show up in the row.
            Values = values;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPropertiesRow"/> class. Values are converted to string
        /// using CoreHelper.ToXMLString.
        /// </summary>
        /// <param name="values">The values.</param>
        public NamedPropertiesRow(object[] values)
        {
            Values = new string[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                // Converted with the same helper Get uses to read back, so values round-trip
                // through their string form.
                Values[i] = CoreHelper.ToXMLString(values[i], false);
            }
        }

        /// <summary>
        /// Gets the specified index as type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public T Get<T>(int index)
        {
            return (T)Get(index, typeof(T));
        }

        /// <summary>
        /// Gets the specified index as type.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        /// <exception cref="Mirovex.Core.Interface.CoreException"></exception>
        public object Get(int index, Type type)
        {
            ValidateIndex(index);
            return CoreHelper.FromXMLString(Values[index], type);
        }

        /// <summary>
        /// Sets the specified index to value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="Mirovex.Core.Interface.CoreException"></exception>
        public void Set<T>(int index, T value)
        {
            ValidateIndex(index);
            Values[index] = CoreHelper.ToXMLString(value, false);
        }

        private void ValidateIndex(int index)
        {
            // Negative indexes pass this check and then throw IndexOutOfRangeException from the
            // array access.
            if (Values == null || index >= Values.Length)
            {
                throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, string.Format("Invalid column index {0}", index), ErrorSeverity.Low);
            }
        }
    }
}
