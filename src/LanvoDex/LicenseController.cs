/*
 * Turns an encrypted Base64 license string into a License object, then decides whether that
 * license lets the current user, installation and product run. DecryptLicenseData decrypts the
 * text with Decrypt and parses it as XML. It rejects the result through a structure check and then
 * a value-type check, and only after both pass copies element values into the License, its
 * Components dictionary and its AdditionalData. ValidateLicense then runs ordered checks on that
 * License and records the first failure in Status and InvalidReasonText; if none fails, it marks
 * the license Valid and sets the static flag that IsLicenseValid reports. The remaining factory
 * and setter methods build or adjust License and component objects for cases such as a missing
 * license, a timeout, an exception or a per-component result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using EVBETIX.AddonLogic;

namespace LanvoDex
{
    public class LicenseController
    {
        /// <summary>
        /// Element names for the license XML, nested to match the nesting of the elements
        /// themselves. They are used as switch case labels, so they must stay compile-time
        /// constants.
        /// </summary>
        private struct XmlNames
        {
            public struct LicenseElements
            {
                public const string LicenseData = "LicenseData";
                public const string DbValid = "DbValid";
                public const string GeneratedDate = "GeneratedDate";

                public struct LicenseFields
                {
                    public const string CustomerIdentifier = "CustomerIdentifier";
                    public const string Edition = "Edition";
                    public const string FromDate = "FromDate";
                    public const string NumberOfUsers = "NumberOfUsers";
                    public const string ProductIdentifier = "ProductIdentifier";
                    public const string ProductName = "ProductName";
                    public const string ToDate = "ToDate";
                    public const string License = "License";
                    public const string Version = "Version";
                    public const string VersionUpgradeEx = "VersionUpgradeEx";
                    public const string MaintenanceWarning = "MaintenanceWarning";
                    public const string State = "State";
                    public const string LicenseType = "LicenseType";
                    public const string PriceModelIdentifier = "PriceModelIdentifier";

                    public struct ComponentFields
                    {
                        public const string AdditionalComponents = "AdditionalComponents";
                        public const string Component = "Component";
                        public const string ComponentProductIdentifier = "ComponentProductIdentifier";
                        public const string ComponentProductName = "ComponentProductName";
                        public const string ComponentEdition = "ComponentEdition";
                        public const string ComponentFromDate = "ComponentFromDate";
                        public const string ComponentToDate = "ComponentToDate";
                        public const string ComponentNumberOfUsers = "ComponentNumberOfUsers";
                        /// <summary>
                        /// These two names repeat the top-level State and LicenseType strings. That
                        /// causes no clash, because they are only matched against children of a
                        /// Component element.
                        /// </summary>
                        public const string State = "State";
                        public const string LicenseType = "LicenseType";
                    }
                }

                public struct AdditionalDataFields
                {
                    public const string AdditionalData = "AdditionalData";

                    public const string MaintenanceFromDate = "MaintenanceFromDate";
                    
                    public const string MaintenanceToDate = "MaintenanceToDate";
                }
            }
        }

       
        /// <summary>
        /// Process-wide flag shared by every caller of this static class. Only ValidateLicense
        /// assigns it, and only ever to true, so nothing in this class sets it back to false once a
        /// license has passed.
        /// </summary>
        private static bool isLicenseValid;

        /// <summary>
        /// Reports the shared flag only. It says nothing about any particular License object's
        /// Status.
        /// </summary>
        public static bool IsLicenseValid()
        {
            return isLicenseValid;
        }       

        /// <summary>
        /// Validates the license data
        /// </summary>
        public static void ValidateLicense(License license, Version assemblyVersion, string productIdentifier, string userName, string installationId,
            List<string> validNames, string EvbetixTranslationTooHighVersion, string EvbetixTranslationMaxNumberOfDatabasesExceeded, string EvbetixTranslationLicenseIsOnlyValidFromTo,
            string EvbetixTranslationUserNotAssignedLicense, string EvbetixTranslationInvalidCustomerId, string EvbetixTranslationInvalidProductId, string EvbetixTranslationInvalidNumberOfAssignedUsers,
            bool isHostedEnvironment, bool checkBuildVersion, bool checkRevisionVersion)
        {
            // Every call clears the temporary marker before checking, so a license that has been
            // through this method is never reported as temporary, whatever the outcome.
            license.IsLicenseTemporary = false;

            // A null Version means the license has no upgrade protection. DecryptLicenseData
            // leaves it null when the Version element is empty or does not have four parts.
            if (license.Version != null)
            {
                //If the license has version upgrade protection - check that the license is valid for the current assembly version
                int buildVersion = checkBuildVersion ? license.Version.Build : 0;
                int revisionVersion = checkRevisionVersion ? license.Version.Revision : 0;
                if (new Version(license.Version.Major, license.Version.Minor, buildVersion, revisionVersion) > assemblyVersion)
                {
                    license.Status = LanvoDexStatus.Expired;
                    // ToString(4) throws ArgumentException if a Version has fewer than four
                    // components defined. Parsed license versions always have four, but
                    // assemblyVersion must have them too.
                    license.InvalidReasonText = String.Format(EvbetixTranslationTooHighVersion, license.Version.ToString(4), assemblyVersion.ToString(4));
                    return;
                }
            }

            // DecryptLicenseData can only clear this flag, when a DbValid element says false. In
            // every other case the value comes from the License object itself.
            if (!license.DbValid)
            {
                //The license is not valid for the installed database - too many databases installed
                license.Status = LanvoDexStatus.NotValid;
                license.InvalidReasonText = String.Format(EvbetixTranslationMaxNumberOfDatabasesExceeded);
                return;
            }

            // Both bounds are inclusive against local time: the license passes only when ValidFrom
            // <= now <= ValidTo. DateTime.Now is read separately for each comparison.
            if (license.ValidFrom > DateTime.Now || license.ValidTo < DateTime.Now)
            {
                //The license is not valid for the current date
                license.Status = LanvoDexStatus.Expired;
                
                // The dates are formatted with the same format and culture used to parse them, so
                // the message shows them as they appear in the license XML.
                string invalidReasonText = String.Format(EvbetixTranslationLicenseIsOnlyValidFromTo, license.ValidFrom.ToString(CoreTranslations.DateFormat, CoreTranslations.SystemCulture), license.ValidTo.ToString(CoreTranslations.DateFormat, CoreTranslations.SystemCulture));
                // For the exact State text UpdateWarning, support contact text is appended to the
                // translated message. The Status is Expired either way.
                if (license.State == "UpdateWarning")
                {
                    invalidReasonText += "\r\nEVBETIX Global Support - support@evbetix.eu \r\n Tel. 75 89 11 73 (+s 10:00 - 16:30!)";
                }
                
                license.InvalidReasonText = invalidReasonText;
                return;
            }
            
            // A user named _TECH skips the assignment check in every environment. On premise,
            // _CLIENT and _DEV are also skipped. In a hosted environment every name other than
            // _TECH must be in validNames. Example: _DEV passes on premise but gets
            // UserNotAssignedLicense when hosted unless it is listed.
            if (userName != "_TECH")
            {
                if (!isHostedEnvironment)//On premise
                {
                    if (userName != "_CLIENT")
                    {
                        if (userName != "_DEV")
                        {
                            if (!validNames.Contains(userName))
                            {
                                license.Status = LanvoDexStatus.UserNotAssignedLicense;
                                license.InvalidReasonText = String.Format(EvbetixTranslationUserNotAssignedLicense, userName);
                                return;
                            }
                        }
                    }
                }
                else //Hosted - check the specific user in the list of assigned users
                {
                    if (!validNames.Contains(userName))
                    {
                        license.Status = LanvoDexStatus.UserNotAssignedLicense;
                        license.InvalidReasonText = String.Format(EvbetixTranslationUserNotAssignedLicense, userName);
                        return;
                    }
                }
            }
            
            // The installation check runs after the user check, so an unassigned user is reported
            // even when the installation also differs. The string comparison is ordinal and
            // case-sensitive.
            if (license.CustomerIdentifier != installationId)
            {
                //The license is not valid for the current installation
                license.Status = LanvoDexStatus.NotValidForCurrentInstallation;
                // Argument order matters to the translated format string: {0} is the expected
                // installation id and {1} is the id found in the license.
                license.InvalidReasonText = String.Format(EvbetixTranslationInvalidCustomerId, installationId, license.CustomerIdentifier);
                return;
            }
            
            // As with the installation check, {0} is the expected product id and {1} is the
            // licensed one. Comparison is ordinal and case-sensitive.
            if (license.ProductIdentifier != productIdentifier)
            {
                license.Status = LanvoDexStatus.NotValidForCurrentProduct;
                license.InvalidReasonText = String.Format(EvbetixTranslationInvalidProductId, productIdentifier, license.ProductIdentifier);
                return;
            }
            
            // This counts seats against all assigned names, not just the current user. Example: 5
            // licensed users with 6 names fails, while 5 with 5 passes.
            if (license.NumberOfUsers < validNames.Count)
            {
                license.Status = LanvoDexStatus.InvalidNumberOfAssignedUsers;
                license.InvalidReasonText = String.Format(EvbetixTranslationInvalidNumberOfAssignedUsers, license.NumberOfUsers, validNames.Count);
                return;
            }            
            
            
            // Only a license that passes every check gets here. Early returns leave the static
            // flag as it was rather than clearing it.
            license.Status = LanvoDexStatus.Valid;
            isLicenseValid = true;
        }


        /// <summary>
        /// Source text for the decryption key. Decrypt hashes it rather than using it directly.
        /// </summary>
        private static string GetKey()
        {
            return "33280-72478-32242-27366-32353";
        }

        public static String Decrypt(string input)
        {
            // Key derivation: the MD5 of the ASCII bytes becomes 32 lowercase hex characters, and
            // the first 24 are kept. Their UTF-8 bytes give exactly 24 bytes, the 192-bit
            // three-key size TripleDES needs. Changing the length or the encoding would change or
            // break the key.
            string keyOriginal = GetKeyHash(Encoding.ASCII.GetBytes(GetKey())).Substring(0, 24);

            // Input that is not valid Base64 throws FormatException, which is not caught here or
            // in DecryptLicenseData.
            byte[] toDecryptArray = Convert.FromBase64String(input);
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            TripleDES tripleDes = TripleDES.Create();
            // ECB uses no IV, so only the key is needed. Zero padding means the plaintext was
            // filled to a multiple of 8 bytes with zero bytes, which the decryptor leaves in
            // place.
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.Zeros;
            tripleDes.Key = utf8Encoding.GetBytes(keyOriginal);
            MemoryStream memoryStream = new MemoryStream(toDecryptArray, 0, toDecryptArray.Length);
            ICryptoTransform cTransform = tripleDes.CreateDecryptor();
            // The decrypted bytes are read as text by StreamReader, which defaults to UTF-8.
            var result = new StreamReader(new CryptoStream(memoryStream, cTransform, CryptoStreamMode.Read)).ReadToEnd();

            //Remove the trailing chr(0) chars that the zero padding leaves after the text
            result = result.TrimEnd('\0');

            // An input decrypted with the wrong key produces garbage text rather than an exception
            // here. The XML load in DecryptLicenseData is what rejects it.
            return result;
        }

        /// <summary>
        /// Failure paths return a License with Status and a translated InvalidReasonText, and add
        /// an English line to warningsToLogToFile. On success Status is left untouched, to be set
        /// later by ValidateLicense.
        /// </summary>
        public static License DecryptLicenseData(string encryptedLicenseData, out List<string> warningsToLogToFile, string EvbetixTranslationInternalErrorLicenseWasEmpty,
            string EvbetixTranslationDataWasCorruptMalformedXml, string EvbetixTranslationDataWasCorruptNotCorrectSchema, string EvbetixTranslationDataWasCorruptParseError)
        {
            warningsToLogToFile = new List<string>();
            License license = new License();

            // Only the exact empty string takes this path. A null input reaches
            // Convert.FromBase64String and throws ArgumentNullException.
            if (encryptedLicenseData == String.Empty)
            {
                license.Status = LanvoDexStatus.NotValid;
                license.InvalidReasonText = EvbetixTranslationInternalErrorLicenseWasEmpty;
                warningsToLogToFile.Add("License data was empty");
                return license;
            }

            string licenseDataRaw = LicenseController.Decrypt(encryptedLicenseData);

            XmlDataDocument licenseXmlDoc = new XmlDataDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // decrypted text.
            licenseXmlDoc.XmlResolver = null;
            try
            {
                licenseXmlDoc.LoadXml(licenseDataRaw);
            }
            catch (XmlException)
            {
                license.Status = LanvoDexStatus.DataIsCorrupted;
                warningsToLogToFile.Add("License data was a malformed XML");
                license.InvalidReasonText = EvbetixTranslationDataWasCorruptMalformedXml;
                return license;
            }

            // The structure check must run first. The type check indexes the first LicenseData
            // node, and without exactly one such root that index yields null and the loop throws.
            if (!IsXmlLicenseDataCompatibleWithCurrentLicenseSchema(licenseXmlDoc))
            {
                license.Status = LanvoDexStatus.DataIsCorrupted;
                license.InvalidReasonText = EvbetixTranslationDataWasCorruptNotCorrectSchema;
                warningsToLogToFile.Add("License data was not correct schema");
                return license;
            }

            // A value-type failure uses CorruptedData, while the two checks above use
            // DataIsCorrupted, so callers can tell parse errors from structural ones.
            if (!IsXmlLicenseDataCompatibleWithGrammarAndDataTypes(licenseXmlDoc))
            {
                license.Status = LanvoDexStatus.CorruptedData;
                license.InvalidReasonText = EvbetixTranslationDataWasCorruptParseError;
                warningsToLogToFile.Add("License data was corrupted - check data type");
                return license;
            }

            // A relative path evaluated from the document node matches only a document element
            // named LicenseData. The structure check has already proved exactly one exists.
            XmlNode rootNode = licenseXmlDoc.SelectNodes(XmlNames.LicenseElements.LicenseData)[0];
            // Only direct children of the root are copied. Unknown names are ignored, and if a
            // name repeats at this level, the last value wins.
            for (int i = 0; i < rootNode.ChildNodes.Count; i++)
            {
                //At this point - it is validated that the license contains true values
                string currentLicenseChildNodeName = rootNode.ChildNodes[i].Name;

                switch (currentLicenseChildNodeName)
                {
                    case XmlNames.LicenseElements.LicenseFields.ProductIdentifier:
                        license.ProductIdentifier = rootNode.ChildNodes[i].InnerText;
                        break;

                    case XmlNames.LicenseElements.LicenseFields.ProductName:
                        license.ProductName = rootNode.ChildNodes[i].InnerText;
                        break;

                    case XmlNames.LicenseElements.LicenseFields.CustomerIdentifier:
                        license.CustomerIdentifier = rootNode.ChildNodes[i].InnerText;
                        break;

                    case XmlNames.LicenseElements.LicenseFields.NumberOfUsers:
                        // This parse cannot fail here, because the type check already ran
                        // Int32.TryParse on the same text.
                        license.NumberOfUsers = Int32.Parse(rootNode.ChildNodes[i].InnerText);
                        break;

                    case XmlNames.LicenseElements.LicenseFields.FromDate:
                        // FromDate and ToDate were checked with the same format and culture, so
                        // ParseExact succeeds for them.
                        license.ValidFrom = DateTime.ParseExact(rootNode.ChildNodes[i].InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                        break;

                    case XmlNames.LicenseElements.LicenseFields.ToDate:
                        license.ValidTo = DateTime.ParseExact(rootNode.ChildNodes[i].InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                        break;

                    case XmlNames.LicenseElements.LicenseFields.Edition:
                        license.Edition = rootNode.ChildNodes[i].InnerText;
                        break;

                    case XmlNames.LicenseElements.LicenseFields.Version:
                        string version = rootNode.ChildNodes[i].InnerText;
                        string[] versionParts = version.Split(new char[] { '.' });
                        if (versionParts.Length == 4)
                        {
                            license.Version = new Version(Int32.Parse(versionParts[0]), Int32.Parse(versionParts[1]),
                                Int32.Parse(versionParts[2]), Int32.Parse(versionParts[3]));
                        }
                        else
                        {
                            license.Version = null;
                        }
                        break;

                    case XmlNames.LicenseElements.LicenseFields.VersionUpgradeEx:
                        string highestVersionNotInBeta = rootNode.ChildNodes[i].InnerText;
                        string[] highestVersionNotInBetaParts = highestVersionNotInBeta.Split(new char[] { '.' });
                        // VersionUpgradeEx is not covered by the type check. A four-part value
                        // with a non-numeric part throws FormatException out of
                        // DecryptLicenseData, while any other part count just sets null.
                        if (highestVersionNotInBetaParts.Length == 4)
                        {
                            license.HighestVersionNotInBeta = new Version(Int32.Parse(highestVersionNotInBetaParts[0]), Int32.Parse(highestVersionNotInBetaParts[1]),
                                Int32.Parse(highestVersionNotInBetaParts[2]), Int32.Parse(highestVersionNotInBetaParts[3]));
                        }
                        else
                        {
                            license.HighestVersionNotInBeta = null;
                        }
                        break;

                    case XmlNames.LicenseElements.LicenseFields.State:
                        license.State = rootNode.ChildNodes[i].InnerText;                        
                        break;

                    case XmlNames.LicenseElements.LicenseFields.PriceModelIdentifier:
                        license.PriceModelIdentifier = rootNode.ChildNodes[i].InnerText;                        
                        break;

                    case XmlNames.LicenseElements.LicenseFields.LicenseType:
                        license.LicenseType = rootNode.ChildNodes[i].InnerText;                        
                        break;

                    case XmlNames.LicenseElements.LicenseFields.MaintenanceWarning:
                        // Only the exact text T gives true. Lowercase t, true or an empty element
                        // all give false.
                        license.MaintenanceWarning = rootNode.ChildNodes[i].InnerText == "T";
                        break;

                    case XmlNames.LicenseElements.LicenseFields.ComponentFields.AdditionalComponents:
                        HandleAdditionalComponentsXml(license, rootNode.ChildNodes[i].ChildNodes);
                        break;
                }
            }

            // An absent State element becomes an empty string, so ValidateLicense's comparison and
            // any later string use never meet null.
            if (license.State == null)
            {
                license.State = string.Empty;
            }

            // The "//" path finds DbValid at any depth, and only the first match is read. Its text
            // is compared case-insensitively with false; any other text leaves DbValid unchanged.
            XmlNodeList dbValidNodes = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.DbValid);
            if (dbValidNodes.Count != 0)
            {
                if (dbValidNodes[0].InnerText.ToLower() == "false")
                {
                    license.DbValid = false;
                }
            }

            // GeneratedDate is optional. A missing element or an unparsable value is ignored, and
            // the property keeps whatever value it already had.
            try
            {
                XmlNodeList generatedDateNodes = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.GeneratedDate);
                if (generatedDateNodes.Count != 0)
                {
                    license.GeneratedDate = DateTime.ParseExact(generatedDateNodes[0].InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                }
            }
            catch
            {
            }

            // AdditionalData may sit at any depth. Only the first such element is read.
            XmlNodeList additionalDataElements = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.AdditionalDataFields.AdditionalData);
            if (additionalDataElements.Count > 0)
            {
                HandleAdditionalDataXml(license, additionalDataElements[0].ChildNodes);
            }

            return license;
        }

        private static void HandleAdditionalDataXml(License license, XmlNodeList additionalDataElement)
        {
            // The foreach casts each child to XmlElement, so a non-element child such as a comment
            // throws InvalidCastException.
            foreach (XmlElement childNode in additionalDataElement)
            {
                string currentChildNodeName = childNode.Name;

                if (currentChildNodeName == XmlNames.LicenseElements.AdditionalDataFields.MaintenanceFromDate)
                {
                    // Maintenance dates are not covered by the type check. Text that does not
                    // match the date format throws FormatException out of DecryptLicenseData.
                    license.AdditionalData.MaintenanceFrom = DateTime.ParseExact(childNode.InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                }
                else if (currentChildNodeName == XmlNames.LicenseElements.AdditionalDataFields.MaintenanceToDate)
                {
                    license.AdditionalData.MaintenanceTo = DateTime.ParseExact(childNode.InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                }
            }
        }       

        /// <summary>
        /// Checks the values of only NumberOfUsers, FromDate, ToDate and Version among the root's
        /// direct children. It returns false on the first bad value and true when all pass.
        /// </summary>
        private static bool IsXmlLicenseDataCompatibleWithGrammarAndDataTypes(XmlDocument licenseXmlDoc)
        {
            XmlNode licenseRoot = licenseXmlDoc.SelectNodes(XmlNames.LicenseElements.LicenseData)[0];

            foreach (XmlNode childNode in licenseRoot.ChildNodes)
            {
                string currentChildNode = childNode.InnerText;

                switch (childNode.Name)
                {
                    case XmlNames.LicenseElements.LicenseFields.NumberOfUsers:
                        // TryParse uses integer style and the current culture, so a value such as
                        // -3 is accepted here.
                        if (Int32.TryParse(currentChildNode, out _))
                        {
                            continue;
                        }
                        return false;

                    case XmlNames.LicenseElements.LicenseFields.FromDate:
                        if (DateTime.TryParseExact(currentChildNode, CoreTranslations.DateFormat, CoreTranslations.SystemCulture, DateTimeStyles.None, out _))
                        {
                            continue;
                        }
                        return false;

                    case XmlNames.LicenseElements.LicenseFields.ToDate:
                        if (DateTime.TryParseExact(currentChildNode, CoreTranslations.DateFormat, CoreTranslations.SystemCulture, DateTimeStyles.None, out _))
                        {
                            continue;
                        }
                        return false;

                    case XmlNames.LicenseElements.LicenseFields.Version:
                        string[] versionComponents = currentChildNode.Split(new char[] { '.' });
                        if (versionComponents.Length == 4)
                        {
                            // The non-short-circuit & evaluates all four parses, but the result is
                            // the same as with &&.
                            bool versionIsValidNumber =
                                Int32.TryParse(versionComponents[0], out _) &
                                Int32.TryParse(versionComponents[1], out _) &
                                Int32.TryParse(versionComponents[2], out _) &
                                Int32.TryParse(versionComponents[3], out _);

                            if (versionIsValidNumber)
                            {
                                continue;
                            }
                            return false;
                        }

                        // An empty Version element splits into one empty string. That shape is
                        // allowed and later leaves the license without a version.
                        if (versionComponents.Length == 1 && versionComponents[0].Equals(string.Empty))
                        {
                            continue;
                        }

                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each of the nine named elements must occur exactly once anywhere in the document, since
        /// "//" searches all depths, and the document element must be LicenseData. Component
        /// children use prefixed names such as ComponentFromDate, so they do not add to these
        /// counts.
        /// </summary>
        private static bool IsXmlLicenseDataCompatibleWithCurrentLicenseSchema(XmlDocument licenseXmlDoc)
        {
            // The License element is required here even though DecryptLicenseData copies nothing
            // from it.
            bool licenseDataWithLicenseNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.License).Count == 1;
            bool licenseDataWithRootNode = licenseXmlDoc.SelectNodes(XmlNames.LicenseElements.LicenseData).Count == 1;
            bool licenseDataWithProductIdentifierNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.ProductIdentifier).Count == 1;
            bool licenseDataWithCustomerIdentifierNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.CustomerIdentifier).Count == 1;
            bool licenseDataWithNumberOfUsersNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.NumberOfUsers).Count == 1;
            bool licenseDataWithFromDateNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.FromDate).Count == 1;
            bool licenseDataWithToDateNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.ToDate).Count == 1;
            bool licenseDataWithEditionNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.Edition).Count == 1;
            bool licenseDataWithVersionNode = licenseXmlDoc.SelectNodes("//" + XmlNames.LicenseElements.LicenseFields.Version).Count == 1;

            if (licenseDataWithLicenseNode && licenseDataWithRootNode && licenseDataWithProductIdentifierNode && licenseDataWithCustomerIdentifierNode && licenseDataWithNumberOfUsersNode
                && licenseDataWithFromDateNode && licenseDataWithToDateNode && licenseDataWithEditionNode && licenseDataWithVersionNode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one LicenseComponent per Component child and keys it by product identifier in
        /// license.Components. Parsing leaves each component's Status as created; later calls such
        /// as ValidateComponent set it.
        /// </summary>
        private static void HandleAdditionalComponentsXml (License license, XmlNodeList additionalComponentsElements)
        {
            foreach (XmlElement additionalComponentElement in additionalComponentsElements)
            {                
                // Other element names inside AdditionalComponents are skipped. Non-element
                // children still fail the cast in the foreach.
                if (additionalComponentElement.Name != XmlNames.LicenseElements.LicenseFields.ComponentFields.Component)
                {
                    continue;
                }

                EVBETIX.AddonLogic.LicenseComponent addComp = new EVBETIX.AddonLogic.LicenseComponent();

                for (int i = 0; i < additionalComponentElement.ChildNodes.Count; i++)
                {
                    switch (additionalComponentElement.ChildNodes[i].Name)
                    {
                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.ComponentEdition:
                            addComp.Edition = additionalComponentElement.ChildNodes[i].InnerText;                            
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.ComponentFromDate:
                            // Component dates and user counts are not covered by the type check.
                            // Bad text throws FormatException and aborts the whole decrypt.
                            addComp.ValidFrom = DateTime.ParseExact(additionalComponentElement.ChildNodes[i].InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.ComponentNumberOfUsers:
                            addComp.NumberOfUsers = Int32.Parse(additionalComponentElement.ChildNodes[i].InnerText);
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.ComponentProductIdentifier:
                            addComp.ProductIdentifier = additionalComponentElement.ChildNodes[i].InnerText;
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.ComponentProductName:
                            addComp.ProductName = additionalComponentElement.ChildNodes[i].InnerText;
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.ComponentToDate:
                            addComp.ValidTo = DateTime.ParseExact(additionalComponentElement.ChildNodes[i].InnerText, CoreTranslations.DateFormat, CoreTranslations.SystemCulture);
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.State:
                            addComp.State = additionalComponentElement.ChildNodes[i].InnerText;
                            break;

                        case XmlNames.LicenseElements.LicenseFields.ComponentFields.LicenseType:
                            addComp.LicenseType = additionalComponentElement.ChildNodes[i].InnerText;                            
                            break;
                    }
                }

                // Absent State, LicenseType and ProductIdentifier become empty strings. A
                // component with no identifier is stored under the empty-string key.
                if (addComp.State == null)
                {
                    addComp.State = string.Empty;
                }

                if (addComp.LicenseType == null)
                {
                    addComp.LicenseType = string.Empty;
                }

                if (addComp.ProductIdentifier == null)
                {
                    addComp.ProductIdentifier = string.Empty;
                }

                // If identifiers repeat, the first Component is kept and later ones are dropped.
                // Example: two components both with identifier X leave only the first in the
                // dictionary.
                if (!license.Components.ContainsKey(addComp.ProductIdentifier))
                {
                    license.Components.Add(addComp.ProductIdentifier, addComp);
                }
            }
        }

        /// <summary>
        /// Returns true only when the component exists and its Status is Valid. A freshly parsed
        /// component has not had its Status set by this class.
        /// </summary>
        public static bool IsComponentValid(string moduleProductIdentifier, License license)
        {
            if (license.Components.ContainsKey(moduleProductIdentifier))
            {
                return license.Components[moduleProductIdentifier].Status == LanvoDexStatus.Valid;
            }

            return false;
        }

        /// <summary>
        /// Builds a License carrying only a status and a reason. Every other field keeps the
        /// defaults of a new License.
        /// </summary>
        public static License CreateLicenseDoesNotExistLicense(string EvbetixTranslationLicenseDoesNotExist)
        {
            License license = new License();
            license.Status = LanvoDexStatus.LicenseDoesNotExist;
            license.InvalidReasonText = EvbetixTranslationLicenseDoesNotExist;
            return license;
        }

        /// <summary>
        /// Uses the CouldNotValidateLicenseTimeout status, unlike SetLicenseAsTimedOut below, which
        /// marks an existing license NotValid.
        /// </summary>
        public static License CreateTimeoutLicense(string reason)
        {
            License license = new License();
            license.Status = LanvoDexStatus.CouldNotValidateLicenseTimeout;
            license.InvalidReasonText = reason;
            return license;
        }

        /// <summary>
        /// Overwrites Status and InvalidReasonText on an existing license but leaves
        /// IsLicenseTemporary as it was.
        /// </summary>
        public static void SetLicenseAsTimedOut(License license)
        {
            license.Status = LanvoDexStatus.NotValid;
            license.InvalidReasonText = "Timeout re-validating license!";
        }

        /// <summary>
        /// The exception message becomes the reason text, and the temporary marker is cleared, so a
        /// license that was temporarily valid no longer reports itself as temporary.
        /// </summary>
        public static void SetLicenseAsFailedByException(Exception exception, License license)
        {
            license.Status = LanvoDexStatus.NotValid;
            license.InvalidReasonText = exception.Message;
            license.IsLicenseTemporary = false;
        }

        /// <summary>
        /// The Status is Valid but IsLicenseTemporary is true, so callers can tell it apart. It
        /// does not set the static flag read by IsLicenseValid.
        /// </summary>
        public static License CreateTemporaryValidLicense()
        {
            License license = new License();
            license.Status = LanvoDexStatus.Valid;
            license.InvalidReasonText = "Note: license temporarily valid by default";
            license.IsLicenseTemporary = true;
            return license;
        }

        public static License CreateNotValidLicense(string invalidReasonText)
        {
            License license = new License();
            license.Status = LanvoDexStatus.NotValid;
            license.InvalidReasonText = invalidReasonText;
            return license;
        }

        /// <summary>
        /// Produces the MD5 hash as 32 lowercase hex characters with no separators, the form
        /// Decrypt cuts to 24 characters.
        /// </summary>
        private static string GetKeyHash(byte[] data)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", string.Empty).ToLower();
        }

        public static void SetComponentAsExpired(EVBETIX.AddonLogic.LicenseComponent licenseComponent)
        {
            licenseComponent.Status = LanvoDexStatus.Expired;
        }

        /// <summary>
        /// Maps only the user-assignment result to a status. Expiry and seat counts are set through
        /// the separate setters in this class.
        /// </summary>
        public static void ValidateComponent(EVBETIX.AddonLogic.LicenseComponent licenseComponent, bool userHasALicense)
        {
            licenseComponent.Status = userHasALicense ? LanvoDexStatus.Valid : LanvoDexStatus.UserNotAssignedLicense;
        }

        /// <summary>
        /// Sets the component's status for too many assigned users. Nothing else on the component
        /// changes.
        /// </summary>
        public static void SetComponentAsInvalidumberOfAssigedUsers(EVBETIX.AddonLogic.LicenseComponent licenseComponent)
        {
            licenseComponent.Status = LanvoDexStatus.InvalidNumberOfAssignedUsers;
        }
    }
}
