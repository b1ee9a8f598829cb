using System.Globalization;

namespace EVBETIX.AddonLogic
{
    /// <summary>
    /// The date pattern and the culture with which license data and license messages are read
    /// and written.
    /// </summary>
    public static class CoreTranslations
    {
        #region Member Variables
        private const string dateFormat = "yyyy-MM-dd";
        #endregion

        #region Properties
        /// <summary>
        /// The one date pattern of the license data and of the "valid from/to" message
        /// </summary>
        public static string DateFormat
        {
            get { return dateFormat; }
        }

        /// <summary>
        /// The culture that dates are parsed and formatted with, the same on every machine
        /// </summary>
        public static CultureInfo SystemCulture
        {
            get { return CultureInfo.InvariantCulture; }
        }
        #endregion
    }
}
