/*
 * Checks the license types from the outside. A PODLicKey's fields appear in the XML that
 * GenerateKey returns, and DecryptKey refuses a framed key text with a plain Exception. AppUser,
 * DriverExpiration and UserAppInstrument each write their fields as attributes of one XML element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Mirovex.License;
using Xunit;

namespace Mirovex.Tests
{
    public class LicenseTests
    {
        // The key material of PODLicKey is not in the source, so no key can be made here: the
        // fields go into the plain key XML, and any key text is refused.
        [Fact]
        public void GenerateKey_HoldsTheKeyFields()
        {
            var k = new PODLicKey
            {
                SerialNumber = "sn-42", MachineID = "M1", ExpirationDate = new DateTime(2031, 5, 6),
                Drivers = new List<DriverExpiration> { new DriverExpiration("Pulser", "PulserDrv", new DateTime(2030, 1, 2)) }
            };
            var xml = k.GenerateKey();
            // The serial number was set in lower case, and the assertion expects it upper-cased in
            // the XML.
            Assert.Contains("SN-42", xml);
            Assert.Contains("M1", xml);
            Assert.Contains("PulserDrv", xml);
        }

        [Fact]
        public void KeyText_IsRefused()
        {
            var text = "========== KEY START ==========\nQUJDREVGR0hJSktMTU5PUA==\n========== KEY  END  ==========\n";
            // Assert.Throws matches the exact type, so the refusal must be a bare Exception, not a
            // subclass, and it must carry this message.
            var ex = Assert.Throws<Exception>(() => new PODLicKey().DecryptKey(text));
            Assert.Equal("Unable to verify license key", ex.Message);
        }

        [Fact]
        public void AppUser_ToXML_WritesFields_LevelOnlyWhenSet()
        {
            var doc = new XmlDocument();
            // The padded user name " bob " is written trimmed as "bob".
            var n = new AppUser(" bob ", "pw", 3, new DateTime(2030, 2, 1)).ToXML(doc);
            Assert.Equal("AppUser", n.Name);
            Assert.Equal("bob", n.Attributes["user"].Value);
            Assert.Equal("pw", n.Attributes["password"].Value);
            Assert.Equal("3", n.Attributes["level"].Value);
            // Both sides format with dd-MMM-yyyy under the current culture, so the check holds
            // whatever culture the test runs in.
            Assert.Equal(new DateTime(2030, 2, 1).ToString("dd-MMM-yyyy"), n.Attributes["expiration"].Value);
            // A level of 0 leaves the level attribute out entirely instead of writing "0".
            Assert.Null(new AppUser("a", "b", 0, DateTime.Today).ToXML(doc).Attributes["level"]);
        }

        [Fact]
        public void DriverExpiration_ToXML_WritesNameAndExpiration()
        {
            var n = new DriverExpiration("Disp", "Drv", new DateTime(2029, 12, 31)).ToXML(new XmlDocument());
            Assert.Equal("Driver", n.Name);
            Assert.Equal("Drv", n.Attributes["Name"].Value);
            Assert.Equal(new DateTime(2029, 12, 31).ToString("dd-MMM-yyyy"), n.Attributes["Expiration"].Value);
        }

        [Fact]
        public void UserAppInstrument_ToXML_WritesFields()
        {
            var n = new UserAppInstrument(" App ", 0, "SN7", new DateTime(2028, 3, 4)).ToXML(new XmlDocument());
            Assert.Equal("AppKey", n.Name);
            Assert.Equal("App", n.Attributes["AppCode"].Value);
            // Unlike AppUser, a level of 0 is still written here, and the padded AppCode is
            // trimmed.
            Assert.Equal("0", n.Attributes["level"].Value);
            Assert.Equal("SN7", n.Attributes["serialNumber"].Value);
            Assert.Equal(new DateTime(2028, 3, 4).ToString("dd-MMM-yyyy"), n.Attributes["expiration"].Value);
        }
    }
}
