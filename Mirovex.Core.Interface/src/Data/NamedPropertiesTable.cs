using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Named value table that stores values in a header plus row structure. It is useful to display tabluar
    /// data in remote consoles or for creating CSV files.
    /// </summary>
    [DataContract]
    public class NamedPropertiesTable
    {
        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        [DataMember]
        public NamedPropertiesTableHeader Columns { get; set; }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>
        /// The rows.
        /// </value>
        [DataMember]
        public List<NamedPropertiesRow> Rows { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPropertiesTable"/> class.
        /// The header and rows are created.  The header is empty and the rows are empty.
        /// </summary>
        public NamedPropertiesTable()
        {
            // Rows and header are never null after construction, so Get, Set and ToCsv can use
            // them directly.
            Columns = new NamedPropertiesTableHeader();
            Rows = new List<NamedPropertiesRow>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPropertiesTable"/> class.
        /// The header is set to the given names.  The rows are empty.
        /// </summary>
        /// <param name="header">The header.</param>
        public NamedPropertiesTable(string[] header) : this()
        {
            // Replaces the empty header created by the chained constructor; duplicate names throw
            // here.
            Columns = new NamedPropertiesTableHeader(header);
        }

        /// <summary>
        /// Gets with the specified name in the given row as type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// Value of the named cell at the given row.
        /// </returns>
        public T Get<T>(int rowIndex, string name)
        {
            // The column name is resolved before the row index is checked, so an unknown name is
            // reported first.
            int index = Columns.GetIndex(name);
            ValidateIndex(rowIndex);
            return Rows[rowIndex].Get<T>(index);
        }

        /// <summary>
        /// Sets with the specified name in the given row to the value.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void Set<T>(int rowIndex, string name, T value)
        {
            int index = Columns.GetIndex(name);
            ValidateIndex(rowIndex);
            Rows[rowIndex].Set(index, value);
        }

        private void ValidateIndex(int rowIndex)
        {
            // Negative row indexes pass this check and fail at the list access with
            // ArgumentOutOfRangeException.
            if (Rows == null || rowIndex >= Rows.Count)
            {
                throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.GENERAL, string.Format("Invalid row index {0}", rowIndex), ErrorSeverity.Low);
            }
        }

        /// <summary>
        /// Exports the header as the first row followed by the rest of the rows in CSV format. The CSV format
        /// only has a carriage return/line feed delimiter between rows, so any embedded carriage return/line feeds
        /// (occuring when the values are converted to XML) are stripped out.
        /// </summary>
        /// <returns></returns>
        public string ToCsv()
        {
            string csv = "";
            string delimiter = "";
            Dictionary<int, string> header = new Dictionary<int, string>();
            // Inverts name to index so columns are written in index order; a repeated index keeps
            // the first name seen.
            foreach (var pair in Columns.ColumnHeader)
            {
                if (!header.ContainsKey(pair.Value))
                {
                    header.Add(pair.Value, pair.Key);
                }
            }
            // Gaps in the index range produce an empty header cell, e.g. indexes 0 and 2 give
            // "A,,C"; header.Count then undercounts, though.
            for (int j = 0; j < header.Count; ++j)
            {
                csv = csv + delimiter;
                if (header.ContainsKey(j))
                {
                    csv = csv + header[j];
                }
                delimiter = ",";
            }
            for (int i = 0; i < Rows.Count; ++i)
            {
                // Each row starts on a new line; within it cells are comma separated.
                delimiter = System.Environment.NewLine;
                for (int j = 0; j < header.Count; ++j)
                {
                    // Values are written unquoted, so commas inside a value shift later columns; a
                    // null value or a row shorter than the header throws.
                    csv = csv + delimiter + Rows[i].Values[j].Replace(System.Environment.NewLine, "");
                    delimiter = ",";
                }
            }
            // The output always ends with a newline, even for a table with no rows.
            return csv + System.Environment.NewLine;
        }
    }
}
