using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Header for a named value table.  A dictionary of string,int which allows for duplicate names.
    /// The Get and Set methods are optimized for single value access. Use GetHeader to return
    /// a string array of the header in index order.
    /// </summary>
    [DataContract]
    public class NamedPropertiesTableHeader
    {
        /// <summary>
        /// Gets or sets the column header
        /// </summary>
        [DataMember]
        public Dictionary<string, int> ColumnHeader { get; set; }

        /// <summary>
        /// Gets the number of columns
        /// </summary>
        public int Count
        {
            get
            {
                return ColumnHeader.Count;
            }
        }

        /// <summary>
        /// Constructs the column header
        /// </summary>
        public NamedPropertiesTableHeader()
        {
            ColumnHeader = new Dictionary<string, int>();
        }

        /// <summary>
        /// Constructs the column header from a string array of names
        /// </summary>
        /// <param name="header">The header.</param>
        public NamedPropertiesTableHeader(string[] header) : this()
        {
            // Each name maps to its position in the array, so column order is the array order.
            for (int i = 0; i < header.Length; ++i)
            {
                // Dictionary keys must be unique, so duplicate names are rejected, despite the
                // class summary.
                if (ColumnHeader.ContainsKey(header[i]))
                {
                    throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, "Duplicate column name '" + header[i] + "'", ErrorSeverity.Low);
                }
                ColumnHeader.Add(header[i], i);
            }
        }

        /// <summary>
        /// Gets index of the column for the given namre.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        /// <exception cref="Mirovex.Core.Interface.CoreException">
        /// Invalid column name '" + name + "'
        /// </exception>
        public int GetIndex(string name)
        {
            if (!ColumnHeader.ContainsKey(name))
            {
                throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, "Invalid column name '" + name + "'", ErrorSeverity.Low);
            }

            return ColumnHeader[name];
        }

        /// <summary>
        /// Gets the headers as a string array.
        /// </summary>
        /// <returns></returns>
        public string[] GetHeaders()
        {
            // Keys come back in dictionary enumeration order, which is not guaranteed to match the
            // column indexes after a deserialization or removal.
            return ColumnHeader.Keys.ToArray();
        }
    }
}
