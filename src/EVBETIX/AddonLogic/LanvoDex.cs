/*
 * Two plain data holders describe a license and its parts. License is the whole license and
 * LicenseComponent is one part of it. License keeps its parts in a string-keyed dictionary. Nearly
 * every property has a public getter and an internal setter, so code outside this assembly can
 * read the values but not assign them. License can be created only from inside the assembly, and
 * its constructor starts it in an invalid, unverified state.
 */
using System;
using System.Collections.Generic;
using LanvoDex;
using EVBETIX.AddonLogic;
namespace EVBETIX.AddonLogic
{
    /// <summary>
    /// One part of a License, stored as a value in License.Components. Its fields keep their .NET
    /// defaults until code in this assembly assigns them: null for strings and DateTime.MinValue
    /// for dates.
    /// </summary>
    public class LicenseComponent
    {
        #region Member Variables
        private LanvoDexStatus status;
        private string productName;
        private string productIdentifier;
        private DateTime validFrom;
        private DateTime validTo;
        private int numberOfUsers;
        private string edition;
        private int sortOrder;
        private string state;
        private string licenseType;
        #endregion

        #region Properties
        public LanvoDexStatus Status
        {
            get { return status; }
            internal set { status = value; }
        }

        public string ProductName
        {
            get { return productName; }
            internal set { productName = value; }
        }
        public string ProductIdentifier
        {
            get { return productIdentifier; }
            internal set { productIdentifier = value; }
        }

        public DateTime ValidFrom
        {
            get { return validFrom; }
            internal set { validFrom = value; }
        }

        public DateTime ValidTo
        {
            get { return validTo; }
            internal set { validTo = value; }
        }

        public int NumberOfUsers
        {
            get { return numberOfUsers; }
            internal set { numberOfUsers = value; }
        }

        public string Edition
        {
            get { return edition; }
            internal set { edition = value; }
        }

        /// <summary>
        /// This is the only setter in either class that is public rather than internal, so any
        /// caller can change SortOrder on a component it gets from a License.
        /// </summary>
        public int SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; }
        }

        /// <summary>
        /// The State associated with this license component
        /// </summary>
        public string State
        {
            get { return state; }
            internal set { state = value; }
        }

        /// <summary>
        /// The LicenseType associated with this license component
        /// </summary>
        public string LicenseType
        {
            get { return licenseType; }
            internal set { licenseType = value; }
        }
        #endregion
      }

}
namespace LanvoDex
{
   /// <summary>
   /// All values come in through internal setters. The constructor's defaults describe an
   /// unverified license until code in this assembly overwrites them.
   /// </summary>
   public class License
    {
        #region Member Variables
        private string productName;
        private bool dbValid;
        private bool isLicenseTemporary;
        /// <summary>
        /// Keys are strings. A Dictionary throws on a duplicate key passed to Add and silently
        /// replaces the value when a key is assigned through the indexer.
        /// </summary>
        private Dictionary<string, LicenseComponent> components;
        private string edition;
        private Version version;
        private Version highestVersionNotInBeta;
        private string customerIdentifier;
        private int numberOfUsers;
        private DateTime validTo;
        private DateTime validFrom;
        private DateTime generatedDate;
        private string productIdentifier;
        private string invalidReasonText;
        private LanvoDexStatus status;
        private Model.AdditionalData additionalData;
        private bool maintenanceWarning;
        private string state;
        private string priceModelIdentifier;
        private string licenseType;
        #endregion

        /// <summary>
        /// Because the constructor is internal, outside code can obtain a License only from code in
        /// this assembly.
        /// </summary>
        internal License()
        {
            Components = new Dictionary<string, LicenseComponent>();
            // The maintenance window covers the whole DateTime range, so any date lies between
            // MaintenanceFrom and MaintenanceTo until these are replaced.
            AdditionalData = new Model.AdditionalData()
            {
                MaintenanceFrom = DateTime.MinValue,
                MaintenanceTo = DateTime.MaxValue
            };
            DbValid = false;
            // Status and DbValid both start negative, so a License that is never filled in reads
            // as invalid rather than valid.
            Status = LanvoDexStatus.InvalidOrUnknownProduct;
            // An empty string rather than null, so callers can use InvalidReasonText without a
            // null check unless it is later set to null.
            InvalidReasonText = "";
            IsLicenseTemporary = false;
            // Fields not set here keep their defaults. Edition, Version, CustomerIdentifier and
            // the other strings stay null, NumberOfUsers stays 0, and ValidFrom and ValidTo stay
            // DateTime.MinValue.
            GeneratedDate = DateTime.MinValue;
        }

        #region Properties
        public bool DbValid
        {
            get { return dbValid; }
            internal set { dbValid = value; }
        }

        public bool IsLicenseTemporary
        {
            get { return isLicenseTemporary; }
            internal set { isLicenseTemporary = value; }
        }

        /// <summary>
        /// The setter is internal, but the returned dictionary is the live instance, so any caller
        /// can still add, remove or replace components through it.
        /// </summary>
        public Dictionary<string, LicenseComponent> Components
        {
            get { return components; }
            internal set { components = value; }
        }

        public string Edition
        {
            get { return edition; }
            internal set { edition = value; }
        }

        public Version Version
        {
            get { return version; }
            internal set { version = value; }
        }

        public Version HighestVersionNotInBeta
        {
            get { return highestVersionNotInBeta; }
            internal set { highestVersionNotInBeta = value; }
        }

        public string CustomerIdentifier
        {
            get { return customerIdentifier; }
            internal set { customerIdentifier = value; }
        }

        public int NumberOfUsers
        {
            get { return numberOfUsers; }
            internal set { numberOfUsers = value; }
        }

        public DateTime ValidTo
        {
            get { return validTo; }
            internal set { validTo = value; }
        }

        public DateTime ValidFrom
        {
            get { return validFrom; }
            internal set { validFrom = value; }
        }

        public DateTime GeneratedDate
        {
            get { return generatedDate; }
            internal set { generatedDate = value; }
        }

        public string ProductName
        {
            // The getter falls back to ProductIdentifier when the stored name is null or empty.
            // For example, with productName "" and ProductIdentifier "X1" it returns "X1". If both
            // are unset it returns null.
            get { return String.IsNullOrEmpty(productName) ? ProductIdentifier : productName; }
            internal set { productName = value; }
        }

        public string ProductIdentifier
        {
            get { return productIdentifier; }
            internal set { productIdentifier = value; }
        }

        public string InvalidReasonText
        {
            get { return invalidReasonText; }
            internal set { invalidReasonText = value; }
        }

        public LanvoDexStatus Status
        {
            get { return status; }
            internal set { status = value; }
        }

        public Model.AdditionalData AdditionalData
        {
            get { return additionalData; }
            internal set { additionalData = value; }
        }

        public bool MaintenanceWarning
        {
            get { return maintenanceWarning; }
            internal set { maintenanceWarning = value; }
        }

        /// <summary>
        /// The State associated with this license
        /// </summary>
        public string State
        {
            get { return state; }
            internal set { state = value; }
        }

        /// <summary>
        /// The PriceModelIdentifier associated with this license
        /// </summary>
        public string PriceModelIdentifier
        {
            get { return priceModelIdentifier; }
            internal set { priceModelIdentifier = value; }
        }

        /// <summary>
        /// The LicenseType associated with this license
        /// </summary>
        public string LicenseType
        {
            get { return licenseType; }
            internal set { licenseType = value; }
        }
        #endregion

    }
}
