/*
 * Each test takes the licence from ValidLicense, which passes every check against Validate's fixed
 * arguments, breaks one field or argument, and asserts the status and the reason text. The format
 * strings in Validate are short, so the expected texts show which value fills {0} and which fills
 * {1}. Validation rewrites the status on each call, so one licence object can be validated twice
 * with different flags.
 */
using System;
using System.Collections.Generic;
using LanvoDex;
using Xunit;

namespace LanvoDex.Tests
{
    /// <summary>
    /// ValidateLicense's refusals, in the code's order, and its Valid outcome. Each licence is set
    /// up inside the assembly's reach; none is read from licence data.
    /// </summary>
    public class LicenseValidationTests
    {
        private static readonly Version AssemblyVersion = new Version(1, 2, 3, 4);

        /// <summary>
        /// Starting from a NotValid licence shows that a passing ValidateLicense sets Valid itself.
        /// The dates lie one day either side of now, State is empty rather than UpdateWarning, and
        /// 2 users allow up to 2 assigned names.
        /// </summary>
        private static License ValidLicense()
        {
            License license = LicenseController.CreateNotValidLicense("");
            license.Version = new Version(1, 2, 0, 0);
            license.DbValid = true;
            license.ValidFrom = DateTime.Now.AddDays(-1);
            license.ValidTo = DateTime.Now.AddDays(1);
            license.State = "";
            license.CustomerIdentifier = "INST-1";
            license.ProductIdentifier = "PROD-1";
            license.NumberOfUsers = 2;
            return license;
        }

        /// <summary>
        /// The one checkBuildVersion flag is passed as both of the last two parameters, after
        /// isHostedEnvironment; the same licence object is returned.
        /// </summary>
        private static License Validate(License license, string userName, List<string> validNames, bool isHostedEnvironment = false, bool checkBuildVersion = true)
        {
            LicenseController.ValidateLicense(license, AssemblyVersion, "PROD-1", userName, "INST-1", validNames,
                "version {0} above {1}", "too many databases", "valid {0} to {1}", "{0} not assigned",
                "installation {0} not {1}", "product {0} not {1}", "{0} users, {1} assigned",
                isHostedEnvironment, checkBuildVersion, checkBuildVersion);
            return license;
        }

        private static License Validate(License license)
        {
            return Validate(license, "anna", new List<string> { "anna" });
        }

        [Fact]
        public void TooHighVersionIsExpiredUnlessTheUncheckedPartsAreHigher()
        {
            License license = ValidLicense();
            license.Version = new Version(1, 2, 9, 9);
            Validate(license);
            Assert.Equal(LanvoDexStatus.Expired, license.Status);
            // {0} is the licence's version and {1} the running one; major and minor match, and
            // build 9 exceeds 3.
            Assert.Equal("version 1.2.9.9 above 1.2.3.4", license.InvalidReasonText);

            Assert.Equal(LanvoDexStatus.Valid, Validate(license, "anna", new List<string> { "anna" }, false, false).Status);
        }

        [Fact]
        public void LicenseNotValidForTheDatabaseIsNotValid()
        {
            License license = ValidLicense();
            license.DbValid = false;
            Validate(license);
            Assert.Equal(LanvoDexStatus.NotValid, license.Status);
            Assert.Equal("too many databases", license.InvalidReasonText);
        }

        [Fact]
        public void LicenseOutsideItsDatesIsExpiredWithTheSupportLineOnUpdateWarning()
        {
            License license = ValidLicense();
            license.ValidFrom = new DateTime(2020, 1, 1);
            license.ValidTo = new DateTime(2020, 12, 31);
            Validate(license);
            Assert.Equal(LanvoDexStatus.Expired, license.Status);
            // Dates in the reason are formatted as yyyy-MM-dd.
            Assert.Equal("valid 2020-01-01 to 2020-12-31", license.InvalidReasonText);

            license = ValidLicense();
            // A start date still ahead is refused as Expired too, not only an end date that has
            // passed.
            license.ValidFrom = DateTime.Now.AddDays(2);
            license.State = "UpdateWarning";
            Validate(license);
            Assert.Equal(LanvoDexStatus.Expired, license.Status);
            Assert.StartsWith("valid " + license.ValidFrom.ToString("yyyy-MM-dd") + " to ", license.InvalidReasonText);
            // UpdateWarning appends a support line after CRLF to the reason.
            Assert.Contains("\r\nEVBETIX Global Support", license.InvalidReasonText);
        }

        [Fact]
        public void OnPremiseTheServiceNamesPassAndOtherUnassignedUsersAreRefused()
        {
            List<string> validNames = new List<string> { "anna" };
            // On premise these service names pass although none of them is in validNames.
            foreach (string serviceName in new[] { "_TECH", "_CLIENT", "_DEV" })
            {
                Assert.Equal(LanvoDexStatus.Valid, Validate(ValidLicense(), serviceName, validNames).Status);
            }

            License license = Validate(ValidLicense(), "bob", validNames);
            Assert.Equal(LanvoDexStatus.UserNotAssignedLicense, license.Status);
            Assert.Equal("bob not assigned", license.InvalidReasonText);
        }

        [Fact]
        public void HostedOnlyTechPassesUnassigned()
        {
            List<string> validNames = new List<string> { "anna" };
            // When hosted, _TECH is the only service name that passes unassigned.
            Assert.Equal(LanvoDexStatus.Valid, Validate(ValidLicense(), "_TECH", validNames, true).Status);

            License license = Validate(ValidLicense(), "_CLIENT", validNames, true);
            Assert.Equal(LanvoDexStatus.UserNotAssignedLicense, license.Status);
            Assert.Equal("_CLIENT not assigned", license.InvalidReasonText);
        }

        [Fact]
        public void LicenseOfAnotherInstallationProductOrFewerUsersIsRefused()
        {
            License license = ValidLicense();
            license.CustomerIdentifier = "INST-2";
            Validate(license);
            Assert.Equal(LanvoDexStatus.NotValidForCurrentInstallation, license.Status);
            // The installation argument fills {0} and the licence's CustomerIdentifier fills {1},
            // so CustomerIdentifier is what must equal the installation.
            Assert.Equal("installation INST-1 not INST-2", license.InvalidReasonText);

            license = ValidLicense();
            license.ProductIdentifier = "PROD-2";
            Validate(license);
            Assert.Equal(LanvoDexStatus.NotValidForCurrentProduct, license.Status);
            Assert.Equal("product PROD-1 not PROD-2", license.InvalidReasonText);

            license = Validate(ValidLicense(), "anna", new List<string> { "anna", "bob", "carl" });
            // {0} is the licence's NumberOfUsers and {1} the count of validNames; 3 names against
            // 2 users is refused, while the 2 names in the last test pass.
            Assert.Equal(LanvoDexStatus.InvalidNumberOfAssignedUsers, license.Status);
            Assert.Equal("2 users, 3 assigned", license.InvalidReasonText);
        }

        [Fact]
        public void LicenseThatPassesEveryCheckIsValid()
        {
            License license = Validate(ValidLicense(), "anna", new List<string> { "anna", "bob" });
            Assert.Equal(LanvoDexStatus.Valid, license.Status);
            Assert.False(license.IsLicenseTemporary);
            // IsLicenseValid takes no argument; here it answers true after a Valid outcome.
            Assert.True(LicenseController.IsLicenseValid());
        }
    }
}
