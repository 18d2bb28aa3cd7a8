/*
 * Holds one application user's name, password, numeric level and expiration date, and writes them
 * as an AppUser element built from a caller-supplied XmlDocument. The returned element is created
 * by that document but not attached to it, so the caller appends it where it belongs.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Mirovex.License
{
    [Serializable()]
    public sealed class AppUser
    {

        #region private members

        string _user;
        string _pwd;
        int _level;
        /// <summary>
        /// The parameterless constructor sets this to midnight, 31 Dec 2050, when no date is given.
        /// </summary>
        DateTime _expDate;

        #endregion

        #region public members

        /// <summary>
        /// User name
        /// </summary>
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }
        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; }
        }

        /// <summary>
        /// User Level
        /// </summary>
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Expiration date for the user
        /// </summary>
        public DateTime ExpirationDate
        {
            get { return _expDate; }
            set { _expDate = value; }
        }

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public AppUser()
        {
            _level = 0;
            _user = string.Empty;
            _pwd = string.Empty;
            _expDate = new DateTime(2050, 12, 31, 0, 0, 0);
        }

        /// <summary>
        /// Full constructor
        /// </summary>
        public AppUser(string usr, string pwd, int lvl, DateTime expirationDate) : this()
        {
            // The full constructor overwrites every default set by this(). A null name or password
            // passed here therefore makes ToXML throw when it trims them.
            _user = usr;
            _pwd = pwd;
            _level = lvl;
            _expDate = expirationDate;
        }

        /// <summary>
        /// GetXML representation of object
        /// </summary>
        public XmlNode ToXML(XmlDocument xmlDoc)
        {
            XmlNode node = xmlDoc.CreateElement("AppUser");
            XmlAttribute at = xmlDoc.CreateAttribute("user");
            at.InnerText = User.Trim();
            node.Attributes.Append(at);
            at = xmlDoc.CreateAttribute("password");
            at.InnerText = Password.Trim();
            node.Attributes.Append(at);
            // A level of 0 (the default) or below writes no level attribute at all.
            if (Level > 0)
            {
                at = xmlDoc.CreateAttribute("level");
                at.InnerText = Level.ToString();
                node.Attributes.Append(at);
            }

            at = xmlDoc.CreateAttribute("expiration");
            // The default date is written as 31-Dec-2050, and the month abbreviation follows the
            // current culture.
            at.InnerText = ExpirationDate.ToString("dd-MMM-yyyy");
            node.Attributes.Append(at);

            return node;
        }
    }
}
