using Microsoft.Data.SqlClient;

namespace UMS.Licenses
{
    /// <summary>The product licences a site may hold.</summary>
    public enum LicenseTypes
    {
        guardianAbsne,
        guardianAbsneExternalAccess,
        GuardianWebAccess_Municipality,
        GuardianKarakterer
    }

    /// <summary>
    /// Licence check. This build holds no key decoder and accepts no key: no licence type is
    /// ever granted, and no expiry is reported.
    /// </summary>
    public class LicenseManager
    {
        public UMSExceptionCode ExceptionCode { get; private set; }
        public string LicenseInfoStr { get; private set; } = "";

        /// <summary>Checks the licence key with this id (table LicenseKeys).</summary>
        public Task Decrypt(SqlConnection connection, int licenseKeysId)
        {
            return Decrypt(connection);
        }

        /// <summary>Checks the site's licence key.</summary>
        public Task Decrypt(SqlConnection connection)
        {
            ExceptionCode = UMSExceptionCode.NotFound;
            LicenseInfoStr = "No licence: licence keys are not decoded.";
            return Task.CompletedTask;
        }

        public bool DoesLicenseExist(LicenseTypes licenseType)
        {
            return false;
        }
    }
}
