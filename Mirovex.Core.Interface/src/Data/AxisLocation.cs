using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlRoot("AxisLocation"), Serializable()]
    public class AxisLocation
    {
        private double _location;
        private double _positiveTolerance;
        private double _negativeTolerance;
        private int _priority;

        /// <summary>
        /// The name of the axis we are setting the postion for
        /// </summary>
        [DataMember]
        [XmlAttribute("AxisName")]
        public string AxisName { get; set; }

        /// <summary>
        /// The postion we are moving the specified axis
        /// </summary>
        [DataMember]
        [XmlAttribute("Location")]//nm
        public double Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// The postive tolerance of the specified axis. Defaults to 0
        /// </summary>
        [DataMember]
        [XmlAttribute("PositiveTolerance")]//nm
        public double PositiveTolerance
        {
            get { return _positiveTolerance; }
            // Negative tolerances are clamped to 0, so a tolerance is never negative.
            set { _positiveTolerance = (value >= 0) ? value : 0; }
        }

        /// <summary>
        /// The negative tolerance of the specified axis. Defaults to 0
        /// </summary>
        [DataMember]
        [XmlAttribute("NegativeTolerance")]//nm
        public double NegativeTolerance
        {
            get { return _negativeTolerance; }
            set { _negativeTolerance = (value >= 0) ? value : 0; }
        }

        /// <summary>
        /// The priority of moving this axis. Prioritized axes are moved in from high to low order.
        /// If two or more axes have the same priority, they are moved together
        /// </summary>
        [DataMember]
        [XmlAttribute("Priority")]
        public int Priority
        {
            get { return _priority; }
            // Negative priorities are stored as 0.
            set { _priority = (value < 0) ? 0 : value; }
        }

        public AxisLocation()
        {
            AxisName = string.Empty;
            Location = 0;
        }

        public AxisLocation(string axisName, double location)
        {
            Location = location;
            AxisName = axisName;
        }

        public AxisLocation(AxisLocation axisLocation)
        {
            if (axisLocation == null) throw new ArgumentNullException("axisLocation");
            AxisName = axisLocation.AxisName;
            Location = axisLocation.Location;
            Priority = axisLocation.Priority;
            PositiveTolerance = axisLocation.PositiveTolerance;
            NegativeTolerance = axisLocation.NegativeTolerance;
        }

        public override string ToString()
        {
            return AxisName;
        }

        /// <summary>
        /// Checks if the given location is in the range of this axis location, given the
        /// previously set tolerances for this axis location
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public bool IsLocationInRange(double location)
        {
            // The window is asymmetric: with Location 100, NegativeTolerance 2 and
            // PositiveTolerance 5, inputs from 98 to 105 pass.
            return (location >= Location - NegativeTolerance && location <= Location + PositiveTolerance);
        }

        /// <summary>
        /// Checks if the given location is in the range of this axis location, given a tolerance
        /// </summary>
        public bool IsLocationInRange(double location, double tolerance)
        {
            // This overload ignores the stored tolerances and applies one symmetric bound.
            return (Math.Abs(Location - location) <= tolerance);
        }

        /// <summary>
        /// Compares the Priority of the given AxisLocations
        /// </summary>
        public static int ComparePriority(AxisLocation x, AxisLocation y)
        {
            // Null sorts after non-null, and higher priority sorts first.
            if (x == null) return (y == null) ? 0 : -1;
            else if (y == null) return 1;
            else return (x.Priority == y.Priority) ? 0 : (x.Priority < y.Priority) ? 1 : -1;
        }
    }
}
