/*
 * Represents a license key: machine, serial number, software version, customer, status, creator,
 * dates and per-driver expirations. CreateXMLKey turns these fields into a PODKey XML document.
 * EncryptKey encrypts that XML with Rijndael using a built-in key and IV and frames the Base64
 * result between marker lines, while GenerateKey returns the XML unencrypted. DecryptKey reverses
 * the path: it resets the fields through NewKey, strips the framing, decrypts, and lets
 * ParseXMLKey copy attributes back into the fields. Attribute names are matched case-insensitively
 * on the way in, so the mixed casing written out (keyID, MachineID) still round-trips.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Principal;


namespace Mirovex.License
{
    public sealed class PODLicKey
    {
        #region private members

        /// <summary>
        /// Keeps the XML text from the last EncryptKey call, before encryption.
        /// </summary>
        string _plainTextKey;
        /// <summary>
        /// Holds the framed Base64 ciphertext that EncryptKey returns; it is reset to empty at the
        /// start of each call.
        /// </summary>
        string _encryptedKey;
        /// <summary>
        /// Set only after ParseXMLKey accepts the decrypted text, so a failed DecryptKey leaves the
        /// previous value in place.
        /// </summary>
        string _decryptedKey;
        string _machineID;
        string _serialNumber;

        DateTime _expDate;
        DateTime _createDate;
        string _createBy;
        string _customer;
        string _keyID;
        Status _keyStatus;
        string _swVersion;

        /// <summary>
        /// Init gives this a fresh empty list, but the public setter can swap in another list or
        /// null. CreateXMLKey writes no Drivers element when the list is null or empty.
        /// </summary>
        List<DriverExpiration> _drivers;
        
        #endregion

        #region public members

        /// <summary>
        /// Status is written as its member name and read back with Enum.Parse, which is
        /// case-sensitive. Renaming a member therefore makes keys issued under the old name fail to
        /// decrypt.
        /// </summary>
        public enum Status
        {
            Active,
            Disabled,
        }

        public Status KeyStatus
        {
            get { return _keyStatus; }
            set { _keyStatus = value; }
        }

        /// <summary>
        /// These are the Base64 texts of the Rijndael key and IV, and EncryptKey and DecryptKey
        /// both use them. They must decode to lengths Rijndael accepts, or CreateEncryptor and
        /// CreateDecryptor throw, and the issuing and reading sides must hold identical values.
        /// </summary>
        const string WOW = "<BASE64_AES_KEY_PLACEHOLDER>";
        const string WEE = "<BASE64_AES_IV_PLACEHOLDER>";
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public PODLicKey()
        {
            Init();
        }

        /// <summary>
        /// Resets every field except the three cached key strings to its default. The constructor
        /// and NewKey share it so both start from the same state.
        /// </summary>
        private void Init()
        {
            _machineID = string.Empty;
            _serialNumber = string.Empty;
            _createDate = DateTime.MinValue;
            // 2050 is below CreateXMLKey's year-3000 cutoff, so a default key still gets an
            // expiration attribute.
            _expDate = new DateTime(2050, 12, 31, 0, 0, 0);
            _createBy = string.Empty;
            _customer = string.Empty;
            _keyID = string.Empty;
            _keyStatus = Status.Active;
            _drivers = new List<DriverExpiration>();
            _swVersion = string.Empty;
        }

        /// <summary>
        /// Starts a fresh key: all fields are reset, then stamped with the current Windows account,
        /// today's date at midnight and a new identifier.
        /// </summary>
        public void NewKey()
        {
            Init();

            _createBy = WhoAmI();
            _createDate = DateTime.Today;
            // Format N gives 32 hex digits with no hyphens, uppercased here, for example
            // 3F2504E04F8911D39A0C0305E82C3301.
            _keyID = Guid.NewGuid().ToString("N").ToUpper();
        }
        #endregion

        #region public mbrs

        // SoftwareVersion
        public string SoftwareVersion
        {
            get { return _swVersion; }
            set { _swVersion = value; }
        }

        // MachineID
        public string MachineID
        {
            get { return _machineID; }
            set { _machineID = value; }
        }

        // SerialNumber
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        // Drivers
        public List<DriverExpiration> Drivers
        {
            get { return _drivers; }
            set { _drivers = value; }
        }

        // ExpirationDate
        public DateTime ExpirationDate
        {
            get { return _expDate; }
            set { _expDate = value; }
        }

        // KeyID
        public string KeyID
        {
            get { return _keyID; }
            set { _keyID = value; }
        }

        // CustomerName
        public string Customer
        {
            get { return _customer; }
            set { _customer = value; }
        }

        // CreateBy
        public string CreateBy
        {
            get { return _createBy; }
            set { _createBy = value; }
        }

        // CreateDate
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }
        #endregion

        #region who am i for logging
        /// <summary>
        /// Query username
        /// </summary>
        String WhoAmI()
        {
            string whoAmI = System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
            return whoAmI;
        }
        #endregion


        #region public operations

        /// <summary>
        /// Encrypt key
        /// </summary>
        public string EncryptKey()
        {
            // The XML is built from the current fields, so every property must be set before this
            // call.
            XmlDocument xmlDoc = CreateXMLKey();
            string buffer = xmlDoc.OuterXml;
            _plainTextKey = buffer;
            _encryptedKey = string.Empty;

            if (xmlDoc != null)
            {
                
                EncryptedXml encryptXml = new EncryptedXml(xmlDoc);
                EncryptedData encCriDC = new EncryptedData();
                encCriDC.Type = EncryptedXml.XmlEncElementUrl;
                // CreateXMLKey adds no XML declaration, so this element's OuterXml is the same
                // text as buffer.
                XmlElement elementToEncrypt = xmlDoc.SelectSingleNode("/PODKey") as XmlElement;
                string elementContents = elementToEncrypt.OuterXml;
               
                // ASCIIEncoding writes '?' for any character above 127, so only 7-bit text passes
                // through intact. DecryptKey decodes with the same encoding.
                ASCIIEncoding enc = new ASCIIEncoding();
                // RijndaelManaged defaults to a 128-bit block, CBC mode and PKCS7 padding.
                // DecryptKey relies on the same defaults, so changing any of them here requires
                // the same change there.
                RijndaelManaged rm = new RijndaelManaged();
                byte[] key, toEncrypt;
                byte[] enkey = System.Convert.FromBase64String(WOW);
                byte[] iv = System.Convert.FromBase64String(WEE);

                //Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rm.CreateEncryptor(enkey, iv);

                // Create streams used for encryption.
                MemoryStream msEncrypt = new MemoryStream();
                CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

                toEncrypt = enc.GetBytes(elementContents);
                csEncrypt.Write(toEncrypt, 0, toEncrypt.Length);
                // FlushFinalBlock writes the padded last block, and without it decryption fails.
                // With 16-byte blocks, 100 bytes of XML become 112 bytes of ciphertext.
                csEncrypt.FlushFinalBlock();
                key = msEncrypt.ToArray();
                // Base64 yields four characters per three bytes, so 112 bytes become 152
                // characters, which FormatAppKey then splits into lines.
                _encryptedKey = FormatAppKey(System.Convert.ToBase64String(key));
            }

            return _encryptedKey;
        }

        /// <summary>
        /// Decrypt key, update data members
        /// </summary>
        public string DecryptKey(string encryptedKey)
        {
            // NewKey resets the fields with a new creator, date and ID. Attributes present in the
            // key overwrite these, so one missing from the key, such as keyID, keeps the freshly
            // generated value.
            NewKey();
            
            ASCIIEncoding enc = new ASCIIEncoding();
            RijndaelManaged rm = new RijndaelManaged();
            
            try
            {
                // Declare the byte arrays to hold the encrypted byte stream
                // and the de-crypted bye stream (after MemStream has read it)
                byte[] keyEncrypted, decrypted;
	            byte[] enkey = System.Convert.FromBase64String(WOW);
                byte[] iv = System.Convert.FromBase64String(WEE);

                // This accepts both framed text from EncryptKey and a bare Base64 string.
                string unformattedKey = UnformatAppKey(encryptedKey);
                keyEncrypted = System.Convert.FromBase64String(unformattedKey);
                ICryptoTransform decryptor = rm.CreateDecryptor(enkey, iv);

                // Create the MemStream stream.
                MemoryStream msDecrypt = new MemoryStream(keyEncrypted);
                CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
                // The buffer is sized to the ciphertext, which padding makes at least as long as
                // the plaintext.
                decrypted = new byte[keyEncrypted.Length];

                // Read back the bytes, thus decrypting
                csDecrypt.Read(decrypted, 0, decrypted.Length);
                string buffer = enc.GetString(decrypted);
                // ParseXMLKey fills the fields. A root other than PODKey is accepted silently and
                // leaves the NewKey values.
                ParseXMLKey(buffer);
                _decryptedKey = buffer;
	        }
            catch (Exception)
            {
                // Bad Base64, a wrong key, a padding error or a parse error all surface as this
                // one message, which replaces the inner exception, including ParseXMLKey's more
                // specific one.
                throw new System.Exception("Unable to verify license key");
            }

            return _decryptedKey;
        }

        /// <summary>
        /// Format key
        /// </summary>
        private string FormatAppKey(string key)
        {
            string formattedKey = string.Empty; ;

            // An empty input yields an empty string with no marker lines.
            if (key != string.Empty)
            {	
                StringBuilder sb = new StringBuilder();
                // Both marker lines begin with ten '=' characters, and UnformatAppKey recognises
                // any line starting with seven.
                sb.AppendLine("========== KEY START ==========");

                int cnt = 0;
	            int charCntPerLine = 30;
	            string buffer = string.Empty;
	            bool looping = true;

	            while ( looping )
	            {
		            // Each pass takes 30 characters, or fewer for the last line. For a
		            // 70-character key, cnt goes 0, 30, 60, 70, giving lines of 30, 30 and 10, and
		            // the loop stops once cnt reaches the length.
		            charCntPerLine = Math.Min(key.Length - cnt,charCntPerLine);
		            buffer = key.Substring(cnt,charCntPerLine);
		            cnt += charCntPerLine;
		            sb.AppendLine(buffer);
		            if ( cnt >= key.Length )
		            {
			            looping = false;
			            break;
		            }
	            }
            
                sb.AppendLine("========== KEY  END  ==========");
                formattedKey = sb.ToString();
            }
            return formattedKey;   
        }

        /// <summary>
        /// Reverses FormatAppKey by joining the trimmed lines between the markers into one Base64
        /// string.
        /// </summary>
        private string UnformatAppKey(string key)
        {
            string unformattedKey = string.Empty;
            if (key != string.Empty)
            {	
                StringReader sr = new StringReader(key);
                string keyBuffer = string.Empty;
                keyBuffer = sr.ReadLine();
                // The header is optional: a first line without the marker is kept as key text, so
                // a single bare Base64 line passes through unchanged.
                if (keyBuffer.Trim().StartsWith("======="))
                {
                    // header line so skip
                }
                else
                {
                    unformattedKey += keyBuffer.Trim();
                }
	            bool looping = true;
	            while(looping)
	            {
                   
                   keyBuffer = sr.ReadLine();
                   if (keyBuffer == null)
                       break;

                   // Reading stops at the first marker after the first line, so text after the end
                   // marker is ignored. Blank lines trim to empty and add nothing.
                   if (keyBuffer.Trim().StartsWith("======="))
		            {
			            looping = false;
			            break;
		            }
		            unformattedKey += keyBuffer.Trim();
	            }
                sr.Close();
            }
            return unformattedKey;
        }

        /// <summary>
        /// Returns the same XML that EncryptKey would encrypt, unencrypted, and leaves the cached
        /// key strings untouched.
        /// </summary>
        public string GenerateKey()
        {
            XmlDocument xmlDoc = CreateXMLKey();
            string buffer = xmlDoc.OuterXml;
            return buffer;
        }

        #endregion

        #region private operations


        /// <summary>
        /// Copies the attributes of a PODKey root and its Drivers/Driver children into the fields.
        /// Unknown attributes and elements are skipped, and an empty value leaves the current field
        /// as it is.
        /// </summary>
        private void ParseXMLKey(string buffer)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(buffer);
                XmlNode node = xmlDoc.DocumentElement;

                // load key
                if (node.Name.ToLower() == "PODKey".ToLower())
                {
                    foreach (XmlAttribute at in node.Attributes)
                    {
                        switch (at.Name.ToLower())
                        {
                            case "keyid":
                                if (at.InnerText != string.Empty) _keyID = at.InnerText.Trim();
                                break;
                            case "keystatus":
                                if (at.InnerText != string.Empty) 
                                    _keyStatus = (Status) Enum.Parse(typeof(Status), at.InnerText.Trim());
                                break;
                            case "machineid":
                                if (at.InnerText != string.Empty) _machineID = at.InnerText.Trim();
                                break;
                            case "serialnumber":
                                if (at.InnerText != string.Empty) _serialNumber = at.InnerText.Trim();
                                break;
                            case "version":
                                if (at.InnerText != string.Empty) _swVersion = at.InnerText.Trim();
                                break;
                            case "customer":
                                if (at.InnerText != string.Empty) _customer = at.InnerText.Trim();
                                break;
                            case "expiration":
                                // DateTime.Parse reads the dd-MMM-yyyy text CreateXMLKey writes,
                                // so 31-Dec-2050 becomes midnight on that date.
                                if (at.InnerText != string.Empty) _expDate = DateTime.Parse(at.InnerText.Trim());
                                break;
                            case "createdate":
                                if (at.InnerText != string.Empty) _createDate = DateTime.Parse(at.InnerText.Trim());
                                break;
                            case "createby":
                                if (at.InnerText != string.Empty) _createBy = at.InnerText.Trim();
                                break;
                        }
                    }

                    #region Chil nodes

                    if (node.ChildNodes != null)
                    {
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                           
                            // deal with drivers expiration
                            if (childNode.Name.ToLower() == "drivers")
                            {
                                foreach (XmlNode drvNode in childNode.ChildNodes)
                                {
                                    // Drivers are appended to the existing list, so this relies on
                                    // NewKey having just given an empty one.
                                    DriverExpiration de = new DriverExpiration();
                                    if (drvNode.Name.ToLower() == "driver")
                                    {
                                        foreach (XmlAttribute at in drvNode.Attributes)
                                        {
                                            switch (at.Name.ToLower())
                                            {
                                                case "name":
                                                    if (at.InnerText != string.Empty)
                                                        de.DriverName = at.InnerText.Trim();
                                                    break;
                                                case "expiration":
                                                    if (at.InnerText != string.Empty)
                                                    {
                                                        // A driver without an expiration keeps
                                                        // DateTime.MaxValue, and DisplayName stays empty
                                                        // because the XML does not carry it.
                                                        de.ExpirationDate = DateTime.Parse(at.InnerText.Trim());
                                                    }
                                                    break;
                                            }
                                        }
                                        Drivers.Add(de);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw new System.Exception("Invalid XML License Key : " + ex.Message);
            }
        }

        /// <summary>
        /// Create key
        /// </summary>
        private XmlDocument CreateXMLKey()
        {
            // No XML declaration is added, so OuterXml starts with the PODKey element.
            XmlDocument xmlDoc = new XmlDocument();
            XmlAttribute attrib = null;
            XmlNode parentNode = null;

            parentNode = xmlDoc.CreateElement("PODKey");

            // Only keyID and customer are skipped when blank; the other string fields always
            // appear, even empty, and each must be non-null for Trim.
            if (!string.IsNullOrEmpty(_keyID.Trim()))
            {
                attrib = xmlDoc.CreateAttribute("keyID");
                attrib.InnerText = _keyID.Trim().ToString();
                parentNode.Attributes.Append(attrib);
            }
            attrib = xmlDoc.CreateAttribute("keyStatus");
            attrib.InnerText = _keyStatus.ToString();
            parentNode.Attributes.Append(attrib);
            attrib = xmlDoc.CreateAttribute("MachineID");
            attrib.InnerText = _machineID.Trim().ToString();
            parentNode.Attributes.Append(attrib);
            attrib = xmlDoc.CreateAttribute("serialNumber");
            // Serial number and version are uppercased, so a parsed key can differ in case from
            // the values originally set.
            attrib.InnerText = _serialNumber.Trim().ToUpper();
            parentNode.Attributes.Append(attrib);

            attrib = xmlDoc.CreateAttribute("version");
            attrib.InnerText = _swVersion.Trim().ToUpper();
            parentNode.Attributes.Append(attrib);

            if (!string.IsNullOrEmpty(_customer.Trim()))
            {
                attrib = xmlDoc.CreateAttribute("customer");
                attrib.InnerText = _customer.Trim();
                parentNode.Attributes.Append(attrib);
            }
            // A date in year 3000 or later, such as DateTime.MaxValue, counts as no expiration and
            // is omitted. ParseXMLKey then keeps the 31-Dec-2050 default.
            if (_expDate.Year < 3000)
            {
                attrib = xmlDoc.CreateAttribute("expiration");
                attrib.InnerText = _expDate.ToString("dd-MMM-yyyy");
                parentNode.Attributes.Append(attrib);
            }
            attrib = xmlDoc.CreateAttribute("createBy");
            attrib.InnerText = _createBy.Trim();
            parentNode.Attributes.Append(attrib);

            attrib = xmlDoc.CreateAttribute("createDate");
            // Unless set through NewKey, DecryptKey or the property, this is DateTime.MinValue and
            // is written as 01-Jan-0001.
            attrib.InnerText = _createDate.ToString("dd-MMM-yyyy");
            parentNode.Attributes.Append(attrib);

            // Add driver node
            if (Drivers != null && Drivers.Count > 0)
            {
                XmlNode driversNode = xmlDoc.CreateElement("Drivers");
                foreach (DriverExpiration driver in Drivers)
                {
                    XmlNode driverNode = null;
                    driverNode = driver.ToXML(xmlDoc);
                    if (driverNode != null)
                        driversNode.AppendChild(driverNode);
                }

                // Drivers appears only when there is at least one driver, and it is the sole child
                // element of PODKey.
                parentNode.AppendChild(driversNode);
            }

            xmlDoc.AppendChild(parentNode);

            return xmlDoc;
        }
        #endregion
    }

}
