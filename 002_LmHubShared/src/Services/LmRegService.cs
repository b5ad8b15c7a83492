/*
 * Implements the registration helpers: three JSON parsers turn webhook and client payloads into
 * LmReg_WooOrder, LmRegRequest and LmRegDTO objects, an HMAC-SHA1 function signs data, and a chain
 * of cleaners normalises company names. Each parser takes a ResultPack from the caller, sets isOk
 * false first and true only when every read succeeds, and on an exception records the last field
 * it was reading, so the caller inspects res instead of catching. The parsers do their work inside
 * Task.Run and accept payloads with or without a top-level "data" wrapper. CleanCompanyName calls
 * CleanString, which calls SafeString.
 */
using LmHub.Shared.Classes;
using LmHub.Shared.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LmHub.Shared.Services
{
    public class LmRegService : ILmRegService
    {
        public LmRegService()
        {
            // Starts at 15 days.
            ExpirySafetyMarginDays = 15;
        }
        public int ExpirySafetyMarginDays { get; set; }

        #region HMAC - allow HMAC to be calculated

        public string CalcHashHMACSHA1P(string key, string dataToSign)
        {
            // Key and data are both encoded as UTF-8 before hashing, so the other side must use
            // the same encoding to get a matching signature.
            var hmac = new HMACSHA1(key: Encoding.UTF8.GetBytes(key));
            byte[] signBuffer = Encoding.UTF8.GetBytes(dataToSign);
            byte[] hmacBytes = hmac.ComputeHash(signBuffer);

            // HMAC-SHA1 gives 20 bytes, which Base64 turns into a 28-character string ending in
            // one '='.
            string hmacBase64 = Convert.ToBase64String(hmacBytes);
            return hmacBase64;
        }
        #endregion

        #region REGISTRATIONS - WooCommerce

        public async Task<LmHub.Shared.Models.LmRegRequest> ParseRegRequestJSON(string json, ResultPack res)
        {
            LmHub.Shared.Models.LmRegRequest lmReg = new LmHub.Shared.Models.LmRegRequest();
            JsonElement jeRoot;
            JsonElement je;
            // Starts as failed, so an exception anywhere inside the Task.Run leaves isOk false.
            res.isOk = false;
            // token names the field being read; it starts at "data", so a JSON syntax error is
            // reported as LastField:data.
            var token = "data";
            await Task.Run(() =>
            {
                try
                {
                    using JsonDocument doc = JsonDocument.Parse(json);
                    jeRoot = doc.RootElement;
                    // Got a problem because root now starts with "data" so need to step down a level of root is there
                    var element = new JsonElement();
                    // Payloads may arrive wrapped as {"data": {...}} or flat; when the wrapper is
                    // present the fields are read one level down.
                    bool flag = jeRoot.TryGetProperty("data", out element);
                    if (flag)
                    {
                        jeRoot = element;
                    }
                    res.message = "ParseRegRequestJSON: ";
                    token = "RegCode";
                    if (jeRoot.TryGetProperty("RegCode", out je))
                    {
                        // An empty or null RegCode becomes "0" rather than failing; only a missing
                        // property counts as an error.
                        lmReg.RegCode = string.IsNullOrEmpty(je.GetString()) ? "0" : je.GetString().Trim();
                    }
                    else
                    {
                        // Sets "X" so the message built in the catch shows RegCode:X, then throws,
                        // which skips every later field.
                        lmReg.RegCode = "X";
                        throw new ArgumentException("Missing field RegCode in Json", "RegCode");
                    }
                    token = "CompanyName";
                    if (jeRoot.TryGetProperty("CompanyName", out je))
                    {
                        // CleanCompanyName throws on a JSON null, which the catch reports with
                        // LastField CompanyName.
                        lmReg.CompanyName = CleanCompanyName(je.GetString());
                    }
                    token = "Email";
                    if (jeRoot.TryGetProperty("Email", out je))
                    {
                        lmReg.Email = je.GetString();
                    }
                    token = "RegType";
                    if (jeRoot.TryGetProperty("RegType", out je))
                    {
                        // A blank RegType defaults to live; a missing property leaves it null.
                        lmReg.RegType = string.IsNullOrEmpty(je.GetString()) ? Sd.REGTYPE_LIVE : je.GetString();
                    }
                    token = "AppBuildNo";
                    if (jeRoot.TryGetProperty("AppBuildNo", out je))
                    {
                        lmReg.AppBuildNo = je.GetString();
                    }
                    token = "Edition";
                    if (jeRoot.TryGetProperty("Edition", out je))
                    {
                        lmReg.Edition = je.GetString();
                    }
                    token = "NumUsers";
                    if (jeRoot.TryGetProperty("NumUsers", out je))
                    {
                        // GetInt32 throws if the value is not a number that fits an int, for
                        // example "5" sent as a string, and that fails the whole parse.
                        lmReg.NumUsers = je.GetInt32();
                    }
                    token = "LabId";
                    if (jeRoot.TryGetProperty("LabId", out je))
                    {
                        lmReg.LabId = je.GetInt32();
                    }
                    token = "EmailConfirmed";
                    if (jeRoot.TryGetProperty("EmailConfirmed", out je))
                    {
                        lmReg.EmailConfirmed = je.GetInt32();
                    }

                    res.isOk = true;
                }
                catch (Exception e)
                {
                    // Appends, so the message keeps the "ParseRegRequestJSON: " prefix when
                    // parsing got that far; fields read before the failure stay set on the
                    // returned object.
                    res.message += "Error in JsonRequest:" +
                        $"RegCode:{lmReg.RegCode} LastField:{token} Err:{e.Message}  ";
                    res.tag = Sd.TAG_REG_BADJSONFILE;
                }
            });
            // The tag is only set in the catch, but a tag already present on the incoming res also
            // triggers this extra text, so callers should pass a fresh ResultPack.
            if (res.tag == Sd.TAG_REG_BADJSONFILE) { res.message += "Error in JsonRequest. Tag:TAG_REG_BADJSONFILE"; }
            return lmReg;
        }

        // Called by the Webhook when WooCommerce publishes an order to LmReg
        public async Task<LmReg_WooOrder> ParseWooRegRequestJSON(string json, ResultPack res)
        {
            LmHub.Shared.Models.LmReg_WooOrder lmReg = new LmHub.Shared.Models.LmReg_WooOrder();
            JsonElement jeRoot;
            JsonElement je;
            JsonElement jeBilling;

            res.isOk = false;
            var token = "data";
            // Runs the raw-text scan first so it sets RegType, Edition and NumUsers; matching JSON
            // fields read afterwards overwrite those values.
            await GetProdInfoAndNumUsers(json, lmReg);
            await Task.Run(() =>
            {
                try
                {
                    using JsonDocument doc = JsonDocument.Parse(json);
                    jeRoot = doc.RootElement;
                    // Got a problem because root now starts with "data" so need to step down a level of root is there
                    var element = new JsonElement();
                    bool flag = jeRoot.TryGetProperty("data", out element);
                    if (flag)
                    {
                        jeRoot = element;
                    }
                    res.message = "ParseRegRequestJSON: ";
                    token = "customer_id";
                    if (jeRoot.TryGetProperty("customer_id", out je))
                    {
                        lmReg.CustId = je.GetInt32();
                    }
                    token = "billing";
                    // Company and email come from the nested billing object; without it both stay
                    // null.
                    if (jeRoot.TryGetProperty("billing", out jeBilling))
                    {
                        token = "company";
                        if (jeBilling.TryGetProperty("company", out je))
                        {
                            lmReg.CompanyName = CleanCompanyName(je.GetString());
                        }
                        token = "Email";
                        if (jeBilling.TryGetProperty("email", out je))
                        {
                            // Email is upper-cased and trimmed here, the same way LmReg stores it.
                            lmReg.Email = je.GetString().ToUpper().Trim();
                        }
                    }
                    token = "RegType";
                    if (jeRoot.TryGetProperty("RegType", out je))
                    {
                        lmReg.RegType = string.IsNullOrEmpty(je.GetString()) ? Sd.REGTYPE_LIVE : je.GetString();
                    }
                    token = "Edition";
                    if (jeRoot.TryGetProperty("Edition", out je))
                    {
                        lmReg.Edition = je.GetString();
                    }
                    token = "NumUsers";
                    if (jeRoot.TryGetProperty("NumUsers", out je))
                    {
                        // An explicit NumUsers field wins over the count found by the text scan.
                        lmReg.NumUsers = je.GetInt32();
                    }
                    res.isOk = true;
                }
                catch (Exception e)
                {
                    res.message += "Error in ParseWooRegRequestJSON:" +
                        $"CustId:{lmReg.CustId} LastField:{token} Err:{e.Message}  ";
                    res.tag = Sd.TAG_REG_BADJSONFILE;
                }
            });
            if (res.tag == Sd.TAG_REG_BADJSONFILE) { res.message += "Error Tag:TAG_REG_BADJSONFILE"; }
            return lmReg;
        }

        // Uses searches in Raw Json to find matches for house/enterprise & specific subscription types
        public async Task<ResultPack> GetProdInfoAndNumUsers(string json, LmReg_WooOrder r)
        {
            // Always returns isOk true; json must not be null or ToUpper throws before any check.
            ResultPack res = new ResultPack() { isOk = true };
            r.Edition = "";
            // Upper-casing makes the product and user-count searches case-insensitive.
            json = json.ToUpper();
            r.RegType = Sd.REGTYPE_LIVE; // "L";

            #region Products
            if (json.Contains("LABMANAGER STANDARD")) { r.RegType = Sd.REGTYPE_LIVE; }
            if (json.Contains("UPGRADE LABMANAGER")) { r.RegType = Sd.REGTYPE_LIVE; }
            if (json.Contains("MIVEDEX LAB MANAGER")) { r.RegType = Sd.REGTYPE_LIVE; }
            if (json.Contains("MIVEDEX ENTERPRISE")) { r.RegType = Sd.REGTYPE_LIVE; }

            #endregion
            #region NumUsers
            r.NumUsers = 1;
            await Task.Run(() =>
            {
                string xstring;
                // Checks "X 1" to "X 49" in ascending order and keeps the last match, so the
                // highest one found wins: text containing "X 25" matches both "X 2" and "X 25" and
                // yields 25. With no match NumUsers stays 1.
                for (int i = 1; i < 50; i++)
                {
                    xstring = "X " + i.ToString();
                    r.NumUsers = json.Contains(xstring) ? i : r.NumUsers;
                }
            });
            #endregion
            return res;
        }
        #endregion

        #region GetNewExpiryDate

        public DateTime GetNextExpiryDateFromRegType(string regType)
        {

            // Based on today's UTC date at midnight, so the result carries no time of day.
            DateTime dateNext = DateTime.UtcNow.Date;
            switch (regType)
            {
                case Sd.REGTYPE_TRIAL:
                    dateNext = dateNext.AddDays(Sd.REG_NUMDAYS_REGTYPE_TRIAL);
                    break;
                case Sd.REGTYPE_LIVE:
                    dateNext = dateNext.AddDays(Sd.REG_NUMDAYS_REGTYPE_LIVE);
                    break;
                // Any other RegType, including null, gets the trial span of 30 days.
                default:
                    dateNext = dateNext.AddDays(Sd.REG_NUMDAYS_REGTYPE_TRIAL);
                    break;
            }
            return dateNext;
        }

        public async Task<LmRegDTO> ParseRegResponseJSON(string json, ResultPack res)
        {
            LmHub.Shared.Models.LmRegDTO lmReg = new LmHub.Shared.Models.LmRegDTO();
            JsonElement jeRoot;
            JsonElement je;

            // Unlike the request parser, no field is mandatory here, and the catch replaces
            // res.message instead of appending and sets no tag.
            res.isOk = false;
            var txt = "";
            await Task.Run(() =>
            {
                try
                {
                    using JsonDocument doc = JsonDocument.Parse(json);
                    jeRoot = doc.RootElement;
                    // Got a problem because root now starts with "data" so need to step down a level of root is there
                    var element = new JsonElement();
                    bool flag = jeRoot.TryGetProperty("data", out element);
                    if (flag)
                    {
                        jeRoot = element;
                    }
                    txt = "RegCode";
                    if (jeRoot.TryGetProperty("RegCode", out je))
                    {
                        // RegCode is taken as it is, without the trimming or the "0" default used
                        // for requests.
                        lmReg.RegCode = je.GetString();
                    }
                    txt = "LabId";
                    if (jeRoot.TryGetProperty("LabId", out je))
                    {
                        lmReg.LabId = je.GetInt32();
                    }
                    txt = "CompanyName";
                    if (jeRoot.TryGetProperty("CompanyName", out je))
                    {
                        lmReg.CompanyName = CleanCompanyName(je.GetString());
                    }
                    txt = "Email";
                    if (jeRoot.TryGetProperty("Email", out je))
                    {
                        lmReg.Email = je.GetString();
                    }
                    txt = "RegType";
                    if (jeRoot.TryGetProperty("RegType", out je))
                    {
                        lmReg.RegType = je.GetString();
                    }
                    txt = "RegCheckInterval";
                    if (jeRoot.TryGetProperty("RegCheckInterval", out je))
                    {
                        // RegCheckInterval always ends up set: missing, null or empty all become
                        // daily.
                        lmReg.RegCheckInterval = string.IsNullOrEmpty(je.GetString()) ? Sd.REG_CHECK_INTERVAL_D : je.GetString();
                    }
                    else
                    {
                        lmReg.RegCheckInterval = Sd.REG_CHECK_INTERVAL_D;
                    }
                    txt = "AppBuildNo";
                    if (jeRoot.TryGetProperty("AppBuildNo", out je))
                    {
                        lmReg.AppBuildNo = je.GetString();
                    }
                    txt = "Edition";
                    if (jeRoot.TryGetProperty("Edition", out je))
                    {
                        lmReg.Edition = je.GetString();
                    }
                    txt = "NumUsers";
                    if (jeRoot.TryGetProperty("NumUsers", out je))
                    {
                        lmReg.NumUsers = je.GetInt32();
                    }
                    txt = "EmailConfirmed";
                    if (jeRoot.TryGetProperty("EmailConfirmed", out je))
                    {
                        lmReg.EmailConfirmed = je.GetInt32();
                    }
                    txt = "ResultCode";
                    if (jeRoot.TryGetProperty("ResultCode", out je))
                    {
                        lmReg.ResultCode = je.GetString();
                    }
                    res.isOk = true;
                }
                catch (Exception e)
                {
                    res.message = res.message = "Error in ParseRegResponseJSON: " +
                        $"RegCode:{lmReg.RegCode} LastJSONfield:{txt} Err:{e.Message}  ";
                }
            });
            return lmReg;
        }

        public string CleanString(string strIn)
        {
            // Replace invalid characters with empty strings.
            string strRes = "";
            // Null is treated as empty so the regex never receives null.
            strIn = string.IsNullOrEmpty(strIn) ? "" : strIn;
            try
            {
                // Removes each '&' together with the single character after it when that character
                // is not a letter, digit, underscore, '.', '@' or '-': "A& B" becomes "AB" while
                // "A&B" is left alone. The 1.5-second timeout bounds matching, and on timeout the
                // result is empty.
                strRes =
                  Regex.Replace(strIn, @"&[^\w\.@-]", "",
                                       RegexOptions.None, TimeSpan.FromSeconds(1.5));
            }
            // If we time out when replacing invalid characters, 
            // return an empty string.
            catch (RegexMatchTimeoutException) { strRes = string.Empty; }
            return SafeString(strRes).Trim(); ;
        }

        public string SafeString(string stringvalue)
        {
            // Round-trips through Encoding.Default, which on .NET Core is UTF-8, so unpaired
            // surrogate characters come back as the U+FFFD replacement character while other text
            // is unchanged; the Trim call means a null input throws.
            byte[] bytes = Encoding.Default.GetBytes(stringvalue.Trim());
            string tempString = Encoding.Default.GetString(bytes);
            return tempString;
        }
        public string CleanCompanyName(string strIn)
        {
            string strRes = "";
            // Null input throws here, so callers must pass a string; "&" becomes "AND" before
            // CleanString runs, so "Smith & Co" ends as "SMITH AND CO" instead of losing the
            // ampersand.
            strIn = strIn.ToUpper();
            strIn = strIn.Replace("&", "AND");
            strRes = CleanString(strIn);
            return SafeString(strRes).Trim().ToUpper();
        }

        #endregion


    }
}
