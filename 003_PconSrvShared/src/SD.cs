/*
 * Collects shared constants: version text, role and status names, result flags, message types, a
 * sort enum and base URLs. Two static members, PConServerHostEnvironmentBaseAddressUri and
 * ConnectionString, are mutable and null until code assigns them.
 */
using System;

namespace PconSrv.Shared
{
    public static class SD
    {
        public const string PCONSERVER_VERSIONTEXT = "PConServer v0.23";

        public const string Role_Admin = "Admin";
        public const string Role_Developer = "Developer";
        public const string Role_User = "User";

        public const string Status_Pending = "Pending";
        public const string Status_Booked = "Booked";
        public const string Status_CheckedIn = "CheckedIn";
        public const string Status_CheckedOut_Completed = "CheckedOut";
        public const string Status_NoShow = "NoShow";
        public const string Status_Cancelled = "Cancelled";

        /// <summary>
        /// A const, so any branch on it is fixed when compiled.
        /// </summary>
        public const bool IS_DEBUG = false;
        /// <summary>
        /// A public static field shared by all callers; set it before first use.
        /// </summary>
        public static System.Uri PConServerHostEnvironmentBaseAddressUri;

        public static string ConnectionString { get; set; }
        public const int FLAGFAIL = -1;
        public const int FLAGALL = 0;
        public const int FLAGOK = 1;
        /// <summary>
        /// Equals FLAGALL, since both are 0, so the two cannot be told apart by value.
        /// </summary>
        public const int FLAGFAILNONEMATCHED = 0;

        public const int MESSAGETYPE_FMBUYER = 1;
        public const int MESSAGETYPE_FMSELLER = 2;

        public const string TC__Order1_Uuid = "54668c6e-5c56-11eb-ae93-0242ac130002";
        public const string TC__Order2_Uuid = "34504a8-5fc6-11eb-ae93-0242ac130002";
        public const string TC__Client1_Uuid = "CLIENT_ID_PLACEHOLDER";
        /// <summary>
        /// Values are explicit, so casting 1 gives name.
        /// </summary>
        public enum enSortByIdNameDescription
        {
            id = 0,
            name = 1,
            description = 2
        }
        /// <summary>
        /// Static but not readonly, so any code can reassign it.
        /// </summary>
        public static string TConnect_AdminUserName = "ADMIN@PORTAL.EXAMPLE";

        /// <summary>
        /// The trailing slash keeps v1 when a relative path is combined with this Uri; the API base
        /// below has none.
        /// </summary>
        public static readonly string cylara_authbaseurl = "https://accounts.cylara.com/v1/";
        public static readonly string cylara_baseapi_url = "https://api.cylara.com";
    }
}
