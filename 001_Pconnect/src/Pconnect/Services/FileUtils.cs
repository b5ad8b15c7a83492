/*
 * Moves transactions between a link-file folder and a hub connection, logging each step to a paged
 * console. Incoming messages and orders are parsed for their required keys and written unchanged
 * as IN-* files through WriteFile. ProcessNextLinkFile takes one OUT* file per call and sends it
 * as an attachment, message or order update according to a marker in its name. It then deletes the
 * file on success, leaves it for a retry, or has it renamed INVALID-*. The static Globals good and
 * bad counters are shared: ProcessNextLinkFile raises them, LogEvent pages by their sum, and
 * GetResponseIntervalSeconds sets the polling interval from the bad count.
 */
using Microsoft.AspNetCore.SignalR.Client;
using PconSrv.Shared.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Pconnect.Helpers;


namespace Pconnect.Services
{

    public class FileUtils
    {
        private MyAttachService _myAttachService;
        string _cylaraApiUrlBaseUrl;
        AuthService _authService;
        /// <summary>
        /// Holds the combined transaction count at which LogEvent last cleared the screen; it
        /// starts at zero.
        /// </summary>
        int _lastClearCount;
        public FileUtils(MyAttachService myAttachService, AuthService authService, string cylaraApiUrlBaseUrl)
        {
            _cylaraApiUrlBaseUrl = cylaraApiUrlBaseUrl;
            _myAttachService = myAttachService;
            _authService = authService;
            // Constructing an instance resets the shared static counters, so every new FileUtils
            // starts the good and bad totals again from zero.
            Globals.gGoodCount = Globals.gBadCount = 0;
        }
        /// <summary>
        /// Parses the message JSON only to require each key, then writes the raw text unchanged to
        /// an IN-*-M.txt file. A missing key throws from GetProperty and is caught below, so
        /// nothing is written. The outcome is logged. On return res.message holds the message uuid,
        /// or an empty string if parsing failed before it was read. The returned bool matches
        /// res.isOk.
        /// </summary>
        public async Task<bool> SaveFileMessageAsync(string msgJSON, ResultPack res)
        {
            string messageUuid = "";
            string sellerUserRef = "";
            string msgText = "";
            bool isok = false;
            res.isOk = false;
            try
            {
                string buyerUserRef;
                using (var jsonDoc = JsonDocument.Parse(msgJSON))
                {
                    JsonElement root = jsonDoc.RootElement;

                    JsonElement data = root.GetProperty("messageUuid");
                    messageUuid = data.GetString();
                    data = root.GetProperty("buyerTeamUuid");
                    string buyerTeamUuid = data.GetString();
                    data = root.GetProperty("sellerTeamUuid");
                    string sellerTeamUuid = data.GetString();
                    data = root.GetProperty("buyerUserRef");
                    buyerUserRef = data.GetString();
                    data = root.GetProperty("sellerUserRef");
                    sellerUserRef = data.GetString();
                    msgText = root.GetProperty("messageText").GetString();
                    string sentDateTime = root.GetProperty("sentDateTime").GetString();
                }

                string fileName = $"IN-{MyUtils.MakeDateTimeString()}-M.txt";
                isok = await WriteFile(msgJSON, fileName);


                if (isok)
                {
                    res.message = $"{DateTime.Now} New Message from Buyer Ref:{buyerUserRef} {msgText} File:{fileName}";
                    res.isOk = true;
                }
                else
                {
                    res.message = $"{DateTime.Now} [Failed] New Message from Buyer Ref:{sellerUserRef} {msgText} File:{fileName}";
                    res.isOk = false;
                }
            }
            catch(Exception ex)
            {
                // res.isOk was set false at the start, so a parse failure is logged as failed.
                res.message = $"{DateTime.Now} [Failed] New Message. error:{ex.Message} ";
            }
            isok = res.isOk;
            await LogEvent(res.message, isok);
            // The log text is replaced by the uuid only after logging, so callers get the
            // identifier, not the log line.
            res.message = messageUuid;
            return isok;

        }

