/*
 * Holds the system-wide constants shared by the hub and client code: build flags and version text,
 * log type names, roles, result flags, registration codes and day counts, and tags. Most members
 * are const and so are compiled into their callers; LastMyLogRowCount and the two webhook secret
 * properties are the only mutable shared state, settable from anywhere. Two string helpers shorten
 * text for logs and display.
 */
using System;
using System.Text.Json;
namespace LmHub.Shared
{
    // Class containing const for the system  
    public static class Sd
    {
        // The version is updated in sequence for each release of LabManager Hub or LabManager Connect

        #region Lm Versions and flags

        public const string POSTFIXNORMAL = ""; // normal "" dev for test equipment
        public const string POSTFIXDEV = "DEV"; // normal "" dev for test server site
        public const bool IS_DEV = false;
        /// <summary>
        /// With IS_DEV false this resolves to the empty POSTFIXNORMAL, so LMSERVER_URL gets no
        /// suffix; changing IS_DEV changes every const built from POSTFIX at compile time.
        /// </summary>
        public const string POSTFIX = IS_DEV ? POSTFIXDEV : POSTFIXNORMAL; //Overall postfix to use when dev or IS_DEW = true
        public const string LMHUB_SERVER_VERSION = "0.23";
        public const string LMCONNECT_VERSION = "0.22";
        public const bool IS_DEBUG_LOGGING = false;
        public const string LMHUB_VERSIONTEXT = "LmHub v" + LMHUB_SERVER_VERSION;
        public const string LMCONNECT_VERSIONTEXT = "LmConnect v" + LMCONNECT_VERSION;
        public const string LMSERVER_URL = "http://lmhub-server" + POSTFIX + ".example";
        public const string LMSERVER_URLDEV = "http://lmhub-serverDEV.example";
        public const string LMHUB_COPYRIGHT = "Mivedex Systems";
        #endregion
        #region Lm LogTypes
        public const string LOG_LOG = "LOG";
        public const string LOG_DEBUG = "LOG_DEBUG";
        public const string LOG_NEWTRIAL = "NEWTRIAL";
        public const string LOG_NEWLMPURCHASE = "NEWLMPURCHASE";
        public const string LOG_UPDATEDLMPURCHASE = "UPDATEDLMPURCHASE";
        public const string LOG_LOGIN = "LOG_LOGIN";
        public const string LOG_LOGOUT = "LOG_LOGOUT";
        public const string LOG_LMREG_WOO_ORDER = "WOO_ORDER";
        public const string LOG_LMREG_ORDER = "LMREG_ORDER";
        /// <summary>
        /// Static mutable counter shared by every user of Sd in the process; nothing here
        /// synchronises access to it.
        /// </summary>
        public static int LastMyLogRowCount = 0;
        #endregion
        #region Lm Users and Roles
        public const string Role_Admin = "Admin";
        public const string Role_Developer = "Developer";
        public const string Role_User = "User";
        public const string Status_NoShow = "NoShow";
        public const string Status_Cancelled = "Cancelled";
        public const string LmConnect_AdminUserName = "ADMIN@CALDAREL.UK";
        public const string LmConnect_AdminEmail = "ADMIN@CALDAREL.UK";      // email for admin                                                                                               
        #endregion
        #region Flags
        public const int FLAGFAIL = -1;
        public const int FLAGALL = 0;
        public const int FLAGOK = 1;
        /// <summary>
        /// Has the same value as FLAGALL, so a caller holding 0 cannot tell the two meanings apart
        /// by value alone.
        /// </summary>
        public const int FLAGFAILNONEMATCHED = 0;
        #endregion
        #region REGISTRATION fields
        public const string REG_CHECK_INTERVAL_DEFAULT = "D"; // D = daily, M = monthly,  A = annually, N = never        
        public const string REG_CHECK_INTERVAL_D = "D"; // daily        
        public const string REG_CHECK_INTERVAL_M = "M"; // monthly        
        public const string REG_CHECK_INTERVAL_A = "A"; // annually        
        public const string REG_CHECK_INTERVAL_N = "N"; // never        
        public const string REG_EDITION_DEFAULT = "P"; // P premium, S standard        
        public const string REG_EDITION_PREMIUM = "P"; // P premium      
        public const string REG_EDITION_STANDARD = "S"; // S standard        
        public const string REG_REG_OK = "REG_OK";
        public const string REG_ALREADY_EXISTS = "REG_ALREADY_EXISTS";
        public const string REG_TRIAL_ALREADY_EXISTS = "REG_TRIAL_ALREADY_EXISTS";
        public const string REG_AWAITING_EMAILCONFIRMATION = "REG_AWAITING_EMAILCONFIRMATION";
        public const string REG_FAILED_ERROR = "REG_FAILED_ERROR";
        public const string REG_NOT_FOUND = "REG_NOT_FOUND";
        /// <summary>
        /// Negative, so it cannot clash with a real user count, which starts at 1.
        /// </summary>
        public const int REG_NUMUSERS_COMMAND_DELETE = -1;
        public const string REG_FROM_WOO_NEW = "REG_FROM_WOO_NEW";
        public const string REG_FROM_WOO_UPDATE = "REG_FROM_WOO_UPDATE";
        public const string REG_REGISTRATION_DELETED = "REG_REGISTRATION_DELETED";
        #endregion
        #region Tags
        public const string TAG_STOP = "TAG_STOP";
        public const string TAG_NOTHING_CHANGED = "TAG_NOTHING_CHANGED";
        public const string TAG_API_ERROR = "TAG_API_ERROR";
        public const string TAG_REG_BADJSONFILE = "TAG_REG_BADJSONFILE";
        #endregion
        #region Registration Types
        public const string REGTYPE_TRIAL = "T";
        /// <summary>
        /// LmRegService.GetNextExpiryDateFromRegType uses this span for trials and also falls back
        /// to it for any unknown RegType.
        /// </summary>
        public const int REG_NUMDAYS_REGTYPE_TRIAL = 30; // 30 days for a trial

