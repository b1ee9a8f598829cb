/*
 * Each test builds its own licence and component, so no state is shared between tests. The
 * component tests drive one component through LicenseController's setters and read the result back
 * by key through IsComponentValid. The last test checks what each failure constructor and failure
 * setter leaves in the status, the reason text and the temporary flag.
 */
using System;
using EVBETIX.AddonLogic;
using LanvoDex;
using Xunit;

namespace LanvoDex.Tests
{
    /// <summary>
    /// Component statuses as IsComponentValid answers them, and the licences made for failure
    /// cases.
    /// </summary>
    public class LicenseComponentTests
    {
        /// <summary>
        /// The licence is NotValid from the start, yet the component under COMP-1 is reported valid
        /// after ValidateComponent, so component validity does not wait on the licence status.
        /// </summary>
        private static License LicenseWithComponent(out LicenseComponent component)
        {
            License license = LicenseController.CreateNotValidLicense("");
            component = new LicenseComponent();
            license.Components.Add("COMP-1", component);
            return license;
        }

        [Fact]
        public void OnlyAComponentValidatedForAUserWithALicenseIsValid()
        {
            LicenseComponent component;
            License license = LicenseWithComponent(out component);
            // A new component is not valid before any status is set on it.
            Assert.False(LicenseController.IsComponentValid("COMP-1", license));

            LicenseController.ValidateComponent(component, true);
            Assert.True(LicenseController.IsComponentValid("COMP-1", license));
            // A key absent from Components gives false rather than an exception.
            Assert.False(LicenseController.IsComponentValid("COMP-2", license));

            // A later call replaces the earlier Valid status, so the last setter called decides.
            LicenseController.ValidateComponent(component, false);
            Assert.Equal(LanvoDexStatus.UserNotAssignedLicense, component.Status);
            Assert.False(LicenseController.IsComponentValid("COMP-1", license));
        }

        [Fact]
        public void ExpiredComponentOrOneWithTooManyAssignedUsersIsNotValid()
        {
            LicenseComponent component;
            License license = LicenseWithComponent(out component);
            LicenseController.ValidateComponent(component, true);

            LicenseController.SetComponentAsExpired(component);
            Assert.Equal(LanvoDexStatus.Expired, component.Status);
            Assert.False(LicenseController.IsComponentValid("COMP-1", license));

            LicenseController.SetComponentAsInvalidumberOfAssigedUsers(component);
            Assert.Equal(LanvoDexStatus.InvalidNumberOfAssignedUsers, component.Status);
            Assert.False(LicenseController.IsComponentValid("COMP-1", license));
        }

        [Fact]
        public void FailureLicensesCarryTheirStatusAndReason()
        {
            License license = LicenseController.CreateLicenseDoesNotExistLicense("no licence");
            Assert.Equal(LanvoDexStatus.LicenseDoesNotExist, license.Status);
            Assert.Equal("no licence", license.InvalidReasonText);

            // CreateTimeoutLicense keeps its own status, unlike SetLicenseAsTimedOut below, which
            // gives NotValid.
            license = LicenseController.CreateTimeoutLicense("too slow");
            Assert.Equal(LanvoDexStatus.CouldNotValidateLicenseTimeout, license.Status);
            Assert.Equal("too slow", license.InvalidReasonText);

            license = LicenseController.CreateNotValidLicense("not valid");
            Assert.Equal(LanvoDexStatus.NotValid, license.Status);
            Assert.Equal("not valid", license.InvalidReasonText);
            Assert.False(license.IsLicenseTemporary);

            license = LicenseController.CreateTemporaryValidLicense();
            Assert.Equal(LanvoDexStatus.Valid, license.Status);
            Assert.True(license.IsLicenseTemporary);

            // Program.Main's catch block depends on this: the exception's Message becomes the
            // reason and the temporary flag is cleared.
            LicenseController.SetLicenseAsFailedByException(new InvalidOperationException("broken"), license);
            Assert.Equal(LanvoDexStatus.NotValid, license.Status);
            Assert.Equal("broken", license.InvalidReasonText);
            Assert.False(license.IsLicenseTemporary);

            license = LicenseController.CreateTemporaryValidLicense();
            // The reason here is a fixed text, since this setter takes none.
            LicenseController.SetLicenseAsTimedOut(license);
            Assert.Equal(LanvoDexStatus.NotValid, license.Status);
            Assert.Equal("Timeout re-validating license!", license.InvalidReasonText);
        }
    }
}