        /// <summary>
        /// Unlike the message path, parsing and writing sit in separate try blocks. The order is
        /// written only when every key under "data" was read. The file name carries the order uuid,
        /// as IN-stamp-O-orderUuid.txt.
        /// </summary>
        public async Task<bool> SaveFileOrderAsync(string orderJSON, ResultPack res)
        {
            string orderUuid = "";
            string behalfOf = "";

            bool isok = false;
            res.isOk = false;
            try
            {
                using (var jsonDoc = JsonDocument.Parse(orderJSON))
                {
                    JsonElement root = jsonDoc.RootElement;
                    var data = root.GetProperty("data");

                    string buyerUserUuid = data.GetProperty("buyerUserUuid").GetString();
                    string sellerTeamUuid = data.GetProperty("sellerTeamUuid").GetString();
                    orderUuid = data.GetProperty("orderUuid").GetString();
                    behalfOf = data.GetProperty("behalfOf").GetString();
                }


                res.isOk = true;
            }
            catch (Exception ex)
            {
                // The interpolated {ex} puts the full exception text in the log, not just
                // ex.Message as the other failure lines do.
                res.message = $"{DateTime.Now} Failed. New Purchase Order:{orderUuid} Error:{ex}  ";
            }
            if (res.isOk)
            {
                try
                {
                    // orderUuid comes from the JSON. A value holding a path separator or another
                    // invalid file-name character makes WriteFile refuse the name and return
                    // false.
                    string fileName = $"IN-{MyUtils.MakeDateTimeString()}-O-{orderUuid}.txt";

                    isok = await WriteFile(orderJSON, fileName);
                    if (isok)
                    {
                        res.message = $"{DateTime.Now} New Purchase Order:{orderUuid} Surgeon:{behalfOf} File:{fileName}";
                        res.isOk = true;
                    }
                    else
                    {
                        res.message = $"{DateTime.Now} Failed. New Purchase Order:{orderUuid} Surgeon:{behalfOf} File:{fileName}";
                        res.isOk = false;
                    }
                }
                catch (Exception ex)
                {
                    res.message = $"{DateTime.Now} Failed. New Purchase Order. {ex.Message}";
                    res.isOk = false;
                }
            }
            isok = res.isOk;
            await LogEvent(res.message ?? "", isok);
            // As in the message path, callers read the order uuid from res.message, not the logged
            // text.
            res.message = orderUuid;
            return isok;
        }

        /// <summary>
        /// Writes one timestamped console line, red for failures and white otherwise, after a page
        /// clear when one is due. The colour stays set after the call, so later Console output
        /// takes the same colour until something changes it.
        /// </summary>
        public async Task LogEvent(string msg, bool isOk)
        {

            int count = Globals.gGoodCount +Globals.gBadCount;
            // Every 15 transactions the screen is cleared and the header redrawn, which keeps the
            // console to one page. For example, a combined count of 30 triggers a redraw, but 0
            // does not, and later lines at the same count do not clear it again.
            if (count > 0)
                if (count % Globals.TRANSACTIONSPERPAGE == 0 && count != _lastClearCount)
                {
                    _lastClearCount = count;
                    Console.Clear();
                    WriteScreenHeader(false, "");
                }
            string failMsg = isOk ? "" : "[Failed]";
            string line;
            string dateString = DateTime.Now.ToString("ddd, dd MMM HH:mm:ss");

            if (isOk)
            {
                Console.ForegroundColor = ConsoleColor.White;
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;

            }

            line = $"{dateString} {failMsg} {msg}";

            // The write runs as a thread-pool task and is awaited before returning, so lines from
            // one caller keep their order.
            await Task.Run(() => Console.WriteLine(line));
        }

