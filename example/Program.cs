/*
 * Runs a command-line licence check for one installation, product and user and prints the outcome.
 * A missing file yields a LicenseDoesNotExist licence; otherwise the file text is decrypted, and
 * an exception marks the temporary licence made beforehand as NotValid. Only a licence still in
 * status InvalidOrUnknownProduct then goes through ValidateLicense and has each of its components
 * marked. Every path past the argument check ends by printing the licence, its warnings and its
 * components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVBETIX.AddonLogic;
using LanvoDex;

namespace LanvoDex.Example
{
    /// <summary>
    /// Does the host program's part: reads a licence file, validates the licence on premise for one
    /// installation, product and user, gives each component its status and prints the outcome.
    /// Usage: LICENSE_FILE INSTALLATION_ID PRODUCT_ID USER_NAME
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other count exits with 2; every later path returns 0, whatever the licence
            // status.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: LICENSE_FILE INSTALLATION_ID PRODUCT_ID USER_NAME");
                return 2;
            }

            string licenseFile = args[0];
            string installationId = args[1];
            string productIdentifier = args[2];
            string userName = args[3];
            // Because this list holds only the given user, that user passes the assignment check,
            // and 1 assigned user is counted against the licence's NumberOfUsers.
            List<string> validNames = new List<string> { userName };
            List<string> warnings = new List<string>();
            License license;

            if (!File.Exists(licenseFile))
            {
                license = LicenseController.CreateLicenseDoesNotExistLicense("The license file does not exist.");
            }
            else
            {
                // If DecryptLicenseData throws, this temporary Valid licence is the one the catch
                // block marks NotValid with the exception's message.
                license = LicenseController.CreateTemporaryValidLicense();
                try
                {
                    // Trim drops surrounding whitespace such as a final newline; the four texts
                    // are the reasons for empty data, malformed XML, a schema mismatch and an
                    // unreadable field.
                    license = LicenseController.DecryptLicenseData(File.ReadAllText(licenseFile).Trim(), out warnings,
                        "The license data was empty.", "The license data is corrupt: it is no well-formed XML.",
                        "The license data is corrupt: it does not have the license schema.", "The license data is corrupt: a field could not be read.");
                }
                catch (Exception exception)
                {
                    LicenseController.SetLicenseAsFailedByException(exception, license);
                }

                // A licence read without refusal still has the status that it was made with.
                if (license.Status == LanvoDexStatus.InvalidOrUnknownProduct)
                {
                    // Here false selects on-premise handling, where _TECH, _CLIENT and _DEV pass
                    // unassigned; with the two true flags, a licence above the running version
                    // even only in build or revision is Expired.
                    LicenseController.ValidateLicense(license, typeof(License).Assembly.GetName().Version, productIdentifier, userName, installationId, validNames,
                        "The license is for version {0}, this is version {1}.", "The maximum number of databases is exceeded.",
                        "The license is only valid from {0} to {1}.", "User {0} is not assigned a license.",
                        "The installation is {0}, the license is for {1}.", "The product is {0}, the license is for {1}.",
                        "The license has {0} users, {1} are assigned.", false, true, true);
                    // This loop runs even when ValidateLicense has just refused the licence.
                    foreach (LicenseComponent component in license.Components.Values)
                    {
                        // Only the end date is compared, in local time; a component not yet ended
                        // goes to ValidateComponent with true, which leaves it Valid.
                        if (component.ValidTo < DateTime.Now)
                        {
                            LicenseController.SetComponentAsExpired(component);
                        }
                        else
                        {
                            LicenseController.ValidateComponent(component, validNames.Contains(userName));
                        }
                    }
                }
            }

            Console.WriteLine("Product:      {0} ({1})", license.ProductName, license.ProductIdentifier);
            Console.WriteLine("Customer:     {0}", license.CustomerIdentifier);
            Console.WriteLine("Users:        {0}", license.NumberOfUsers);
            Console.WriteLine("Valid:        {0} to {1}", Date(license.ValidFrom), Date(license.ValidTo));
            Console.WriteLine("Edition:      {0}, version {1}, upgrades to {2}", license.Edition, license.Version, license.HighestVersionNotInBeta);
            Console.WriteLine("State:        {0}, price model {1}, type {2}", license.State, license.PriceModelIdentifier, license.LicenseType);
            Console.WriteLine("Maintenance:  {0} to {1}, warning {2}", Date(license.AdditionalData.MaintenanceFrom), Date(license.AdditionalData.MaintenanceTo), license.MaintenanceWarning);
            Console.WriteLine("Generated:    {0}", Date(license.GeneratedDate));
            Console.WriteLine("Status:       {0}", license.Status);
            Console.WriteLine("Reason:       {0}", license.InvalidReasonText);
            foreach (string warning in warnings)
            {
                Console.WriteLine("Warning:      {0}", warning);
            }
            foreach (KeyValuePair<string, LicenseComponent> component in license.Components)
            {
                // IsComponentValid answers false for a key the licence lacks, and it reads the
                // component's status, not the licence's.
                Console.WriteLine("Component:    {0} ({1}), {2} to {3}: {4}, valid {5}", component.Key, component.Value.ProductName,
                    Date(component.Value.ValidFrom), Date(component.Value.ValidTo), component.Value.Status, LicenseController.IsComponentValid(component.Key, license));
            }
            return 0;
        }

        /// <summary>
        /// For example, 31 December 2027 prints as 2027-12-31 whatever the machine's culture.
        /// </summary>
        private static string Date(DateTime date)
        {
            return date.ToString(CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
        }
    }
}
