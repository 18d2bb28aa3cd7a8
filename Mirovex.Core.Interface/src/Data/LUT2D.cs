/*
 * Stores a two-dimensional lookup table of (X, Y) → Z points and answers queries by bracket search
 * with bilinear or discrete interpolation, or through a fitted polynomial surface. The serialized
 * Lut list is the source. Init sorts it and encodes every point into a nested sorted dictionary
 * keyed by X and then Y, with all three values scaled by SIX_SIGNIFICANT_DIGITS and truncated to
 * long. Add keeps that dictionary, the list and the base table in step. FindY reads the dictionary
 * according to Use, FindZ answers the inverse question through a Y/Z-swapped copy held in a static
 * per-name cache, and ComputeModel fits SurfaceModel from the same dictionary.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;

using System.Runtime.Serialization;
using System.ComponentModel;
using Mirovex.Core.Daq;

using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    [XmlInclude(typeof(LUTItem2D))]
    [KnownType(typeof(LUTItem2D))]
    [ParentNode(29)]
    [XmlRoot("LUT2D")]
    public class LUT2D : LUT
    {
        /// <summary>
        /// Outer key is scaled X, inner key is scaled Y, and the value is scaled Z. Both levels are
        /// sorted, and the bracket search in FindY relies on this when it walks keys with ElementAt
        /// in ascending order.
        /// </summary>
        SortedDictionary<long, SortedDictionary<long, long>> _lut;

        /// <summary>
        /// The three name properties become the column names of the base table when Init finds that
        /// table without columns.
        /// </summary>
        [DataMember]
        [XmlAttribute("Xname")]
        [Description("Represents the X name.")]
        public string Xname { get; set; }
        [DataMember]
        [XmlAttribute("Xunits")]
        [Description("Represents the X units.")]
        public string Xunits { get; set; }
        [DataMember]
        [XmlAttribute("Yname")]
        [Description("Represents the  y name.")]
        public string Yname { get; set; }
        [DataMember]
        [XmlAttribute("Yunits")]
        [Description("Represents the y units.")]
        public string Yunits { get; set; }
        [DataMember]
        [XmlAttribute("Zname")]
        [Description("Represents the z name.")]
        public string Zname { get; set; }
        [DataMember]
        [XmlAttribute("Zunits")]
        [Description("Represents the z units.")]
        public string Zunits { get; set; }
        /// <summary>
        /// Serialized point list that Init rebuilds the lookup dictionary from, so edits made
        /// directly to this list take effect only after Init runs.
        /// </summary>
        [StopDrillDown]
        [DataMember]
        [DefaultValue(null)]
        [XmlArray]
        [DisplayGrid]
        [Description("Look up table values.")]
        public List<LUTItem2D> Lut { get; set; }
        /// <summary>
        /// FindY evaluates this only when Use is Model; ComputeModel fills it.
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        [Flatten]
        [Description("Represents the surface model.")]
        public Surface SurfaceModel { get; set; }
        /// <summary>
        /// Shared by every instance and keyed by calibration name, so FindZ calls with the same
        /// name on any table reuse the same transposed copy.
        /// </summary>
        private static Dictionary<string, LUT2D> TransposedLUTCalibrationNameLUT { get; set; }

        /// <summary>
        /// Raw values of every point in insertion order, duplicates included; FindX indexes _x
        /// directly.
        /// </summary>
        private List<double> _x = new List<double>();
        private List<double> _y = new List<double>();
        private List<double> _z = new List<double>();

        public LUT2D()
        {
            Lut = new List<LUTItem2D>();
            _lut = new SortedDictionary<long, SortedDictionary<long, long>>();
            SurfaceModel = new Surface();
            // Every construction, including the one inside CreateTransposedLUT, replaces the
            // shared cache with a new empty dictionary.
            TransposedLUTCalibrationNameLUT = new Dictionary<string, LUT2D>();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// This method initializes the LUT class from the Lut items and populates the lookup arrays.
        /// In addition to this the method also converts the X and Y values to fixed point format.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (_tbl != null)
            {
                // Columns are added only when the base table has none, so running Init again does
                // not add them twice.
                if (_tbl.Columns.Count == 0)
                {
                    _tbl.Columns.Add(new DataColumn(Xname, typeof(double)));
                    _tbl.Columns.Add(new DataColumn(Yname, typeof(double)));
                    _tbl.Columns.Add(new DataColumn(Zname, typeof(double)));
                }
            }

            // DataContractSerializer does not run the constructor or field initializers, so after
            // deserialization the list and lookup collections may be null and are created here on
            // demand.
            if (Lut == null) Lut = new List<LUTItem2D>();
            if (Lut != null)
            {
                // Sorting first makes the encoding loop visit points in X order, then Y order.
                Sort();
                if (_lut == null) _lut = new SortedDictionary<long, SortedDictionary<long, long>>();
                if (_x == null) _x = new List<double>();
                if (_y == null) _y = new List<double>();
                if (_z == null) _z = new List<double>();
                foreach (LUTItem2D l in Lut)
                {
                    // Casting to long truncates toward zero, so values that differ only past the
                    // scaled precision map to the same key. Example: a scaled X of 1234.9 becomes
                    // key 1234.
                    long x1 = (long)(l.X * SIX_SIGNIFICANT_DIGITS);
                    long x2 = (long)(l.Y * SIX_SIGNIFICANT_DIGITS);
                    // Z is scaled like X and Y, since readers divide it by SIX_SIGNIFICANT_DIGITS.
                    long yz = (long)(l.Z * SIX_SIGNIFICANT_DIGITS);
                    SortedDictionary<long, long> d = null;
                    if (_lut.ContainsKey(x1))
                    {
                        d = _lut[x1];
                    }
                    else
                    {
                        d = new SortedDictionary<long, long>();
                        _lut.Add(x1, d);
                    }
                    // A repeated (X, Y) pair keeps the last Z seen, while the raw lists below
                    // still get one entry per item.
                    if (d.ContainsKey(x2)) d[x2] = yz; else d.Add(x2, yz);
                    _lut[x1] = d;
                    _x.Add(l.X);
                    _y.Add(l.Y);
                    _z.Add(l.Z);
                }
            }
        }

        public void Sort()
        {
            // Orders by X, then by Y, and assigns a new list to Lut, so a reference to the old
            // list held elsewhere keeps the old order.
            List<LUTItem2D> Lut2 =
                (Lut.OrderBy(lx => lx.X).ThenBy(ly => ly.Y)).ToList();
            Lut = Lut2;
        }

        /// <summary>
        /// This method adds a point to the look up table.
        /// </summary>
        /// <param name="x1">The first x value</param>
        /// <param name="x2">The second x value</param>
        /// <param name="y">the y value </param>
        public void Add(double x1, double x2, double y)
        {
            // A null base table means Init has not run yet, so the dictionary and table are built
            // before the new point goes in.
            if (_tbl == null)
            {
                Init();
            }

            // Uses the same scaling and truncation as Init, so an added point lands on the same
            // keys a loaded point would.
            long x1l = (long)(x1 * SIX_SIGNIFICANT_DIGITS);
            long x2l = (long)(x2 * SIX_SIGNIFICANT_DIGITS);
            long yl = (long)(y * SIX_SIGNIFICANT_DIGITS);
            SortedDictionary<long, long> d = null;
            if (_lut.ContainsKey(x1l))
            {
                d = _lut[x1l];
            }
            else
            {
                d = new SortedDictionary<long, long>();
                _lut.Add(x1l, d);
            }
            if (d.ContainsKey(x2l)) d[x2l] = yl; else d.Add(x2l, yl);
            _lut[x1l] = d;
            _x.Add(x1);
            _y.Add(x2);
            _z.Add(y);
            // The point is appended without re-sorting Lut; FindY reads the dictionary, so its
            // answers do not depend on list order.
            Lut.Add(new LUTItem2D(x1, x2, y));
            // Upsert adds the row, or updates the existing row when the table has a primary key
            // that matches.
            _tbl.LoadDataRow(new object[] { x1, x2, y }, System.Data.LoadOption.Upsert);
        }

        /// <summary>
        /// The method recvalculates the z value and repopulates it in the class variable.
        /// </summary>
        private double[,] RepopulateZ()
        {
            // Builds a grid with one row per X key and one column per Y key of that row, holding
            // raw scaled Z values. The array is sized from the raw point counts, so cells beyond
            // the dictionary's keys stay zero.
            double[,] z = new double[_x.Count, _y.Count];
            int xIndex = 0;
            int yIndex = 0;
            foreach (long x1 in _lut.Keys)
            {
                SortedDictionary<long, long> d = _lut[x1];
                yIndex = 0;
                foreach (long x2 in d.Keys)
                {
                    z[xIndex, yIndex] = d[x2];
                    yIndex++;
                }
                xIndex++;
            }
            return z;
        }

        /// <summary>
        /// This method performs the bilinear interpolation to determine the y value.
        /// </summary>
        /// <param name="x1">The first x value</param>
        /// <param name="x2">The second x value</param>
        /// <returns>The y value</returns>
        public double FindY(double x1, double x2)
        {
            double returnValue = 0;
            // Model mode skips the table and evaluates SurfaceModel instead.
            if (Use != LUTUse.Model)
            {
                long x1l = (long)(x1 * SIX_SIGNIFICANT_DIGITS);
                long x2l = (long)(x2 * SIX_SIGNIFICANT_DIGITS);
                long q11x = 0;
                long q21x = 0;
                long q12x = 0;
                long q22x = 0;
                long q11y = 0;
                long q12y = 0;
                long q21y = 0;
                long q22y = 0;
                long q11z = 0;
                long q21z = 0;

                // The outer loop walks adjacent pairs of X keys. With a single key it runs once
                // and uses that key as both ends of the bracket. With no keys it runs zero times,
                // and every corner stays zero.
                int count = _lut.Keys.Count - 1;
                if (_lut.Keys.Count == 1)
                {
                    count = 1;
                }
                for (int i = 0; i < count; i++)
                {
                    q11x = _lut.Keys.ElementAt(i);
                    if (_lut.Keys.Count == 1)
                    {
                        q21x = q11x;
                    }
                    else
                    {
                        q21x = _lut.Keys.ElementAt(i + 1);
                    }
                    bool found = false;
                    // A pair is chosen when x1 is below the first key, above the last key, equal
                    // to either end (the pair then collapses to that key), or strictly between the
                    // two keys. Example with X keys 10, 20 and 30 in scaled units: 25 picks 20 and
                    // 30; 20 picks 20 and 20; 35 picks 20 and 30 as the last pair; 5 picks 10 and
                    // 20.
                    if ((i == 0) && (x1l < q11x))
                    {
                        found = true;
                    }
                    else if ((i == _lut.Keys.Count - 2) && (x1l > q21x))
                    {
                        found = true;
                    }
                    else if (q11x == x1l)
                    {
                        q21x = q11x;
                        found = true;
                    }
                    else if (q21x == x1l)
                    {
                        q11x = q21x;
                        found = true;
                    }
                    else if ((q11x < x1l) && (x1l < q21x))
                    {
                        found = true;
                    }
                    if (found)
                    {
                        // Within the lower X row, the same rule picks the pair of Y keys around
                        // x2: the first pair when x2 is below range, the last pair when it is
                        // above, otherwise the pair that holds x2 inclusively. Their Z values are
                        // stored as q12x and q22x. A row with fewer than two Y keys skips the loop
                        // and leaves those values at zero.
                        SortedDictionary<long, long> yLUT = _lut[q11x];
                        for (int j = 0; j < yLUT.Keys.Count - 1; j++)
                        {
                            q11y = yLUT.Keys.ElementAt(j);
                            q12y = yLUT.Keys.ElementAt(j + 1);
                            if ((j == 0) && (x2l < q11y))
                            {
                                q12x = yLUT[q11y];
                                q22x = yLUT[q12y];
                                break;
                            }
                            else if ((j == yLUT.Keys.Count - 2) && (x2l > q12y))
                            {
                                q12x = yLUT[q11y];
                                q22x = yLUT[q12y];
                                break;
                            }
                            else if ((q11y <= x2l) && (x2l <= q12y))
                            {
                                q12x = yLUT[q11y];
                                q22x = yLUT[q12y];
                                break;
                            }
                            else if (q11y == x2l)
                            {
                                return (double)yLUT[q11y] / SIX_SIGNIFICANT_DIGITS;
                            }
                            else if (q12y == x2l)
                            {
                                return (double)yLUT[q12y] / SIX_SIGNIFICANT_DIGITS;
                            }
                        }
                        // The upper X row is searched the same way, giving its own Y pair in q21y
                        // and q22y and its Z values in q11z and q21z, so the two rows may have
                        // different Y keys.
                        SortedDictionary<long, long> yLUT1 = _lut[q21x];
                        for (int j = 0; j < yLUT1.Keys.Count - 1; j++)
                        {
                            q21y = yLUT1.Keys.ElementAt(j);
                            q22y = yLUT1.Keys.ElementAt(j + 1);
                            if ((j == 0) && (x2l < q21y))
                            {
                                q11z = yLUT1[q21y];
                                q21z = yLUT1[q22y];
                                break;
                            }
                            else if ((j == yLUT1.Keys.Count - 2) && (x2l > q22y))
                            {
                                q11z = yLUT1[q21y];
                                q21z = yLUT1[q22y];
                                break;
                            }
                            else if ((q21y <= x2l) && (x2l <= q22y))
                            {
                                q11z = yLUT1[q21y];
                                q21z = yLUT1[q22y];
                                break;

                            }
                            else if (q21y == x2l)
                            {
                                return (double)yLUT1[q21y] / SIX_SIGNIFICANT_DIGITS;
                            }
                            else if (q22y == x2l)
                            {
                                return (double)yLUT1[q22y] / SIX_SIGNIFICANT_DIGITS;
                            }
                        }
                        // Only the first matching X pair is used.
                        break;
                    }
                }

                if (Use == LUTUse.Interpolate)
                {
                    // Interpolate rejects extrapolation: x1 must lie within the chosen X pair and
                    // x2 within the lower row's Y pair. Otherwise a low-severity CoreException is
                    // thrown.
                    if (x1l < q11x || x1l > q21x)
                    {
                        throw new CoreException(ErrorCode.LUT_INTERPOLATION_VALUE_OUT_OF_RANGE, SubsystemCode.CONFIG_SYSTEM, String.Format("LUT2D interpolation value x1: {0:0.000} out of range for {1}", x1, Name), ErrorSeverity.Low);
                    }
                    if (x2l < q11y || x2l > q12y)
                    {
                        throw new CoreException(ErrorCode.LUT_INTERPOLATION_VALUE_OUT_OF_RANGE, SubsystemCode.CONFIG_SYSTEM, String.Format("LUT2D interpolation value x2: {0:0.000} out of range for {1}", x2, Name), ErrorSeverity.Low);
                    }
                    // Every key and corner value is divided back from fixed point before the call,
                    // while the original unscaled x1 and x2 are passed as given.
                    returnValue = Surface.BilinearInterpolation(x1, x2, (double)q11x / SIX_SIGNIFICANT_DIGITS, (double)q21x / SIX_SIGNIFICANT_DIGITS, (double)q11y / SIX_SIGNIFICANT_DIGITS, (double)q12y / SIX_SIGNIFICANT_DIGITS, (double)q21y / SIX_SIGNIFICANT_DIGITS, (double)q22y / SIX_SIGNIFICANT_DIGITS, (double)q12x / SIX_SIGNIFICANT_DIGITS, (double)q22x / SIX_SIGNIFICANT_DIGITS, (double)q11z / SIX_SIGNIFICANT_DIGITS, (double)q21z / SIX_SIGNIFICANT_DIGITS);
                }
                else if (Use == LUTUse.Discrete)
                {
                    returnValue = Surface.DiscreteInterpolation(x1, x2, (double)q11x / SIX_SIGNIFICANT_DIGITS, (double)q21x / SIX_SIGNIFICANT_DIGITS, (double)q11y / SIX_SIGNIFICANT_DIGITS, (double)q12y / SIX_SIGNIFICANT_DIGITS, (double)q21y / SIX_SIGNIFICANT_DIGITS, (double)q22y / SIX_SIGNIFICANT_DIGITS, (double)q12x / SIX_SIGNIFICANT_DIGITS, (double)q22x / SIX_SIGNIFICANT_DIGITS, (double)q11z / SIX_SIGNIFICANT_DIGITS, (double)q21z / SIX_SIGNIFICANT_DIGITS);
                }
                else
                {
                    // Any other Use clamps the inputs to the chosen bracket before interpolating,
                    // so a point past the edge returns the edge value. Example: with X keys 10, 20
                    // and 30 and x1 at 35, the search selects 20 and 30 and x1 is clamped to 30.
                    if (x1l < q11x)
                    {
                        x1l = q11x;
                    }
                    if (x2l < q11y)
                    {
                        x2l = q11y;
                    }
                    if (x1l > q21x)
                    {
                        x1l = q21x;
                    }
                    if (x2l > q12y)
                    {
                        x2l = q12y;
                    }
                    returnValue = Surface.BilinearInterpolation((double)x1l / SIX_SIGNIFICANT_DIGITS, (double)x2l / SIX_SIGNIFICANT_DIGITS, (double)q11x / SIX_SIGNIFICANT_DIGITS, (double)q21x / SIX_SIGNIFICANT_DIGITS, (double)q11y / SIX_SIGNIFICANT_DIGITS, (double)q12y / SIX_SIGNIFICANT_DIGITS, (double)q21y / SIX_SIGNIFICANT_DIGITS, (double)q22y / SIX_SIGNIFICANT_DIGITS, (double)q12x / SIX_SIGNIFICANT_DIGITS, (double)q22x / SIX_SIGNIFICANT_DIGITS, (double)q11z / SIX_SIGNIFICANT_DIGITS, (double)q21z / SIX_SIGNIFICANT_DIGITS);
                }
            }
            else
            {
                returnValue = SurfaceModel.F(x1, x2);
            }
            return returnValue;
        }

        public double FindZ(string calibrationName, double x1, double x2)
        {
            double y = 0;
            LUT2D transposedLUT = null;
            // ClearTransposedTables leaves the cache null, so it is recreated here on first use.
            if (TransposedLUTCalibrationNameLUT == null)
            {
                TransposedLUTCalibrationNameLUT = new Dictionary<string,LUT2D>();
            }
            // A null or empty name never hits the cache and is never stored, so every such call
            // builds a fresh transposed table.
            if (!String.IsNullOrEmpty(calibrationName) && TransposedLUTCalibrationNameLUT.ContainsKey(calibrationName))
            {
                transposedLUT = TransposedLUTCalibrationNameLUT[calibrationName];
            }
            else
            {
                transposedLUT = CreateTransposedLUT();
                if (!String.IsNullOrEmpty(calibrationName))
                {
                    TransposedLUTCalibrationNameLUT.Add(calibrationName, transposedLUT);
                }
            }
            // The transposed table is keyed by X and the original Z, so this returns the original
            // Y for the given X and Z.
            y = transposedLUT.FindY(x1, x2);
            return y;
        }

        public double FindX(double y, double z, int index = -1)
        {
            double x = 0;
            // Only Index mode is supported. It returns the raw X of the point at index in
            // insertion order, clamping the index into range. Example: with 5 points, -3 reads
            // point 0 and 7 reads point 4. With no points, the list access throws.
            if (Use == LUTUse.Index)
            {
                if (index < 0)
                {
                    index = 0;
                }
                else if (index >= _x.Count)
                {
                    index = _x.Count - 1;
                }
                x = _x[index];
            }
            else
            {
                throw new Exception(String.Format("{0} is invalid: not implemented", Use.ToString()));
            }
            return x;
        }

        /// <summary>
        /// Drops every cached transposed table; FindZ rebuilds tables on demand.
        /// </summary>
        public static void ClearTransposedTables()
        {
            TransposedLUTCalibrationNameLUT = null;
        }

        public LUT2D CreateTransposedLUT()
        {
            // The copy swaps each point's Y and Z, so its keys are X and the original Z and its
            // value is the original Y; Init then builds its dictionary.
            LUT2D transposedLUT = new LUT2D();
            foreach (LUTItem2D l in Lut)
            {
                transposedLUT.Lut.Add(new LUTItem2D(l.X, l.Z, l.Y));
            }
            transposedLUT.Init();
            return transposedLUT;
        }

        /// <summary>
        /// This method computes the model coefficients of the surface.
        /// </summary>
        /// <param name="order">The polynomial order of the function</param>
        /// <param name="precision">The precision of the expected convergence</param>
        public void ComputeModel(int order, int precision)
        {
            // Decodes the dictionary back to doubles, grouping the sorted Y keys and their Z
            // values under each X, and hands that map to the surface fit.
            SurfaceModel = new Surface();
            double[] x1 = new double[_lut.Keys.Count];
            int x1Index = 0;
            Dictionary<double, Tuple<double[], double[]>> dict = new Dictionary<double,Tuple<double[],double[]>>();
            foreach (long l1 in _lut.Keys)
            {
                double x1out = (double)l1 / SIX_SIGNIFICANT_DIGITS;
                x1[x1Index] = x1out;
                SortedDictionary<long, long> n = _lut[l1];
                double[] x2 = new double[n.Keys.Count];
                double[] yz = new double[n.Keys.Count];
                int x2Index = 0;
                foreach (long l2 in n.Keys)
                {
                    double x2out = (double)l2 / SIX_SIGNIFICANT_DIGITS;
                    double yzout = (double)n[l2] / SIX_SIGNIFICANT_DIGITS;
                    x2[x2Index] = x2out;
                    yz[x2Index] = yzout;
                    x2Index++;
                }
                Tuple<double[], double[]> t = new Tuple<double[], double[]>(x2, yz);
                dict.Add(x1out, t);
                x1Index++;
            }
            SurfaceModel.ComputeCoefficients(order, precision, dict);
            // A table whose Use is Unknown switches to Model once the fit reports lower-order
            // coefficients. After that, FindY evaluates the surface instead of the table.
            if (Use == LUTUse.Unknown && SurfaceModel.HasLowerOrderCoefficients())
            {
                Use = LUTUse.Model;
            }
        }
    }
}