        /// <summary>
        /// Clears the console and prints the green header with the version text, the config lines,
        /// the connection status and the running totals, then returns to white. Passing true
        /// restarts the page count at 0, and any other call adds one, so each clear made by
        /// LogEvent counts as a page.
        /// </summary>
        public void WriteScreenHeader(bool resetPageCount, string connectionStatusText)
        {
            Globals.gPageCount = resetPageCount ? 0 : Globals.gPageCount + 1;

            Console.Clear();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine($"{MyUtils.ln}");
            Console.WriteLine($" {Globals.PCONNECT_VERSIONTEXT}");
            foreach (string line in MyUtils.configInfoList)
            {
                Console.WriteLine(line);

            }
            Console.WriteLine(connectionStatusText);
            Console.WriteLine($"Previous Stats (Pages[{Globals.gPageCount}]) (Transactions Good[{Globals.gGoodCount}] Bad[{Globals.gBadCount}] Total[{Globals.gGoodCount + Globals.gBadCount}]) ");
            Console.WriteLine($"{MyUtils.ln}\n");
            Console.WriteLine("PRESS ESC TO QUIT");
            Console.ForegroundColor = ConsoleColor.White;
        }

        /// <summary>
        /// Picks the next polling interval in seconds. With any bad transaction it picks a retry
        /// interval: below ERRORCOUNT_TOCAUSELONGSLEEP, 30 seconds up to 10 failures and 60 from
        /// 11, and at or above it the long-sleep constant. With no failures it uses the normal
        /// interval, or the slow one once inactiveSeconds exceeds the inactivity threshold.
        /// </summary>
        public async Task<int> GetResponseIntervalSeconds(int currentIntervalSecs, int inactiveSeconds, bool alwaysDisplay)
        {
            int secs = Globals.INTERVAL_SECS_NORMAL;
            if (Globals.gBadCount > 0)
            {
                if (Globals.gBadCount < Globals.ERRORCOUNT_TOCAUSELONGSLEEP)
                {
                    // For example, 10 failures give 30 seconds and 11 give 60, as long as both
                    // counts are below the long-sleep threshold.
                    secs = Globals.gBadCount > 10 ? 60 : 30;
                }
                else
                {
                    secs = Globals.INTERVAL_SECS_LONGSLEEP;
                }
                // In the retry case the interval is logged on every call, not only when it
                // changes.
                await LogEvent($"Re-try interval : {secs} secs", true);
                Console.WriteLine("Press ESC to quit.");
            }
            else
            {
                if (inactiveSeconds > Globals.INACTIVITY_SECS_TOCAUSESLOWINTERVAL)
                {
                    secs = Globals.INTERVAL_SECS_SLOW;
                }
                // The normal or slow interval is logged only when it differs from
                // currentIntervalSecs or alwaysDisplay is set, so a steady interval stays quiet.
                if (secs != currentIntervalSecs || alwaysDisplay)
                {
                    await LogEvent($"Monitoring. Reponse time: {secs} seconds", true);
                    Console.WriteLine("Press ESC to quit.");
                }
            }
            return secs;
        }

        /// <summary>
        /// Writes content into the link folder and returns false instead of throwing. The name is
        /// joined to linkFileFolder by plain concatenation, so the folder setting must end with a
        /// separator. IsPlainFileName stops the name from reaching outside that folder.
        /// </summary>
        public async Task<bool> WriteFile(string content, string fileName)
        {
            string fullPathName = $"{MyUtils.linkFileFolder}{fileName}";
            bool isok = false;
            if (!IsPlainFileName(fileName))
            {
                await LogEvent($"[Failed] File not written. Invalid file name: {fileName}", isok);
                return isok;
            }
            try
            {
                await File.WriteAllTextAsync(fullPathName, content);
                isok = true;
            }
            catch (Exception e)
            {
                await LogEvent($"[Failed] File not written to {fullPathName}. Check folder. \nDetail:{e} ", isok);
            }
            return isok;
        }

