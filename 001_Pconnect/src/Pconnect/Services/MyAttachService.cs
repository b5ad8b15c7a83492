/*
 * Moves order attachments between the local link folder and the remote API at
 * _cylaraApiUrlBaseUrl. GetAttachmentsListForOrderAsync parses an order JSON and replaces
 * attachmentFileList with its files. The two download methods build a timestamped, sanitised file
 * name in MyUtils.linkFileFolder and hand a bearer-authorised RestSharp request to
 * MyDownloadDataAsync, which writes the body to disk. PostAttachmentToCylara sends a file as a
 * multipart PATCH. Each RestSharp request reads the token from the shared AuthService when it is
 * built. The other calls go through the injected HttpClient. Most methods report their outcome
 * through a ResultPack's isOk and message instead of throwing.
 */
using PconSrv.Shared.Models;
using RestSharp;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using Pconnect.Helpers;
using PconSrv.Shared.Classes;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;

namespace Pconnect.Services
{
    public class MyAttachService 
    {
        /// <summary>
        /// LoginToBeRepurposed fills this with the login email and seller team, and with the token
        /// on success.
        /// </summary>
        public UserModel _userModel;
        string _cylaraApiUrlBaseUrl = "";
        private AuthService _authService;

        public MyAttachService(AuthService authService, string cylaraApiUrlBaseUrl, HttpClient httpClient)
        {
            _userModel = new UserModel();
            _authService = authService;
            _cylaraApiUrlBaseUrl = cylaraApiUrlBaseUrl;
            _httpClient = httpClient;
            // The new Uri throws on a relative or malformed string. HttpClient also refuses a
            // BaseAddress change once it has sent a request, so the client passed in must be
            // unused.
            httpClient.BaseAddress = new Uri(cylaraApiUrlBaseUrl);
            attachmentFileList = new List<AttachmentFile>();
        }

        /// <summary>
        /// Trims the value and round-trips it through Encoding.Default bytes. A null argument
        /// throws at Trim.
        /// </summary>
        private string SafeString(string stringvalue)
        {
            byte[] bytes = Encoding.Default.GetBytes(stringvalue.Trim());
            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars with an underscore, so
        /// the result holds no directory separator; null gives an empty string. For example,
        /// "a/b:c" becomes "a_b_c" on Windows. On Linux only '/' and NUL are invalid there, so it
        /// becomes "a_b:c".
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            char[] chars = (value ?? "").ToCharArray();
            char[] invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }

        /// <summary>
        /// One entry of the order's files array. fileAttachmentType is read from the JSON key
        /// spelled "fileAttachementType".
        /// </summary>
        public class AttachmentFile
        {
            public string path { get; set; }
            public string filename { get; set; }
            public int fileAttachmentType { get; set; }
        }

        public class AttachmentList
        {
            public List<AttachmentFile> attachments { get; set; }
        }

        /// <summary>
        /// Replaced as a whole only after a complete successful parse, so a failed parse leaves the
        /// previous list in place.
        /// </summary>
        public List<AttachmentFile> attachmentFileList;
        private HttpClient _httpClient;

        /// <summary>
        /// Expects a root object whose "data" member has string sellerTeamUuid and orderUuid and a
        /// "files" array. Each entry needs string path and filename and an integer
        /// fileAttachementType. A missing property, wrong value kind or invalid JSON throws inside
        /// the lambda. That exception is caught and reported with isOk false.
        /// </summary>
        public async Task<ResultPack> GetAttachmentsListForOrderAsync (string orderJSON)
        {
            JsonElement jsonElementRoot;
            JsonElement je;
            string sellerTeamUuid;
            List<AttachmentFile> newAttachmentFileList = new List<AttachmentFile>();
            ResultPack res = new ResultPack();
            res.isOk = false;
            string orderUuid="";

            // The synchronous parsing runs on a thread-pool thread. The lambda writes res and
            // attachmentFileList through the closure, and both are settled before the await
            // returns.
            await Task.Run(() =>
                {
                    try
                    {
                        using (JsonDocument doc = JsonDocument.Parse(orderJSON))
                        {
                            jsonElementRoot = doc.RootElement.GetProperty("data");
                            je = jsonElementRoot.GetProperty("sellerTeamUuid");
                            sellerTeamUuid = je.GetString();
                            je = jsonElementRoot.GetProperty("orderUuid");
                            orderUuid = je.GetString();
                        }
                        using (JsonDocument doc = JsonDocument.Parse(orderJSON))
                        {
                            jsonElementRoot = doc.RootElement.GetProperty("data");
                            je = jsonElementRoot.GetProperty("files");
                            JsonElement.ArrayEnumerator jArr = je.EnumerateArray();
                            foreach (JsonElement jsonElement in jArr)
                            {
                                newAttachmentFileList.Add(new AttachmentFile()
                                    {
                                        path = jsonElement.GetProperty("path").GetString(),
                                        filename = jsonElement.GetProperty("filename").GetString(),
                                        fileAttachmentType = jsonElement.GetProperty("fileAttachementType").GetInt32()
                                }) ;
                            }
                            je = jsonElementRoot.GetProperty("orderUuid");
                            orderUuid = je.GetString();
                        }

                        attachmentFileList = newAttachmentFileList;
                        res.isOk = true;
                    }
                    catch (Exception e)
                    {
                        // orderUuid is still empty if the failure happens before it is read, for
                        // example on invalid JSON.
                        res.message = "Error in GetAttachmentsListForOrderAsync:" + orderUuid + " Error:" + e.Message +  "  ";
                    }
                    return;
                }
           );
            return res;
        }

