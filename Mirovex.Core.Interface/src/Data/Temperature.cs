using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable()]
    [DataContract]
    public class Temperature
    {
        #region Construction

        /// <summary>
        /// Null constructor for serialization
        /// </summary>
        public Temperature()
        {
            Name = string.Empty;
            // NaN marks a temperature that has not been read. Time is left at the DateTime default
            // here.
            DegreesC = double.NaN;
        }

        /// <summary>
        /// Create a temperature
        /// </summary>
        /// <param name="name">Name of test point where temperature was acquired</param>
        /// <param name="temp">Temperature in degrees Celsius</param>
        public Temperature(string name, double temp)
        {
            Name = name;
            DegreesC = temp;
            // Time is stamped from the local clock when the reading is made, not when it is
            // serialized.
            Time = System.DateTime.Now;
        }
        #endregion

        #region Properties
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public System.DateTime Time
        {
            get;
            set;
        }

        [DataMember]
        public double DegreesC
        {
            get;
            set;
        }
        #endregion
    }
}