        /// <summary>
        /// Accepts only a single file name. It must not be empty, "." or "..", and must contain no
        /// invalid file-name character and neither directory separator. For example, "IN-1-M.txt"
        /// passes while "../x.txt" and "a/b" fail.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName)
                && fileName != "." && fileName != ".."
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) < 0;
        }

        /// <summary>
        /// Reads and then deletes a file in the link folder and logs the read; the text itself is
        /// not returned. A file that does not exist still gives true, so true means only that
        /// nothing threw.
        /// </summary>
        public async Task<bool> ReadFile(string fileName)
        {
            string fullPathName = $"{MyUtils.linkFileFolder}{fileName}";
            bool isok = false;
            var result = "";
            try
            {
                if (File.Exists(fullPathName))
                {
                    var readText = await File.ReadAllTextAsync(fullPathName);
                    File.Delete(fullPathName);
                    result = $"Read Message {fullPathName}";
                    await LogEvent(result, true);
                }
                isok = true;
            }
            catch (Exception ex)
            {
                result = $"Could not read file {fullPathName}.  \nDetail:{ex} ";
                await LogEvent(result, isok);
            }
            return isok;
        }

        /// <summary>
        /// Handles at most one OUT* file per call, the first in name order, and always waits one
        /// second before returning. With no matching file the result stays isOk true with
        /// NOTHING_CHANGED.
        /// </summary>
        public async Task<ResultPack> ProcessNextLinkFile(string path, HubConnection hubConnection)
        {
            ResultPack res = new ResultPack { isOk = true, message = Globals.NOTHING_CHANGED };
            string fileFilter = "OUT*";
            string jsonText;
            bool isTransaction = false;
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                res.message = $"LinkDirectory does not exist:{path}";
            }
            try
            {
                FileInfo[] files = dir.GetFiles(fileFilter, SearchOption.TopDirectoryOnly);
                if (files.Any())
                {
                    // isOk is set false before dispatch, so a file that matches no marker ends the
                    // pass as a failure.
                    res.isOk = false;
                    isTransaction = false;

                    var file = files.OrderBy(f => f.Name).FirstOrDefault();

                    string fullPathName = $"{MyUtils.linkFileFolder}{file.Name}";

                    int p = file.Name.ToUpper().IndexOf("-A-");

                    // After "-A-" the name must hold a 36-character uuid, one separator character,
                    // and then the attachment name. A shorter name is no attachment, so with no
                    // other marker it is renamed INVALID-* below.
                    if (p > -1 && file.Name.Length > p + 3 + 37)
                    {
                        isTransaction = true;
                        // For example, for OUT-A- followed by a 36-character uuid and
                        // "_report.pdf", substr starts at the uuid and attFileName is "report.pdf"
                        // after the one separator is skipped.
                        string substr = file.Name.Substring(p+3);
                        var uuid = substr.Substring(0, 36);
                        var attFileName = substr.Substring(37);

                        res = await _myAttachService.PostAttachmentToCylara(uuid, fullPathName, attFileName);
                    }
                    // The three markers are checked independently. A name holding more than one
                    // sends the file once per marker, and res keeps the result of the last send.
                    p = file.Name.ToUpper().IndexOf("-M.");
                    if (p > -1)
                    {
                        isTransaction = true;
                        // Its a Message
                        jsonText = await File.ReadAllTextAsync(fullPathName);
                        res = await SendMessageToBuyer(hubConnection, jsonText, file.Name);
                    }
                    p = file.Name.ToUpper().IndexOf("-O-");
                    if (p > -1)
                    {
                        isTransaction = true;
                        // Its an Update to an Open Order
                        jsonText = await File.ReadAllTextAsync(fullPathName);
                        res = await SendOrderUpdateToBuyer(hubConnection, jsonText, file.Name);
                    }

                    // A sent file is deleted so it is not sent again. A file that could not be sent
                    // stays in place and is retried on the next pass; one refused for its content
                    // was renamed INVALID-* by the send method.
                    if (res.isOk)
                    {
                        var temp = await DeleteLinkFile(file.Name);
                        if (!temp.isOk)
                        {
                            res.isOk = temp.isOk;
                            res.message = temp.message;
                        }
                        // A successful send counts as good even when deleting the file afterwards
                        // fails.
                        Globals.gGoodCount++;
                    }
                    else
                    {
                        Globals.gBadCount++;
                    }
                    if (!isTransaction)
                    {
                        Globals.gBadCount++;
                        res.message = "File in linkfiles folder renamed ''INVALID-''"+ file.Name;
                        var temp = await RenameLinkFile(file.Name, ("INVALID-" + file.Name));
                        res.isOk = temp.isOk;
                    }




                }
                // The pause follows every pass, including empty ones, which paces a caller that
                // loops on this method.
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                // Any exception here leaves the file in place and counts one bad transaction. That
                // includes a failed file read and a failure from the attachment service.
                res.message = $"Failed attempting to read Files in the LinkFolder. {ex.Message}";
                res.isOk = false;
                Globals.gBadCount++;
            }
            return res;

        }

        /// <summary>
        /// Sends the parsed document to the hub method MessageFmSeller with this instance's seller
        /// uuid and the file name, but only when the file's sellerTeamUuid matches
        /// MyUtils.sellerTeamUuid. A failed send leaves isOk false and the file untouched, so
        /// ProcessNextLinkFile tries it again on a later pass.
        /// </summary>
        private async Task<ResultPack> SendMessageToBuyer(HubConnection hubConnection, string messageJson, string fileName)
        {
            ResultPack res = new ResultPack();
            res.isOk = false;
            try
            {
                // The using declaration keeps jsonDoc alive until the method ends, which the send
                // below needs because it passes the document itself.
                using var jsonDoc = JsonDocument.Parse(messageJson);
                JsonElement root = jsonDoc.RootElement;

                JsonElement data = root.GetProperty("messageUuid");
                string messageUuid = data.GetString();
                data = root.GetProperty("buyerTeamUuid");
                string buyerTeamUuid = data.GetString();
                data = root.GetProperty("sellerTeamUuid");
                string sellerTeamUuid = data.GetString();

                // A file for another seller team is refused and renamed INVALID-*, so it does not
                // block the files behind it.
                if (MyUtils.sellerTeamUuid != sellerTeamUuid)
                {
                    res.message = $"LinkFile Mismatch. SellerTeamID in file {sellerTeamUuid}. Does not match  this Pconnect parameter {MyUtils.sellerTeamUuid}   ";
                    res.isOk = false;
                    res.message += " " + (await RenameLinkFile(fileName, "INVALID-" + fileName)).message;
                }
                else
                {
                    res.isOk = true;
                }
                if (res.isOk)
                {
                    try
                    {
                        await hubConnection.SendAsync("MessageFmSeller",
                            MyUtils.sellerTeamUuid, jsonDoc, fileName);
                        res.message = $"message sent to Buyer. {fileName}";
                    }
                    catch (Exception ex)
                    {
                        res.isOk = false;
                        res.message = $"Unable to connect to the Tcon Server right now. {ex.Message}";
                    }
                }
            }
            catch (Exception ex)
            {

                res.isOk = false;
                res.message = $"Error in SendMessageToBuyer. {ex}";
                // Text that does not parse may still be being written and is retried; a missing
                // key or value would fail on every pass, so that file is renamed INVALID-*.
                if (ex is not JsonException)
                    res.message += " " + (await RenameLinkFile(fileName, "INVALID-" + fileName)).message;
            }
            return res;

        }

        /// <summary>
        /// Follows the same flow as SendMessageToBuyer, read by orderUuid and sent to
        /// OrderUpdateFmSeller. A file for another seller team, or one with a missing key, is
        /// renamed INVALID-*, while text that does not parse is left to be retried.
        /// </summary>
        private async Task<ResultPack> SendOrderUpdateToBuyer(HubConnection hubConnection, string orderJson, string fileName)
        {
            ResultPack res = new ResultPack();
            res.isOk = false;
            try
            {
                using var jsonDoc = JsonDocument.Parse(orderJson);
                JsonElement root = jsonDoc.RootElement;

                JsonElement data = root.GetProperty("orderUuid");
                string orderUuid = data.GetString();
                data = root.GetProperty("buyerTeamUuid");
                string buyerTeamUuid = data.GetString();
                data = root.GetProperty("sellerTeamUuid");
                string sellerTeamUuid = data.GetString();

                if (MyUtils.sellerTeamUuid != sellerTeamUuid)
                {
                    res.message = $"LinkFile Mismatch. SellerTeamID in file {sellerTeamUuid}. Does not match  this Pconnect parameter {MyUtils.sellerTeamUuid}   ";
                    res.isOk = false;
                    res.message += " " + (await RenameLinkFile(fileName, "INVALID-" + fileName)).message;
                }
                else
                {
                    res.isOk = true;
                }
                if (res.isOk)
                {
                    try
                    {
                        await hubConnection.SendAsync("OrderUpdateFmSeller",
                            MyUtils.sellerTeamUuid, jsonDoc, fileName);
                        res.message = $"order update sent to Buyer. {fileName}";
                    }
                    catch (Exception ex)
                    {
                        res.isOk = false;
                        res.message = $"Unable to connect to the Tcon Server right now. {ex.Message}";
                    }
                }
            }
            catch (Exception ex)
            {

                res.isOk = false;
                res.message = $"Error in SendOrderUpdateToBuyer. {ex}";
                if (ex is not JsonException)
                    res.message += " " + (await RenameLinkFile(fileName, "INVALID-" + fileName)).message;
            }
            return res;

        }

        /// <summary>
        /// Renames by reading the text, deleting the old file and writing the new one. If the
        /// source file does not exist, nothing changes and res comes back as constructed, with
        /// neither isOk nor message set here.
        /// </summary>
        public async Task<ResultPack> RenameLinkFile(string fileName, string newFileName)
        {
            string fullPathName = $"{MyUtils.linkFileFolder}{fileName}";
            string newFullPathName = $"{MyUtils.linkFileFolder}{newFileName}";
            string fileContent = "";
            ResultPack res = new ResultPack();
            try
            {
                if (File.Exists(fullPathName))
                {
                    await Task.Run(() => fileContent = File.ReadAllText(fullPathName));
                    await Task.Run(() => File.Delete(fullPathName));
                    await Task.Run(() => File.WriteAllText(newFullPathName, fileContent));
                    res.message = $"LinkFile renamed. From:{fileName} To:{newFileName}";
                    res.isOk = true;
                }
            }
            catch (Exception ex)
            {
                res.message = $"Unable to rename linkFile {fullPathName}  to:{newFileName}";
                res.message += $" \nDetail:{ex.Message} ";
                res.isOk = false;
            }
            return res;
        }

        /// <summary>
        /// Like RenameLinkFile, a missing file leaves res as constructed with isOk unset.
        /// ProcessNextLinkFile copies that result into its own whenever isOk is not true.
        /// </summary>
        public async Task<ResultPack> DeleteLinkFile(string fileName)
        {
            string fullPathName = $"{MyUtils.linkFileFolder}{fileName}";
            ResultPack res = new ResultPack();
            try
            {
                if (File.Exists(fullPathName))
                {
                    await Task.Run(() => File.Delete(fullPathName));
                    res.message = $"LinkFile deleted. {fullPathName}";
                    res.isOk = true;
                }
            }
            catch (Exception ex)
            {
                res.message = $"Unable to delete linkFile {fullPathName}";
                res.message += $" \nDetail:{ex.Message} ";
                res.isOk = false;
            }
            return res;
        }

        /// <summary>
        /// Deletes the outgoing file that the buyer acknowledged. The name is checked first, so one
        /// that is not a single file name is refused before any path is touched. A file already
        /// gone returns res as constructed.
        /// </summary>
        public async Task<ResultPack> BuyerAcknowledgedOk(string fileName)
        {
            string fullPathName = $"{MyUtils.linkFileFolder}{fileName}";
            ResultPack res = new ResultPack();
            if (!IsPlainFileName(fileName))
            {
                res.message = $"Transaction to buyer acknowledged. Invalid file name {fileName}";
                res.isOk = false;
                return res;
            }
            try
            {
                if (File.Exists(fullPathName))
                {
                    await Task.Run(() => File.Delete(fullPathName));
                    res.message = $"Transaction to buyer acknowledged. {fileName}";
                    res.isOk = true;
                }
            }
            catch (Exception ex)
            {
                res.message = $"Transaction to buyer acknowledged. But could not delete file {fileName}";
                res.message += $" \nDetail:{ex.Message} ";
                res.isOk = false;
            }
            return res;
        }
    }
}
