/*
 * Describes one LED status pattern: which state it shows, a color per LED and how it is displayed.
 * Colors are stored as XMLColor, so they serialize as ARGB integers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.Interface.Attributes;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{

    /// <summary>
    /// Structure to hold parameters of LED
    /// </summary>
    [Serializable]
    [DataContract]
    [ParentNode(46)]
    public class LEDPattern
    {
        /// <summary>
        /// Starts with an empty color list, so PatternColors is never null after construction.
        /// </summary>
        public LEDPattern()
        {
            PatternColors = new List<XMLColor>();
        }

        /// <summary>
        /// Fills numLEDs slots with one shared XMLColor, black by default, so every slot refers to
        /// the same instance. Zero or a negative count leaves the list empty. The mode starts as
        /// Static.
        /// </summary>
        public LEDPattern(PatternType p, int numLEDs) : this()
        {
            XMLColor c = new XMLColor();
            Pattern = p;
            PatternMode = PatternModeType.Static;
            PatternColors.Clear();
            for (int i = 0; i < numLEDs; ++i)
            {
                PatternColors.Add(c);
            }
        }

        [DataMember]
        [ParentNode(47)]
        [Category("LED Pattern")]
        [Description("Idle, Running, Error, Warning...")]
        [XmlAttribute("Pattern")]
        public PatternType Pattern { get; set; }

        [DataMember]
        [ParentNode(46)]
        [Category("LED Pattern")]
        [Description("Color specification for LEDs")]
        [XmlArray("PatternColors")]
        public List<XMLColor> PatternColors { get; set; }

        [DataMember]
        [Category("LED Pattern")]
        [Description("Operation mode of pattern (static, Slow Blinking, Fast Blinking...")]
        [XmlAttribute("PatternMode")]
        public PatternModeType PatternMode { get; set; }
    }



}
