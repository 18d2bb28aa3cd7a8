/*
 * Holds a one-dimensional calibration table of (X, Y) points and answers lookups according to the
 * Use mode. The public Lut list is the serialized source. Init sorts it by X and rebuilds private
 * lookaside structures from it: a sorted map from fixed-point X to fixed-point Y, an ascending key
 * array, and parallel X and Y lists. Add updates those structures in place and clears the key
 * array, so the next FindY rebuilds everything through Init. FindY clips, interpolates, throws or
 * evaluates a fitted polynomial depending on Use, and ComputeModel fits that polynomial from the
 * current X and Y lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.Data
{
    [Serializable()]
    [DataContract]
    [System.Xml.Serialization.XmlRoot("LUT1D")]
    [KnownType(typeof(LUTItem1D))]
    [System.Xml.Serialization.XmlInclude(typeof(LUTItem1D))]
    [ParentNode(ParentNode.BiomollPosX_DrillDown)]
    public class LUT1D : LUT
    {
        #region Members

        // lookaside list 
        // used to quick find value
        private List<double> _x = null;
        /// <summary>
        /// Parallel to _x, so entry i pairs with _x[i]. Both lists keep duplicate X values. After
        /// Add, both lists hold points in insertion order until Init rebuilds them in sorted order.
        /// </summary>
        private List<double> _y = null;
        /// <summary>
        /// Keyed by X scaled by 1e6 and truncated. Two X values that scale to the same long share
        /// one key, and the later one's Y wins.
        /// </summary>
        private SortedDictionary<long, long> _lut = null;
        /// <summary>
        /// Ascending distinct keys of _lut. Null means the array is stale, and FindY then calls
        /// Init before searching.
        /// </summary>
        private long[] _sortedKeys = null;
        #endregion

        #region Construction

        /// <summary>
        /// Use stays ClipInterpolate as set by the base constructor. The DataTable is not created
        /// until Init or the first Add.
        /// </summary>
        public LUT1D()
        {
            Lut = new List<LUTItem1D>();
            _lut = new SortedDictionary<long, long>();
            _x = new List<double>();
            _y = new List<double>();
            _sortedKeys = null;
            Xname = "FluidHeight";
            Xunits = "um";
            Yname = "Amplitude";
            Yunits = "V";
            PolynomialModel = new Polynomial();
        }

        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region Properties

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("Xname")]
        [System.ComponentModel.Description("Represents the X name.")]
        public string Xname { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("Xunits")]
        [System.ComponentModel.Description("Represents the X units.")]
        public string Xunits { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("Yname")]
        [System.ComponentModel.Description("Represents the  y name.")]
        public string Yname { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("Yunits")]
        [System.ComponentModel.Description("Represents the y units.")]
        public string Yunits { get; set; }

        [Mirovex.Core.Daq.StopDrillDown]
        [DataMember]
        [DefaultValue(null)]
        [DisplayGrid]
        [System.ComponentModel.Description("Look up table values.")]
        public List<LUTItem1D> Lut { get; set; }

        [DataMember]
        [DisplayName("Polynomial")]
        [DefaultValue(null)]
        [Flatten()]
        [System.ComponentModel.Description("Specify the polynomial model.")]
        public Polynomial PolynomialModel { get; set; }
        #endregion

        #region Methods

        public override void Init()
        {
            base.Init();
            if (_tbl != null)
            {
                // Columns are added only to an empty table, so they keep the Xname and Yname in
                // force at the first Init even if those names change later.
                if (_tbl.Columns.Count == 0)
                {
                    _tbl.Columns.Add(new DataColumn(Xname, typeof(double)));
                    _tbl.Columns.Add(new DataColumn(Yname, typeof(double)));
                }
            }
            if (Lut == null)
                Lut = new List<LUTItem1D>();

            if (Lut != null)
            {
                // All three structures are rebuilt from scratch from Lut on each Init, discarding
                // their previous contents.
                _lut = new SortedDictionary<long, long>();
                _x = new List<double>();
                _y = new List<double>();
                // Sorting first makes position i in _x and _y the i-th smallest X. That position
                // is what the Index modes of FindY and FindX read.
                Sort();
                _sortedKeys = new long [Lut.Count];
                int cnt = 0;
                foreach (LUTItem1D item in Lut)
                {
                    // Example: X = 2.5 and Y = 0.75 are stored as key 2500000 and value 750000.
                    long x = (long) (item.X * LUT.SIX_SIGNIFICANT_DIGITS);
                    long y = (long)(item.Y * LUT.SIX_SIGNIFICANT_DIGITS);
                    if (_lut.ContainsKey(x))
                    {
                        _lut[x] = y;
                    }
                    else
                    {
                        _lut.Add(x, y);
                    }
                    _sortedKeys[cnt++] = x;
                    _x.Add(item.X);
                    _y.Add(item.Y);
                }
                // The array filled in the loop can hold repeated keys. It is replaced by the map's
                // keys, which are distinct and ascending, so they match the pairs FindY walks.
                _sortedKeys = _lut.Keys.ToArray();
            }
        }

        /// <summary>
        /// Sort (Ascending) Lut List
        /// </summary>
        private void Sort()
        {
            // OrderBy is a stable sort, so items with equal X keep their relative order, and the
            // last of them sets the map's Y in Init.
            List<LUTItem1D> orderedList = Lut.OrderBy(l => l.X).ToList();
            Lut = orderedList;
            _sortedKeys = null;
        }

        /// <summary>
        /// Add an entry to the LUT
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Add(double x, double y)
        {
            // A null table means Init has not run since construction. Init then builds the map and
            // lists from Lut before this point is added.
            if (_tbl == null)
            {
                Init();
            }

            // This uses the same fixed-point keying as Init. An existing key gets its Y replaced,
            // but _x and _y still gain another entry.
            long x_key = (long)(x * LUT.SIX_SIGNIFICANT_DIGITS);
            long y_value = (long)(y * LUT.SIX_SIGNIFICANT_DIGITS);
            if (_lut.ContainsKey(x_key))
            {
                _lut[x_key] = y_value;
            }
            else
            {
                _lut.Add(x_key, y_value);
            }
            _x.Add(x);
            _y.Add(y);

            // Scale must be common - i.e., uints are 1e-6
            LUTItem1D item = new LUTItem1D(x, y);
            // only add unique entries (serialization can duplicates)
            if (!Lut.Contains(item))
                Lut.Add(item);
            _tbl.LoadDataRow(new object[] { x, y }, LoadOption.Upsert);
            // Clearing the key array makes the next FindY call Init, which re-sorts Lut and
            // rebuilds all lookaside structures, including this point.
            _sortedKeys = null;
        }

        /// <summary>
        /// Find a particular X corresponding to one in the LUT using interpolation of sample points
        /// if necessary.
        /// </summary>
        /// <param name="x">Known x to lookup a y for</param>
        /// <returns>y value corresponding to x</returns>
        public double FindY(double x)
        {
            // Index mode treats x as a position. It truncates x toward zero and clamps it to the
            // list, so x = 2.9 reads _y[2] and x = -3 reads _y[0]. It reads _y as it stands,
            // without the Init rebuild, so points added since the last Init sit at the end in
            // insertion order.
            if (Use == LUTUse.Index)
            {
                int i = (int)x;
                if (i < 0)
                {
                    i = 0;
                }
                else if (i >= _y.Count)
                {
                    i = _y.Count - 1;
                }
                return _y[i];
            }
            else if (Use != LUTUse.Model)
            {
                // x is scaled and truncated like the keys. Matching and bracketing therefore
                // happen in fixed point, while the interpolation calls below receive the unscaled
                // x.
                long x_val = (long)(x * LUT.SIX_SIGNIFICANT_DIGITS);
                long xk_key = 0L;   // doesn't have to be initialized -- will be by loop but formally satisfies compiler
                long xk1_key = 0L;  // doesn't have to be initialized -- will be by loop if _lut.Keys.Count > 1, but leave for now
                long y_val = 0L;
                long y1_val = 0L;

                if (_sortedKeys == null)
                {
                    Init();
                }

                // With a single key the loop does not run and both bracket ends are that point, so
                // the code after the loop decides: ClipInterpolate returns its Y and Interpolate
                // throws. With no keys the bracket values stay 0, so ClipInterpolate returns 0.0.
                if (_lut.Keys.Count == 1)
                {
                    xk_key = _sortedKeys[0];
                    y_val = _lut[xk_key];
                    xk1_key = xk_key;
                    y1_val = y_val;
                }

                // Walks adjacent key pairs in ascending order and returns at the first pair that
                // matches or brackets x. Example: keys 1000000 and 3000000 hold values 2000000 and
                // 6000000. x = 2.0 gives x_val 2000000, which falls between the keys, so
                // LinearInterpolation receives (2.0, 1.0, 3.0, 2.0, 6.0).
                for (int i = 0; i < _lut.Keys.Count - 1; i++)
                {
                    xk_key = _sortedKeys[i];
                    xk1_key = _sortedKeys[i + 1];
                    y_val = _lut[xk_key];
                    y1_val = _lut[xk1_key];
                    // This branch is reachable only for the first pair, because any x at or above
                    // the first key is matched or bracketed before a later pair is tested. Here x
                    // lies below the whole table, and ClipInterpolate returns the first Y.
                    if (x_val < xk_key)
                    {
                        if (Use == LUTUse.Interpolate)
                        {
                            throw new CoreException(ErrorCode.LUT_INTERPOLATION_VALUE_OUT_OF_RANGE,
                                SubsystemCode.CONFIG_SYSTEM, String.Format("LUT1D interpolation value x: {0:0.000} out of range for {1}", x, this.Name), ErrorSeverity.Low);
                        }
                        else if (Use == LUTUse.Discrete)
                        {
                            return Polynomial.DiscreteInterpolation(x,
                                (double)xk_key / LUT.SIX_SIGNIFICANT_DIGITS, (double)xk1_key / LUT.SIX_SIGNIFICANT_DIGITS,
                                (double)y_val / LUT.SIX_SIGNIFICANT_DIGITS, (double)y1_val / LUT.SIX_SIGNIFICANT_DIGITS);
                        }
                        else
                        {
                            return (double)y_val / LUT.SIX_SIGNIFICANT_DIGITS;
                        }
                    }
                    else if (x_val == xk_key)
                    {
                        return (double)y_val / LUT.SIX_SIGNIFICANT_DIGITS;
                    }
                    else if (x_val == xk1_key)
                    {
                        return (double)y1_val / LUT.SIX_SIGNIFICANT_DIGITS;
                    }
                    else if (x_val > xk_key && x_val < xk1_key)
                    {
                        if (Use == LUTUse.Discrete)
                        {
                            return Polynomial.DiscreteInterpolation(x,
                                (double)xk_key / LUT.SIX_SIGNIFICANT_DIGITS, (double)xk1_key / LUT.SIX_SIGNIFICANT_DIGITS,
                                (double)y_val / LUT.SIX_SIGNIFICANT_DIGITS, (double)y1_val / LUT.SIX_SIGNIFICANT_DIGITS);
                        }
                        else
                        {
                            return Polynomial.LinearInterpolation(x,
                                (double)xk_key / LUT.SIX_SIGNIFICANT_DIGITS, (double)xk1_key / LUT.SIX_SIGNIFICANT_DIGITS,
                                (double)y_val / LUT.SIX_SIGNIFICANT_DIGITS, (double)y1_val / LUT.SIX_SIGNIFICANT_DIGITS);
                        }
                    }
                }
                // value must be after last sample point.
                if (Use == LUTUse.Interpolate)
                {
                    throw new CoreException(ErrorCode.LUT_INTERPOLATION_VALUE_OUT_OF_RANGE, 
                        SubsystemCode.CONFIG_SYSTEM, String.Format("LUT1D interpolation value x: {0:0.000} out of range for {1}", x, this.Name), ErrorSeverity.Low);
                }
                else if (Use == LUTUse.ClipInterpolate)
                {
                    // y1_val still holds the last key's value from the loop, so an x beyond the
                    // table is clipped to the final Y.
                    return (double)y1_val / LUT.SIX_SIGNIFICANT_DIGITS;
                }
                else
                {
                    // Modes other than Interpolate and ClipInterpolate hand the last pair of the
                    // loop to DiscreteInterpolation.
                    return Polynomial.DiscreteInterpolation(x,
                        (double)xk_key / LUT.SIX_SIGNIFICANT_DIGITS, (double)xk1_key / LUT.SIX_SIGNIFICANT_DIGITS,
                        (double)y_val / LUT.SIX_SIGNIFICANT_DIGITS, (double)y1_val / LUT.SIX_SIGNIFICANT_DIGITS);
                }
            }
            else
            {
                // use model to compute y value
                return PolynomialModel.F(x);
            }
        }

        /// <summary>
        /// Find a particular X corresponding to one in the LUT using interpolation of sample points
        /// if necessary.
        /// </summary>
        /// <param name="y">Known y to lookup an x for</param>
        /// <returns>x value corresponding to y</returns>
        public double FindX(double y)
        {
            double x = 0.0;
            // Only Index mode is supported. y is truncated and clamped as x is in FindY, and the
            // value at that position in _x is returned; every other mode throws.
            if (Use == LUTUse.Index)
            {
                int i = (int)y;
                if (i < 0)
                {
                    i = 0;
                }
                else if (i >= _x.Count)
                {
                    i = _x.Count - 1;
                }
                x = _x[i];
            }
            else
            {
                throw new Exception(String.Format("{0} is invalid: not implemented", Use.ToString()));
            }
            return x;
        }

        public void ComputeModel(int order, int precision)
        {
            PolynomialModel = new Polynomial();
            PolynomialModel.ComputeCoefficients(order, precision, _x.ToArray(), _y.ToArray());
            // Fits the polynomial to _x and _y as they stand, including duplicates and points
            // added since the last Init. A table in ClipInterpolate switches to Model when
            // HasLowerOrderCoefficients reports true, after which FindY evaluates the polynomial.
            // Other modes keep their setting.
            if (Use == LUTUse.ClipInterpolate && PolynomialModel.HasLowerOrderCoefficients())
            {
                Use = LUTUse.Model;
            }
        }
        #endregion
    }
}