        public const string REGTYPE_LIVE = "L";
        /// <summary>
        /// Live registrations get 45 days from today's UTC date when that method recalculates an
        /// expiry.
        /// </summary>
        public const int REG_NUMDAYS_REGTYPE_LIVE = 45;
        #endregion
        #region GLOBAL
        public const int REG_EXPIRYSAFETYMARGINDAYS_DEFAULT = 15; // Basically trial period at end of subscription before changing mode to expired        
        #endregion
        #region JUMPCODES
        public const int REG_JUMPCODEREC_NUMDAYS_DEFAULT = 60; // Days in the year when the next jumpcode applies (eg 60 days before expiry)        
        public const string REG_JUMPCODEREC_REGTYPETOAPPLY_DEFAULT = "L"; // Regtype to check that jumpcode applies (eg "L" = Live)        
        public const int REG_JUMPCODEREC_CODEVALIDDAYSFROMNEWCODE_DEFAULT = 45; // If we get a new code, check of existing code is valid for up to 45 days before expiry, else accept new code
        #endregion //JUMPCODES

        #region Webhook secrets
        /// <summary>
        /// Static and settable, so both are null until something assigns them, and then shared by
        /// every caller.
        /// </summary>
        public static string LmRegWebhookSecret { get; set; }
        public static string LmRegWebhookDevKey { get; set; }
        #endregion
        #region Helpers
        // Generic methods
        public static string Truncate(this string value, int maxChars)
        {
            // Extension method: null gives an empty string, and text longer than maxChars keeps
            // its first maxChars characters plus "...", so Truncate("abcdef", 4) returns "abcd..."
            // and a result can be up to maxChars + 3 characters long.
            if (value == null) return "";
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        public static string GetStartAndEndString(string value)
        {
            if (value == null) return "";
            string res = value;
            int len = res.Length;
            // Math.Min and Math.Max keep both Substring calls in range, showing up to four
            // characters from each end: "abcdefghij" gives "abcd...ghij", while a string of four
            // or fewer characters appears twice, as "abc" gives "abc...abc".
            return res.Substring(0, Math.Min(4, len)) + "..." + res.Substring(Math.Max(0, len - 4));
        }
        #endregion

        #region Enums
        /// <summary>
        /// Sort key choices for lists ordered by id, name or description.
        /// </summary>
        public enum enSortByIdNameDescription
        {
            id,
            name,
            description
        }
        #endregion
    }
}
