/*
 * Holds an application code, user level, instrument serial number and expiration date, and renders
 * them as an AppKey element created from a caller's XmlDocument. The returned node is not attached
 * to the document; the caller appends it.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Mirovex.License
{
    [Serializable()]
    public sealed class UserAppInstrument
    {

        #region private members

        string _applicationName;
        int _level;
        DateTime _expDate;
        string _serialNumber;
        #endregion

        #region public memebers

        /// <summary>
        /// Managed application name
        /// </summary>
        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value;}
        }

        /// <summary>
        /// Application user level
        /// </summary>
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Expiration date
        /// </summary>
        public DateTime ExpirationDate
        {
            get { return _expDate; }
            set { _expDate = value; }
        }

        /// <summary>
        /// Instrument ID
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        #endregion

        public UserAppInstrument()
        {
            _level = 0;
            _applicationName = string.Empty;
            _serialNumber = string.Empty;
            // The default expiration is midnight, 31 Dec 2050, when no date is given.
            _expDate = new DateTime(2050, 12, 31, 0, 0, 0);
        }

        public UserAppInstrument(string applicationName, int level, string serialNumber, DateTime expirationDate)
            : this()
        {
            // The full constructor overwrites every default from this(). A null application name
            // or serial number passed here therefore makes ToXML throw on Trim or ToString.
            _level = level;
            _applicationName = applicationName;
            _serialNumber = serialNumber;
            _expDate = expirationDate;
        }

      
        /// <summary>
        /// GetXML representation of object
        /// </summary>
        public XmlNode ToXML(XmlDocument xmlDoc)
        {
            XmlNode node = xmlDoc.CreateElement("AppKey");
            XmlAttribute at = xmlDoc.CreateAttribute("AppCode");
            // The value is stored as ApplicationName but written, trimmed, under the attribute
            // name AppCode.
            at.InnerText = ApplicationName.Trim();
            node.Attributes.Append(at);
            // Unlike AppUser, this always writes the level, even when it is 0.
            at = xmlDoc.CreateAttribute("level");
            at.InnerText = Level.ToString();
            node.Attributes.Append(at);
            
            at = xmlDoc.CreateAttribute("serialNumber");
            // The serial number is written untrimmed and in the case it was given.
            at.InnerText = SerialNumber.ToString();
            node.Attributes.Append(at);

            at = xmlDoc.CreateAttribute("expiration");
            // The default date is written as 31-Dec-2050, with the month abbreviation from the
            // current culture.
            at.InnerText = ExpirationDate.ToString("dd-MMM-yyyy");
            node.Attributes.Append(at);

            return node;
        }
    }
}
