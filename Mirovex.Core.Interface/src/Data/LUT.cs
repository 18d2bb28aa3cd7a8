/*
 * Base for calibration lookup tables. It holds the table's name, description and lookup mode, and
 * sets the mode to ClipInterpolate by default. Init creates a DataTable named after the table only
 * when one is needed.
 */
using System;
using System.Runtime.Serialization;
using System.Data;

namespace Mirovex.Core.Interface.Data
{
    [Serializable()]
    [DataContract]
    public class LUT : CalibrationParameterBase
    {
        #region Members

        /// <summary>
        /// These are scale factors that turn a double into a fixed-point long. LUT1D multiplies by
        /// SIX_SIGNIFICANT_DIGITS and truncates, so 1.2345678 becomes key 1234567.
        /// </summary>
        internal static long ONE_SIGNIFICANT_DIGIT = 10;
        internal static long TWO_SIGNIFICANT_DIGITS = 100;
        internal static long THREE_SIGNIFICANT_DIGITS = 1000;
        internal static long SIX_SIGNIFICANT_DIGITS = 1000000;
        protected DataTable _tbl = null;   // could be in serialization list, but isn't to decrease network transaction overhead
        #endregion

        #region Construction

        public LUT()
        {
            Use = LUTUse.ClipInterpolate;
            Name = string.Empty;
            Description = " ";
            _tbl = null;
        }
        #endregion

        #region Properties

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("Use")]
        public LUTUse Use { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The table is created only when none exists, so a later Init keeps the existing table and
        /// its rows. The table takes the Name in force at that moment.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (_tbl == null)
                _tbl = new DataTable(Name);
        }

        #endregion
    }
}
