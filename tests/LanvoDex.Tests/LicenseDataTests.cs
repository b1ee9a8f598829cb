/*
 * Builds encrypted licence text the way the reader expects and checks what DecryptLicenseData
 * makes of it. Encrypt reaches LicenseController's non-public key methods by reflection and
 * encrypts with TripleDES, and Read passes short reason texts so that each failure can be told
 * apart. The first test maps every XML element to its property and then lets ValidateLicense
 * refuse the result. The second test feeds empty, malformed, schema-breaking and unparsable data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using EVBETIX.AddonLogic;
using LanvoDex;
using Xunit;

namespace LanvoDex.Tests
{
    /// <summary>
    /// Reading licence data with DecryptLicenseData. The documents are encrypted here, for these
    /// tests only, in the format that Decrypt reads; none holds a licence that the check accepts.
    /// </summary>
    public class LicenseDataTests
    {
        /// <summary>
        /// Element names differ from property names in places: FromDate and ToDate become ValidFrom
        /// and ValidTo, VersionUpgradeEx becomes HighestVersionNotInBeta, and the T of
        /// MaintenanceWarning reads as true. Any edit must keep the length a multiple of 8, as the
        /// first test asserts.
        /// </summary>
        private const string Document =
            "<LicenseData><License>L-0001</License><ProductIdentifier>PROD-1</ProductIdentifier><ProductName>Product One</ProductName>" +
            "<CustomerIdentifier>INST-1</CustomerIdentifier><NumberOfUsers>5</NumberOfUsers><FromDate>2026-01-01</FromDate>" +
            "<ToDate>2027-12-31</ToDate><Edition>Pro</Edition><Version>1.0.0.0</Version><VersionUpgradeEx>1.2.0.0</VersionUpgradeEx>" +
            "<State>Active</State><PriceModelIdentifier>PM-1</PriceModelIdentifier><LicenseType>Subscription</LicenseType>" +
            "<MaintenanceWarning>T</MaintenanceWarning><AdditionalComponents>" +
            "<Component><ComponentProductIdentifier>COMP-1</ComponentProductIdentifier><ComponentProductName>Reports</ComponentProductName>" +
            "<ComponentEdition>Basic</ComponentEdition><ComponentFromDate>2026-02-01</ComponentFromDate><ComponentToDate>2026-11-30</ComponentToDate>" +
            "<ComponentNumberOfUsers>3</ComponentNumberOfUsers><State>Active</State><LicenseType>Trial</LicenseType></Component>" +
            "<Component><ComponentProductIdentifier>COMP-2</ComponentProductIdentifier><ComponentNumberOfUsers>1</ComponentNumberOfUsers></Component>" +
            "</AdditionalComponents><DbValid>true</DbValid><GeneratedDate>2026-01-02</GeneratedDate>" +
            "<AdditionalData><MaintenanceFromDate>2026-03-01</MaintenanceFromDate><MaintenanceToDate>2027-02-28</MaintenanceToDate></AdditionalData>" +
            "</LicenseData>";

        /// <summary>
        /// GetKey and GetKeyHash are looked up by name; if either is renamed, GetMethod returns
        /// null and the Invoke call throws, failing every test here. The first 24 chars of the hash
        /// give a 24-byte key when those chars are single-byte in UTF-8, and zero padding fills out
        /// the last 8-byte block.
        /// </summary>
        private static string Encrypt(string text)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            string key = (string)typeof(LicenseController).GetMethod("GetKey", flags).Invoke(null, null);
            string keyHash = (string)typeof(LicenseController).GetMethod("GetKeyHash", flags).Invoke(null, new object[] { Encoding.ASCII.GetBytes(key) });
            TripleDES tripleDes = TripleDES.Create();
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.Zeros;
            tripleDes.Key = Encoding.UTF8.GetBytes(keyHash.Substring(0, 24));
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(tripleDes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>
        /// The four texts follow DecryptLicenseData's order: empty data, malformed XML, schema
        /// mismatch, unreadable field.
        /// </summary>
        private static License Read(string encryptedText, out List<string> warnings)
        {
            return LicenseController.DecryptLicenseData(encryptedText, out warnings, "empty", "malformed", "schema", "parse error");
        }

        /// <summary>
        /// Parses with the same pattern and culture that CoreTranslations gives the library, so
        /// expected dates compare equal to the dates read.
        /// </summary>
        private static DateTime Date(string text)
        {
            return DateTime.ParseExact(text, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
        }

        [Fact]
        public void DocumentGivesEveryFieldAndTheLicenseCheckRefusesIt()
        {
            // A length that is a multiple of 8 leaves no NUL char of padding to drop.
            Assert.Equal(0, Document.Length % 8);
            List<string> warnings;
            License license = Read(Encrypt(Document), out warnings);

            Assert.Empty(warnings);
            Assert.Equal("PROD-1", license.ProductIdentifier);
            Assert.Equal("Product One", license.ProductName);
            Assert.Equal("INST-1", license.CustomerIdentifier);
            Assert.Equal(5, license.NumberOfUsers);
            Assert.Equal(Date("2026-01-01"), license.ValidFrom);
            Assert.Equal(Date("2027-12-31"), license.ValidTo);
            Assert.Equal("Pro", license.Edition);
            Assert.Equal(new Version(1, 0, 0, 0), license.Version);
            Assert.Equal(new Version(1, 2, 0, 0), license.HighestVersionNotInBeta);
            Assert.Equal("Active", license.State);
            Assert.Equal("PM-1", license.PriceModelIdentifier);
            Assert.Equal("Subscription", license.LicenseType);
            Assert.True(license.MaintenanceWarning);
            Assert.Equal(Date("2026-01-02"), license.GeneratedDate);
            Assert.Equal(Date("2026-03-01"), license.AdditionalData.MaintenanceFrom);
            Assert.Equal(Date("2027-02-28"), license.AdditionalData.MaintenanceTo);

            // Components are keyed by ComponentProductIdentifier.
            Assert.Equal(2, license.Components.Count);
            LicenseComponent component = license.Components["COMP-1"];
            Assert.Equal("Reports", component.ProductName);
            Assert.Equal("Basic", component.Edition);
            Assert.Equal(Date("2026-02-01"), component.ValidFrom);
            Assert.Equal(Date("2026-11-30"), component.ValidTo);
            Assert.Equal(3, component.NumberOfUsers);
            Assert.Equal("Active", component.State);
            Assert.Equal("Trial", component.LicenseType);
            // COMP-2 has no State element and reads back as an empty string, whereas a missing
            // licence-level Edition is a schema failure in the next test.
            Assert.Equal("", license.Components["COMP-2"].State);

            // Version, product, installation and the _TECH user agree with the arguments below, so
            // the refusal carries the database text.
            Assert.False(license.DbValid);
            LicenseController.ValidateLicense(license, new Version(1, 0, 0, 0), "PROD-1", "_TECH", "INST-1", new List<string>(),
                "{0} {1}", "too many databases", "{0} {1}", "{0}", "{0} {1}", "{0} {1}", "{0} {1}", false, true, true);
            Assert.Equal(LanvoDexStatus.NotValid, license.Status);
            Assert.Equal("too many databases", license.InvalidReasonText);
        }

        [Fact]
        public void DataThatCannotBeReadIsRefusedWithItsText()
        {
            List<string> warnings;
            // Empty input also adds a warning in the library's own wording, not the caller's text.
            License license = Read("", out warnings);
            Assert.Equal(LanvoDexStatus.NotValid, license.Status);
            Assert.Equal("empty", license.InvalidReasonText);
            Assert.Equal(new List<string> { "License data was empty" }, warnings);

            // Malformed XML and a schema mismatch share the DataIsCorrupted status, so only the
            // reason text tells them apart.
            license = Read(Encrypt("no xml <here"), out warnings);
            Assert.Equal(LanvoDexStatus.DataIsCorrupted, license.Status);
            Assert.Equal("malformed", license.InvalidReasonText);

            license = Read(Encrypt(Document.Replace("<Edition>Pro</Edition>", "")), out warnings);
            Assert.Equal(LanvoDexStatus.DataIsCorrupted, license.Status);
            Assert.Equal("schema", license.InvalidReasonText);

            // With NumberOfUsers moved after Version and set to abc, the document gets past the
            // schema stage and fails when the field is read, which gives CorruptedData instead.
            string usersAfterVersion = Document.Replace("<NumberOfUsers>5</NumberOfUsers>", "")
                .Replace("</Version>", "</Version><NumberOfUsers>abc</NumberOfUsers>");
            license = Read(Encrypt(usersAfterVersion), out warnings);
            Assert.Equal(LanvoDexStatus.CorruptedData, license.Status);
            Assert.Equal("parse error", license.InvalidReasonText);
        }
    }
}
