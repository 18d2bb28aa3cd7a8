/*
 * Holds the named teachpoints kept in one configuration file, with lookup by name, replace-or-add,
 * and validation against the axis definitions. VerifyData gathers every Axis from the
 * AxisParameters objects in the supplied data, checks each teachpoint location against them, and
 * raises one CoreException listing every problem. Init creates Points when it is null;
 * SetTeachpoint and VerifyData use Points directly and need it to be non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Mirovex.Core.Daq;
using Mirovex.Core.IScript;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ZippedData]
    [XmlRoot("TeachpointParameters"), Serializable()]
    public class TeachpointParameters : DataBase
    {
        public const string TEACHPOINT_PARAMETERS_NAME = "TeachpointParameters.cfg";

        // Subnode
        [DataMember]
        [ParentNode("Teachpoints", 13)]
        [XmlElement("Teachpoint")]
        public List<Teachpoint> Points { get; set; }

        [Browsable(false), XmlIgnore()]
        public override string Filename//Must return a static string
        {
            get
            {
                return (TEACHPOINT_PARAMETERS_NAME);
            }
        }

        #region Constructors
        public TeachpointParameters() : base()
        {
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// This will return a reference to the Teachpoint (if found) and NOT a clone
        /// </summary>
        public Teachpoint GetTeachpoint(string tpName)
        {
            if (string.IsNullOrEmpty(tpName)) throw new ArgumentNullException("tpName");
            // Returns the first teachpoint with exactly that name, or null when none matches or
            // Points is null; null entries are skipped.
            return Points?.Find(x => x?.Name == tpName);
        }

        public void SetTeachpoint(Teachpoint tp)
        {
            // tp.Name must be non-empty, because GetTeachpoint throws otherwise.
            Teachpoint point = GetTeachpoint(tp.Name);
            if (point == null)
            {
                // add
                Points.Add(tp);
            }
            else
            {
                // remove and add
                Points.RemoveAll(tp1 => tp1.Name == tp.Name);
                // An existing entry is not replaced in place: every entry with that name is
                // removed and tp is appended, so the point moves to the end of the list.
                Points.Add(tp);
            }
        }

        public bool Exists(string name)
        {
            // False when Points is null.
            return (Points?.Exists(x => x?.Name == name) ?? false);
        }
        #endregion Public Methods

        #region Base Class Functions
        public override void Init()
        {
            if (Points == null)
            {
                Points = new List<Teachpoint>();
            }
        }

        /// <summary>
        /// Verifies that every teachpoint refers to a known axis and lies within its travel
        /// </summary>
        public override bool VerifyData(List<object> allParameterData)
        {
            // Stays false unless at least one location passes while no error has been recorded, so
            // data with no teachpoints or no axis locations returns false without throwing.
            bool valid = false;

            // make list of every IAxis
            List<Axis> axes = new List<Axis>();
            List<string> errors = new List<string>();
            foreach (object data in allParameterData)
            {
                // Axes from every AxisParameters entry are pooled together; other entries are
                // ignored.
                if (data is AxisParameters)
                {
                    foreach (Axis ax in (data as AxisParameters).Axes) { axes.Add(ax); }
                }
            }

            // Check every Teachpoint 
            foreach (Teachpoint point in Points)
            {
                if (point.AxisLocations != null)
                {
                    foreach (AxisLocation loc in point.AxisLocations)
                    {
                        // Find IAxis
                        Axis axis = axes.Find(x => x.Name == loc.AxisName);
                        // Checks run in order: the axis name first, matched exactly, then the
                        // bounds. A Location at or below -1 or above MaximumTravel fails, so with
                        // MaximumTravel 300, -1 and 300.5 fail while -0.5 and 300 pass.
                        if (axis == null)
                        {
                            valid = false;
                            errors.Add(string.Format("Error in Teachpoint [{0}]: Invalid Axis Name [{1}]\n", point.Name, loc.AxisName));
                        }
                        else if (loc.Location <= -1 || loc.Location > axis.MaximumTravel)
                        {
                            valid = false;
                            errors.Add(string.Format("Error in Teachpoint [{0}]: Location [{1}] of Axis [{2}] is out of bounds [0..{3}]\n",
                                                        point.Name,
                                                        loc.Location,
                                                        loc.AxisName,
                                                        axis.MaximumTravel));
                        }
                        else if (errors.Count == 0)
                        {
                            // Set only while no error has been recorded; once one is recorded the
                            // method throws anyway.
                            valid = true;
                        }
                    }
                }
            }
            if (errors.Count > 0)
            {
                // Combine error text into a single string
                StringBuilder sb = new StringBuilder();
                foreach (string message in errors)
                {
                    sb.Append(message);
                }

                // All messages, each ending in a newline, go into one exception, so the caller
                // sees every bad location at once.
                throw new CoreException(ErrorCode.INVALID_TEACHOPOINT, SubsystemCode.GENERAL, sb.ToString(), ErrorSeverity.Low);
            }
            return (valid);
        }
        #endregion Base Class Functions
    }
}
