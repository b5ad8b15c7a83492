/*
 * Sends logout and token-copy requests to the relay server through a caller-supplied HttpClient.
 * It keeps its own UserModel, whose user name goes into the logout message and the token query.
 * The requests use relative paths or the base address, so the client's BaseAddress must be set
 * before either call.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using PconSrv.Shared.Models;
using PconSrv.Shared.Classes;

namespace Pconnect.Services
{
    public class AttachmentService 
    {
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Nothing in this class sets UserName; it is only read by the two requests.
        /// </summary>
        public UserModel _userModel;

        /// <summary>
        /// Static, so each new instance replaces the provider for all instances.
        /// </summary>
        private static CustomAuthStateProvider _authStateProvider;


        public AttachmentService(HttpClient client)
        {
            _httpClient = client;
            _userModel = new UserModel();

            _authStateProvider = new CustomAuthStateProvider(_httpClient);
        }




        /// <summary>
        /// Signs out of the provider before the HTTP call. The bearer header is cleared only on a
        /// success status; a non-success status returns res as newly constructed.
        /// </summary>
        public async Task<ResultPack> Logout(LoginModel loginModel)
        {

            await _authStateProvider.Logout();
            var res = new ResultPack();

            try
            {
                var loginAsJson = JsonSerializer.Serialize(loginModel);
                using var content = new StringContent(loginAsJson, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync("api/Logout", content);

                var result = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    _httpClient.DefaultRequestHeaders.Authorization = null;

                    res.isOk = true;
                    res.message = "Logged out User: " + _userModel.UserName;
                }
            }

            catch (Exception Ex)
            {
                res.isOk = false;
                res.message = "Exception in AuthService.Logout " + Ex.Message;
            }


            return res;
        }


        public async Task<ResultPack> GetCylaraAuthTokenCopy(UserModel userModel)
        {
            // BaseAddress.ToString() is joined directly to the relative path, so the base must end
            // with a slash.
            string apiurl = _httpClient.BaseAddress + @"api/admin/GetCylaraAuthTokenCopy";
            var res = new ResultPack();
            string content = "";
            string errorMessage = "";

            try
            {
                // UserName is URL encoded, so characters such as '+' or '&' reach the server as
                // they are.
                apiurl = apiurl + "?username=" + Uri.EscapeDataString(userModel.UserName);
                var result = await _httpClient.GetAsync(apiurl);

                content = await result.Content.ReadAsStringAsync();

                res.message = $"SuccessStatusCode: {result.IsSuccessStatusCode} {Environment.NewLine}   Content: " + content;
                if (!result.IsSuccessStatusCode)
                {
                    errorMessage = res.message;
                    res = null;
                }
            }

            catch (Exception ex)
            {
                System.Console.WriteLine("exception in  GetCylaraAuthTokenCopy. " + ex.Message);
                errorMessage = ex.Message;
                // A null res marks the failure path: an exception or an error status. On a
                // success status the message becomes the raw body.
                res = null; // Flags the error;
            }

            if (res != null)
            {
                res.isOk = true;
                res.message = content;
            }
            else
            {
                res = new ResultPack();
                res.isOk = false;
                res.message = "ED AuthService.GetHello: " + errorMessage;
            }

            return res;
        }




    }

}
