namespace Pconnect
{
    public static class Globals
    {
        public static int gGoodCount;               // successful confirmations and other types of messages
        public static int gBadCount;                // total number of bad returns = failures on API calls etc
        public static int gPageCount;               // screen pages redrawn since the header was last reset
        public static int gInactiveSeconds;         // how many seconds have we been inactive on the server

        public const string PCONNECT_VERSIONTEXT = "PConnect V0.020";
        public const string pconServerUrl = "https://pconnectserver.example";
        public const string cylaraApiUrlBaseUrl = "https://api.cylara.com";
        public const string labManagerEmail_default = "labmanager@lab.example";
        public const string labManagerPw_default = "YOUR_LAB_MANAGER_PASSWORD";
        public const string sellerTeamUuid_default = "YOUR_SELLER_TEAM_UUID";

        /// <summary>
        /// Number of transactions shown on one screen page before LogEvent redraws the header.
        /// </summary>
        public const int TRANSACTIONSPERPAGE = 15;

        public const int INTERVAL_SECS_NORMAL = 6;   // Check transactions with cylara server every 6 seconds
        public const int INACTIVITY_SECS_TOCAUSESLOWINTERVAL = 10 * 60;  // if no activity to report for 10 minutes, keep checking but slow down the interval
        public const int INACTIVITY_SECS_TOCAUSE_FAILSAFE_RECONNECT = 60 * 60 * 24;   // no activity for a day? reconnect cylara to make sure we are still connected as expected
        public const int INTERVAL_SECS_SLOW = 10;    // check every 10 seconds on no activity for 10 minutes or more
        /// <summary>
        /// 360 errors at the 10-second slow interval add up to one hour.
        /// </summary>
        public const int ERRORCOUNT_TOCAUSELONGSLEEP = 360;   // this is the equivalent of an hour of 10 second sleeps
        public const int INTERVAL_SECS_LONGSLEEP = 600;     // idle ten minutes
        /// <summary>
        /// 432 errors at the 10-second slow interval add up to 72 minutes.
        /// </summary>
        public const int ERRORCOUNT_TOCAUSE_APPLICATIONSTOP = 432;
        public const string NOTHING_CHANGED = "NOTHING_CHANGED";

    }
}
