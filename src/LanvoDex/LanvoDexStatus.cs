namespace LanvoDex
{
    /// <summary>
    /// The status of a License or a LicenseComponent. InvalidOrUnknownProduct comes first, so a
    /// status that nothing has set is never Valid.
    /// </summary>
    public enum LanvoDexStatus
    {
        InvalidOrUnknownProduct,
        Valid,
        Expired,
        NotValid,
        UserNotAssignedLicense,
        NotValidForCurrentInstallation,
        NotValidForCurrentProduct,
        InvalidNumberOfAssignedUsers,
        DataIsCorrupted,
        CorruptedData,
        LicenseDoesNotExist,
        CouldNotValidateLicenseTimeout
    }
}
