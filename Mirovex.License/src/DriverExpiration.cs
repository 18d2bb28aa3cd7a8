/*
 * Pairs a driver's internal name and display name with an expiration date. It writes only the name
 * and the date as a Driver element built from a given XmlDocument. PODLicKey emits these under its
 * Drivers element and parses them back by the same attribute names. DisplayName is not written, so
 * it comes back empty after that round trip.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Mirovex.License
{
    [Serializable()]
    public sealed class DriverExpiration
    {

        #region private members
        string _displayName;
        string _driverName;
        DateTime _expirationDate;
        #endregion

        #region public members

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string DriverName
        {
            get { return _driverName; }
            set { _driverName = value; }
        }
        
        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; }
        }

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public DriverExpiration()
        {
            _driverName = string.Empty;
            _displayName = string.Empty;
            // MaxValue means no expiration. Written out it becomes 31-Dec-9999, which parses back
            // as midnight of that day rather than the exact MaxValue.
            _expirationDate = DateTime.MaxValue;

        }

        /// <summary>
        /// Full constructor
        /// </summary>
        public DriverExpiration(string displayName, string driverName, DateTime expirationDate)
            : this()
        {
            _displayName = displayName;
            _driverName = driverName;
            _expirationDate = expirationDate;
        }
       
        /// <summary>
        /// GetXML representation of object
        /// </summary>
        public XmlNode ToXML(XmlDocument xmlDoc)
        {
            XmlNode node = xmlDoc.CreateElement("Driver");
            XmlAttribute at = xmlDoc.CreateAttribute("Name");
            // The name is written untrimmed, and PODLicKey trims it when parsing.
            at.InnerText = DriverName;
            node.Attributes.Append(at);

            at = xmlDoc.CreateAttribute("Expiration");
            at.InnerText = ExpirationDate.ToString("dd-MMM-yyyy");
            node.Attributes.Append(at);

            return node;
        }
    }
}
