/*
 * Holds process-wide settings as mutable statics that start from the Globals defaults and are
 * overwritten by positional command-line arguments. ReadCmdLineArgs records each setting in
 * configInfoList, with the credentials masked, and tries to create the link folder. It returns
 * false only if that creation throws. linkFileFolder stays null until ReadCmdLineArgs runs, and
 * MyAttachService builds its download paths from it. MakeDateTimeString gives local-time stamps
 * for file names, and PromptConfirmation reads one key from the console.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Pconnect.Helpers
{
    public static class MyUtils
    {
        public const string cr = "\n";
        public static string labManagerEmail = Globals.labManagerEmail_default;
        public static string labManagerPw = Globals.labManagerPw_default;
        public static string sellerTeamUuid = Globals.sellerTeamUuid_default;
        public static readonly string ln = new string('-', 61);
        public static List<string> configInfoList = new List<string>();
        public static string testOutFileName = "testmessage.txt";
        public static DateTime startDateTime;
        public static string linkFileFolder;
        public static string pconServerUrl = Globals.pconServerUrl;
        public static string cylaraApiUrlBaseUrl = Globals.cylaraApiUrlBaseUrl;

        /// <summary>
        /// The result is 8 date digits, a dash, then 9 digits of hours, minutes, seconds and
        /// milliseconds. The fixed width makes names built from it sort in time order.
        /// </summary>
        public static string MakeDateTimeString()
        {
            return DateTime.Now.ToString("yyyyMMdd-HHmmssfff");
        }

        /// <summary>
        /// Only the Y key returns true, with or without Shift; any other key, Enter included,
        /// returns false. ReadKey(false) echoes the key, and the WriteLine moves past it.
        /// </summary>
        public static bool PromptConfirmation(string confirmText)
        {
            Console.Write(confirmText + " [y/n] : ");
            ConsoleKey response = Console.ReadKey(false).Key;
            Console.WriteLine();
            return (response == ConsoleKey.Y);
        }

        /// <summary>
        /// Every setting ends up with either an argument value or its default. An argument beyond
        /// the sixth is ignored.
        /// </summary>
        public static bool ReadCmdLineArgs(string[] args)
        {
            bool isOk = true;
            // Arguments are positional: seller team, email, password, folder, relay server url,
            // marketplace api url; each missing one keeps its default.
            if (args.Length > 0)
            {
                sellerTeamUuid = args[0]; 
                configInfoList.Add("args[0] SellerTeamUuid:" + sellerTeamUuid);
            }
            else
                configInfoList.Add("args[0] SellerTeamUuid:" + sellerTeamUuid + " (default)");
            if (args.Length > 1)
            {
                labManagerEmail = args[1];
                configInfoList.Add("args[1] LabManagerEmail: ###########");
            }
            else
                configInfoList.Add("args[1] LabManagerEmail: " + labManagerEmail.Substring(0, 3) + "#########" + labManagerEmail.Substring(labManagerEmail.Length - 5) + " (default)" );
            if (args.Length > 2)
            {
                labManagerPw = args[2];
                configInfoList.Add("args[2] LabManagerPw: ###########");
            }
            else
                configInfoList.Add("args[2] LabManagerPw: ###########" + " (default)");
            if (args.Length > 3)
            {
                linkFileFolder = args[3].Trim();
                // A trailing separator is added because callers build file paths by plain
                // concatenation.
                if (!linkFileFolder.EndsWith(Path.DirectorySeparatorChar))
                    linkFileFolder += Path.DirectorySeparatorChar;
                configInfoList.Add("args[3] Link Folder:" + linkFileFolder);
            }
            else
            {
                // The result is a LinkFiles folder beside the application's base directory.
                // Path.Combine leaves the ".." segment in the string rather than resolving it.
                linkFileFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "LinkFiles") + Path.DirectorySeparatorChar;
                configInfoList.Add("args[3] Link Folder:" + linkFileFolder + " (default)");
            }
            if (args.Length > 4)
            {
                pconServerUrl = args[4].Trim();
                configInfoList.Add("args[4] PconServerUrl:" + pconServerUrl);
            }
            else
                configInfoList.Add("args[4] PconServerUrl:" + pconServerUrl + " (default)");
            if (args.Length > 5)
            {
                cylaraApiUrlBaseUrl = args[5].Trim();
                configInfoList.Add("args[5] MarketplaceApiUrl:" + cylaraApiUrlBaseUrl);
            }
            else
                configInfoList.Add("args[5] MarketplaceApiUrl:" + cylaraApiUrlBaseUrl + " (default)");

            if (!File.Exists(linkFileFolder))
            {
                try
                {
                // CreateDirectory also creates missing parent folders, and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(linkFileFolder);
                }
                 catch(Exception e)
                {
                    Console.WriteLine($"Could not create directory: {linkFileFolder} Detail:{e}");
                    // The failure is printed and reported through the return value rather than
                    // thrown.
                    isOk = false;
                }
            }

            return isOk;
        }
    }
}