        /// <summary>
        /// Sends a PATCH to {base}/order/order.update/{orderId}. The file at fullPathName is read
        /// into a multipart part whose form name is attachmentFileName.
        /// </summary>
        public async Task<ResultPack> PostAttachmentToCylara(string orderId, string fullPathName, string attachmentFileName)
        {
            ResultPack res = new ResultPack
            {
                isOk = false
            };
            var client = new RestClient(SafeString(_cylaraApiUrlBaseUrl + "/order/order.update/" + orderId));
            client.Timeout = -1;
            var request = new RestRequest(Method.PATCH);
            request.RequestFormat = DataFormat.Json;
            request.Method = RestSharp.Method.PATCH;
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AlwaysMultipartFormData = true;
            // A missing token still produces a header, just "Bearer " with nothing after it.
            request.AddHeader("Authorization", "Bearer " + _authService._cylaraAuthToken);
            request.AddFile(attachmentFileName,fullPathName);

            try
            {
                IRestResponse response = await client.ExecuteAsync(request);
                // IsSuccessful needs a completed response with a 2xx status. RestSharp usually
                // reports transport failures on the response rather than throwing, so they land in
                // the not-posted branch, often with empty Content.
                res.isOk = response.IsSuccessful;
                if (!res.isOk)
                    res.message = "Attachment not posted. " + response.Content;
                else
                    res.message = "Attachment posted ok to cylara:" + attachmentFileName;
            }
            catch (Exception e)
            {
                res.isOk = false;
                res.message = "Error in Pconnect.PostAttachmentToCylara(orderId:" + orderId + ", fullPathName, attachmentFileName:" + attachmentFileName
                    + ") Detail: " + e.Message;
            }
            return res;
        }

        /// <summary>
        /// Downloads public/{title}/{fileName} relative to the base URL. For example, orderId 42,
        /// title "docs" and fileName "scan.pdf" give IN-&lt;timestamp&gt;-A-42-docs-scan.pdf in the
        /// link folder. ToFileNamePart turns any slash in title or fileName into an underscore, so
        /// the file stays in that folder.
        /// </summary>
        public async Task<ResultPack> GetAttachmentFromCylara(string orderId, string fileName, string title)
        {
            string inboundFilePathname = ToFileNamePart("IN-" + MyUtils.MakeDateTimeString() + "-A-" + orderId + "-" + title + "-" + fileName);
            // linkFileFolder is expected to end with a separator, which ReadCmdLineArgs
            // guarantees.
            string filePathName = MyUtils.linkFileFolder + inboundFilePathname;

            var client = new RestClient(_cylaraApiUrlBaseUrl );
            client.Timeout = -1;
            var request = new RestRequest(SafeString("public" + '/' + title + '/' + fileName));
            request.AddHeader("Authorization", "Bearer " + _authService._cylaraAuthToken);
            return await MyDownloadDataAsync(client, request, filePathName );
        }

        /// <summary>
        /// The path is used directly as the request resource, and its slashes become underscores in
        /// the local name. For example, orderId 42 and path "files/7/scan.pdf" give
        /// IN-&lt;timestamp&gt;-A-42-files_7_scan.pdf.
        /// </summary>
        public async Task<ResultPack> GetAttachmentFromCylaraByPath(string orderId, string fileName, string path )
        {
            string p = path.Replace('/', '_');
            string inboundFilePathname = ToFileNamePart("IN-" + MyUtils.MakeDateTimeString() + "-A-" + orderId + "-" + 
               p);
            string filePathName = MyUtils.linkFileFolder + inboundFilePathname;

            var client = new RestClient(_cylaraApiUrlBaseUrl );
            client.Timeout = -1;
            var request = new RestRequest(SafeString(path ?? ""));
            request.AddHeader("Authorization", "Bearer " + _authService._cylaraAuthToken);
            return await MyDownloadDataAsync(client, request, filePathName);
        }

