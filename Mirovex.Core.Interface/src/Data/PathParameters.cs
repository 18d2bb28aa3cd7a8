using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// The set of paths available for use that are made up of a sequence of waypoints
    /// </summary>
    [Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PathParameters : DataBase
    {
        /// <summary>
        /// Name of path configuration file.
        /// </summary>
        public const string PATHS_NAME = "paths.cfg";

        /// <summary>
        /// Available paths
        /// </summary>
        [ParentNode("Paths", 11)]                                                              // Group-n-order
        [DataMember]
        [XmlElement("Paths")]
        [Browsable(true)]
        [Description("List of paths available for use")]
        public List<PathDefinition> PathDefinitions { get; set; }

        /// <summary>
        /// Gets the path configuration file name.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override string Filename
        {
            // Fixed per type, so every instance maps to the same file whatever it contains.
            get { return PATHS_NAME; }
        }


        /// <summary>
        /// Instance constructor
        /// </summary>
        public PathParameters()
        {
            // Starting with an empty list lets lookups and verification run on a new instance
            // without null checks.
            this.PathDefinitions = new List<PathDefinition>();
        }


        /// <summary>
        /// Gets pre-defined path definition.
        /// </summary>
        /// <param name="pathName">The unique pre-defined path name.</param>
        /// <returns>Returns the matching path definition with a matching name, or null if not found.</returns>
        public PathDefinition GetPathDefinition(string pathName)
        {
            // Only the first path with a matching Qualifier is returned, so a later path sharing a
            // name is never found here. A null list yields null.
            return this.PathDefinitions?.FirstOrDefault((x) => x.Qualifier == pathName);
        }


        /// <summary>
        /// Gets the list of pre-defined paths that contain all the specified teachpoints.
        /// </summary>
        /// <param name="teachpoints">The teachpoints specified, in no particular order.</param>
        /// <returns>Returns the list of pre-defined paths that contain all the specified teachpoints, in no particular order. This list will be empty
        /// if there are no matching paths defined or none of the specified teachpoints exists in any pre-defined path.</returns>
        public List<PathDefinition> GetPathsWithTeachpoints(params string[] teachpoints)
        {
            // With no teachpoints given, the stored list itself is returned rather than a copy, so
            // a caller that adds or removes items changes this configuration.
            if (teachpoints == null || teachpoints.Length == 0)
            {
                return this.PathDefinitions;
            }

            // Capacity is set to the total path count, the largest result possible.
            var allMatchingPaths = new List<PathDefinition>(this.PathDefinitions.Count);
            // Duplicate names collapse in the set, so asking for "A", "A" gives the same result as
            // asking for "A".
            var teachSet = new HashSet<string>(teachpoints);
            foreach (var path in this.PathDefinitions
                // paths that don't require any teachpoints at all will always be excluded
                .Where((p) => p.Waypoints != null))
            {
                // do not use LINQ Contains here because the order of the teachnames must not matter
                if (teachSet.IsSubsetOf(path.Waypoints.Select((x) => x.TeachpointName)))
                {
                    // The subset test ignores both order and repetition. Waypoints A, B, A match a
                    // request for B, A.
                    allMatchingPaths.Add(path);
                }
            }

            return allMatchingPaths;
        }


        /// <summary>
        /// Verifies that the pre-defined definition exists and is populated with data.
        /// </summary>
        /// <param name="pathName">The pre-defined path name.</param>
        /// <returns>Returns true if there is a pre-defined path name with a definition that is populated with data, or false otherwise.</returns>
        public bool IsPathDefined(string pathName)
        {
            // The nullable comparison turns a null list into false rather than an exception. Only
            // the name is checked; the path's waypoints are not inspected.
            return this.PathDefinitions?.Any((x) => x.Qualifier == pathName) == true;
        }


        /// <summary>
        /// Initialize this object with contained defaults, if necessary
        /// </summary>
        public override void Init()
        {
            // DataContract deserialization does not run the constructor, so the list can be null
            // here. Restoring an empty one keeps later loops from failing.
            if (this.PathDefinitions == null)
            {
                this.PathDefinitions = new List<PathDefinition>();
            }
        }


        /// <summary>
        /// Verifies every path against the available teachpoints and axes.
        /// </summary>
        /// <param name="allParameterData">The list of all available parameter data, containing objects with sibling dependencies.</param>
        /// <returns>Returns the verification flag; a CoreException is thrown if any path is not compatible.</returns>
        public override bool VerifyData(List<object> allParameterData)
        {
            bool valid = true;
            var invalidPathErrorMessages = new List<string>();
            // Empty defaults let the paths still be verified when a sibling type is absent from
            // the list.
            TeachpointParameters teachpoints = new TeachpointParameters();
            AxisParameters axes = new AxisParameters();
            // If the list holds several objects of one type, the last one wins.
            foreach (object prm in allParameterData)
            {
                if (prm is TeachpointParameters)
                {
                    teachpoints = prm as TeachpointParameters;
                }
                else if (prm is AxisParameters)
                {
                    axes = prm as AxisParameters;
                }
            }

            // Every path is checked before anything is thrown, so a single exception reports all
            // incompatible paths.
            foreach (var path in this.PathDefinitions)
            {
                if (!path.Verify(teachpoints, axes))
                {
                    invalidPathErrorMessages.Add(path.GetFormattedErrorString());
                }
            }

            if (invalidPathErrorMessages.Count > 0)
            {
                valid = false;
                var invalidPath = new StringBuilder();
                // ToList forces the lazy Select to run so each message is appended. Messages are
                // joined with no separator.
                invalidPathErrorMessages.Select(errs => invalidPath.Append(errs)).ToList();
                throw new CoreException(ErrorCode.DATA_FORMAT_ERROR,
                        SubsystemCode.CONFIG_SYSTEM,
                        invalidPath.ToString(),
                        ErrorSeverity.Low);
            }
            return valid;
        }
    }
}
