namespace Mirovex.Core.Interface.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Mirovex.Core.Daq;
    using Mirovex.Core.IScript;
    using Mirovex.Core.Interface.Attributes;
    using System.Xml.Serialization;

    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ParentNode(14)]
    [XmlRoot("Teachpoint"), Serializable()]
    public class Teachpoint
    {
        [DataMember]
        [XmlElement("Name")]
        public string Name { get; set; }

        [DataMember]
        [XmlAttribute("TName")]
        public string TName
        {
            // TName mirrors Name, so XML can supply the name as an attribute or an element.
            get { return Name; }
            set { Name = value; }
        }

        [DataMember]
        [StopDrillDown]
        [XmlElement("AxisLocations")]
        public List<AxisLocation> AxisLocations { get; set; }


        public Teachpoint()
        {
            Name = string.Empty;
            AxisLocations = new List<AxisLocation>();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets a List of all Axis Names for this point
        /// </summary>
        public List<string> GetAxisNames()
        {
            return AxisLocations?.Select(x => x?.AxisName).ToList();
        }

        /// <summary>
        /// Gets the AxisLocation object for the specified Axis ame from this point
        /// </summary>
        public AxisLocation GetAxisLocation(string axisName)
        {
            return AxisLocations?.Find(x => x.AxisName == axisName);
        }

        /// <summary>
        /// Sets the location of the AxisLocation for the given Axis, if it is already in area
        /// If not, it is added
        /// </summary>
        public void SetAxisLocation(string axisName, double location)
        {
            AxisLocation axloc = GetAxisLocation(axisName);
            if (axloc != null)
                axloc.Location = location;
            else
                AxisLocations.Add(new AxisLocation(axisName, location));
        }

        /// <summary>
        /// Gets the double value of the axis with the given name, if it exists in this point
        /// </summary>
        public double GetLocationForAxis(string axisName)
        {
            // NaN means the axis is absent; compare with double.IsNaN, not ==.
            return GetAxisLocation(axisName)?.Location ?? double.NaN;
        }

        /// <summary>
        /// Gets all AxisLocations that are specified by the given list, if they exist
        /// </summary>
        public List<AxisLocation> GetLocationsForAxes(List<string> axes)
        {
            // Never returns null; a null AxisLocations or no matches gives an empty list.
            var retValue = AxisLocations?.Where(x => axes.Any(y => y == x.AxisName))?.ToList();
            if (retValue == null) retValue = new List<AxisLocation>();
            return retValue;
        }

        /// <summary>
        /// Checks if all the points in the given Teachpoint are in tolerance
        /// </summary>
        public bool IsTeachpointInRange(Teachpoint point)
        {
            if (point == null) throw new ArgumentNullException("point");
            return IsPointSetInRange(point.AxisLocations);
        }

        /// <summary>
        /// Checks if all the points in the given list of axis locations are in tolerance at this
        /// teachpoint
        /// </summary>
        public bool IsPointSetInRange(List<AxisLocation> locations)
        {
            bool retValue = false;

            if (locations == null) throw new ArgumentNullException("locations");

            // Axes this point does not define leave the previous result unchanged. An empty list,
            // or a first axis that is unknown, returns false.
            foreach (AxisLocation axLoc in locations)
            {
                AxisLocation teachAxLoc = AxisLocations.Find(loc => loc.AxisName == axLoc.AxisName);
                if (teachAxLoc != null) { retValue = teachAxLoc.IsLocationInRange(axLoc.Location); }
                if (!retValue) { break; }
            }
            return retValue;
        }

        /// <summary>
        /// Determines if the location set is in range for this teachpoint. If it is in range,
        /// this function also returns the vector distance the given points are from this teachpoint
        /// </summary>
        public bool IsPointSetInRange(List<AxisLocation> locations, out double distance)
        {
            bool retValue = false;
            double totalDistanceSum = 0;
            distance = double.NaN;

            if (locations == null) throw new ArgumentNullException("locations");

            foreach (AxisLocation point in locations)
            {
                AxisLocation ax = AxisLocations.Find(x => x.AxisName == point.AxisName);
                // Unknown axes are skipped and add nothing to the distance.
                if (ax == null) { continue; }

                retValue = ax.IsLocationInRange(point.Location);
                if (!retValue) { break; }
                totalDistanceSum += Math.Pow(ax.Location - point.Location, 2);
            }

            // Euclidean distance over the matched axes, e.g. offsets of 3 and 4 give 5; it is
            // still computed when the result is false.
            distance = Math.Sqrt(totalDistanceSum);
            return retValue;
        }

        /// <summary>
        /// Sorts a list of AxisLocations based on their priority
        /// </summary>
        public static List<List<AxisLocation>> SortAxisLocations(List<AxisLocation> locations)
        {
            if (locations == null) throw new ArgumentNullException("locations");
            if (!locations.Any()) throw new ArgumentException("List contains no points", "locations");
            // Groups are returned in ascending priority (0 first), the reverse of ComparePriority,
            // which puts higher priority first.
            return locations.GroupBy(x => x.Priority).OrderBy(x => x.Key).Select(x => x.ToList()).ToList();
        }
    }
}