        /// <summary>
        /// The blocking Execute runs on a thread-pool thread. Only a successful response is
        /// written, and it overwrites any file already at filePathName. Any exception, including a
        /// failed write or the error status turned into an exception below, becomes isOk false with
        /// its detail in the message. For example, a missing file reports "404 Not Found".
        /// </summary>
        public static async Task<ResultPack> MyDownloadDataAsync(RestClient client, RestRequest request, string filePathName )
        {
            ResultPack res = new ResultPack()
            {
                isOk = false
            };
            await Task.Run(() =>
                {
                    try
                    {
                        var response = client.Execute(request);
                        // An error status is a failed download, and its body is not saved.
                        if (!response.IsSuccessful)
                            throw new Exception($"{(int)response.StatusCode} {response.StatusDescription} {response.ErrorMessage}");
                        var dataBytes = response.RawBytes;
                        File.WriteAllBytes(filePathName, dataBytes);
                        res.message = $"Attachment downloaded: {filePathName}";
                        res.isOk = true;
                    }
                    catch (Exception e)
                    {
                        res.message = "Error in Pconnect.MyDownloadData. Detail: " + e.Message;
                    }
                    return;
                }
            );
            return res;
        }

        /// <summary>
        /// Returns true only for a 2xx status. Exceptions from PostAsync are not caught here and
        /// reach the caller.
        /// </summary>
        public async Task<Boolean> UploadAttachmentAsync(Stream image, string fileName)
        {
            var streamContent = new StreamContent(image);
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = fileName
            };
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The shared client is not disposed here, as later calls on this instance use it.
            //we create the multipart form content here
            using (var formData = new MultipartFormDataContent())
            {
                //eventually we add the file itself
                formData.Add(streamContent);
                //finally we call the API endpoint with an http POST method to upload the file
                var results = await _httpClient.PostAsync(_cylaraApiUrlBaseUrl + "/files/get bla bla", formData);
                 return results.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Posts loginModel as JSON to api/Login, relative to the client's BaseAddress. The email
        /// and team are stored in _userModel before the request, so they stay there even if the
        /// login fails. A non-success status leaves res as it was constructed, with no message set.
        /// </summary>
        public async Task<ResultPack> LoginToBeRepurposed(LoginModel loginModel)
        {
            ResultPack res = new ResultPack();
            try
            {
                LoginResult loginResult = null;
                _userModel.UserName = loginModel.email;
                _userModel.SellerTeamUuid = loginModel.sellerTeamUuid;
                StringContent strContent = new StringContent(JsonSerializer.Serialize(loginModel),
                          Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync("api/Login", strContent);

                if (response.IsSuccessStatusCode)
                {
                    loginResult = await response.Content.ReadAsAsync<LoginResult>();
                    _userModel.Token = loginResult.token;
                    // This becomes the default header on the shared client, so every later request
                    // made through it carries the token.
                    _httpClient.DefaultRequestHeaders.Authorization
                                                = new AuthenticationHeaderValue("bearer",
                                                     loginResult.token);
                    res.isOk = true;
                    res.message = "TConnect user " + loginModel.email + " logged in and authenticated OK!";
                }
            }

            catch (Exception e)
            {
                res.isOk = false;
                res.message = "Exception in MyAttachService.Login " + e.Message;
            }

            return res;
        }

        /// <summary>
        /// Sends a GET to {BaseAddress}api/admin/GetCylaraAuthTokenCopy?username=&lt;escaped
        /// name&gt;. A BaseAddress with no path prints with a trailing "/", so the joined URL is
        /// well formed. The username "a b@c" is sent as "a%20b%40c". A null UserName makes
        /// EscapeDataString throw, and that ends in the failure branch.
        /// </summary>
        public async Task<ResultPack> GetCylaraAuthTokenCopy(UserModel userModel)
        {
            var url = $"{_httpClient.BaseAddress?.ToString()}api/admin/GetCylaraAuthTokenCopy";
            ResultPack res = new ResultPack();
            string content = "";
            string errorMessage = "";
            try
            {
                url += "?username=" + Uri.EscapeDataString(userModel.UserName); 
                var result = await _httpClient.GetAsync(url);
                content = await result.Content.ReadAsStringAsync();
                res.message = string.Format("SuccessStatusCode: {0} {1}   Content: {2}", result.IsSuccessStatusCode, System.Environment.NewLine, content);
                // An error status takes the failure path below, with the status and body as detail.
                if (!result.IsSuccessStatusCode)
                {
                    errorMessage = res.message;
                    // Setting res to null marks failure for the branch below, and the status text
                    // kept in errorMessage becomes the detail.
                    res = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("exception in  GetCylaraAuthTokenCopy. " + e.Message);
                errorMessage = e.Message;
                res = null;
            }

            if (res != null)
            {
                res.isOk = true;
                // On a success status the message set above is replaced by the raw body.
                res.message = content;
            }
            else
            {
                // A fresh ResultPack is built here because res was set to null on failure.
                res = new ResultPack();
                res.isOk = false;
                res.message = "ED MyAttachService.GetCylaraAuthTokenCopy: " + errorMessage;
            }

            return res;
        }
    }
}
