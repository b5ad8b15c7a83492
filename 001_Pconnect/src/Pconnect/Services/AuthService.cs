/*
 * Logs in and out of the relay server over a shared HttpClient and, after each login, fetches a
 * marketplace token copy. Login always logs out first, posts the credentials, and installs the
 * returned bearer token as the client's default header. It then requests the token copy with that
 * header, and if that request fails the session is logged out again. A successful Login therefore
 * means both steps succeeded.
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
using Pconnect.Helpers;

namespace Pconnect.Services
{
    /// <summary>
    /// Owns the relay login: the bearer header on the shared HttpClient,
    /// _userModel.IsAuthenticated, and the marketplace token copy in _cylaraAuthToken.
    /// </summary>
    public class AuthService 
    {
        private readonly HttpClient _httpClient;

        public UserModel _userModel;
        /// <summary>
        /// Raw response body of the token-copy request. It is replaced only on a success status and
        /// is kept after logout.
        /// </summary>
        public string _cylaraAuthToken;

        /// <summary>
        /// Static, so each new AuthService replaces the provider used by every instance.
        /// </summary>
        private static CustomAuthStateProvider _authStateProvider;




        public AuthService(HttpClient httpClient)
        {
            _httpClient = httpClient;

            // Overwrites the base address with MyUtils.pconServerUrl; HttpClient allows this only
            // before its first request.
            _httpClient.BaseAddress = new Uri(MyUtils.pconServerUrl);

            _userModel = new UserModel();



            _authStateProvider = new CustomAuthStateProvider(_httpClient);
        }


        /// <summary>
        /// Example outcomes: login 200 and token 200 return ok with the login message. Login 200
        /// and token 401 return the token failure text with isOk false, and the session is logged
        /// out. Login 401 returns the "Unable to LogIn" text without a token call.
        /// </summary>
        public async Task<ResultPack> Login(LoginModel loginModel)
        {
            var res = new ResultPack();

            try
            {
                // Clears any earlier header and IsAuthenticated. Its result is overwritten below,
                // so a failed logout does not block the login.
                res = await Logout(loginModel);
                LoginResult loginResult = null;

                _userModel.UserName = loginModel.email;
                _userModel.SellerTeamUuid = loginModel.sellerTeamUuid;

                var loginAsJson = JsonSerializer.Serialize(loginModel);
                using var content = new StringContent(loginAsJson, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync("api/Login", content);

                if (response.IsSuccessStatusCode)
                {
                    loginResult = await response.Content.ReadAsAsync<LoginResult>();
                    _userModel.Token = loginResult.token;

                    // Every later request on this client, including the token call, carries this
                    // bearer token.
                    _httpClient.DefaultRequestHeaders.Authorization =
                                new AuthenticationHeaderValue("bearer", loginResult.token);


                    res.isOk = true;

                    res.message = "PconSrvnect user " + loginModel.email + " logged in and authenticated OK!";
                    _userModel.IsAuthenticated = true;
                }
                else
                {
                    res.isOk = false;
                    res.message = "Unable to LogIn : " + response.ReasonPhrase;
                }
            }

            catch (Exception Ex)
            {
                res.isOk = false;
                res.message = "Exception in AuthService.Login " + Ex.Message;
            }

            // On successfull login, also get Cylara Token
            if (res.isOk)
            {
                // On a failed token call its message is returned; on success the login message is
                // kept.
                string loginMessage = res.message;
                res = await GetCylaraAuthToken(_userModel);  
                if (!res.isOk)
                {
                    await Logout(loginModel);
                }
                else res.message = loginMessage;
            }

            return res;
        }




        /// <summary>
        /// Provider sign-out comes first, and IsAuthenticated is cleared at the end whatever the
        /// HTTP outcome, so the next check always leads to a new login. Only the removal of the
        /// bearer header depends on a success status.
        /// </summary>
        public async Task<ResultPack> Logout(LoginModel loginModel)
        {

            await _authStateProvider.Logout();

            var res = new ResultPack();

            string theResult = "";

            try
            {
                var loginAsJson = JsonSerializer.Serialize(loginModel);
                using var content = new StringContent(loginAsJson, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync("api/Logout", content);

                theResult = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    _httpClient.DefaultRequestHeaders.Authorization = null;

                    res.isOk = true;
                    res.message = "Logged out User: " + _userModel.UserName;

                }
                else
                {
                    res.isOk = false;
                    res.message = "Unable to LogOut : " + response.ReasonPhrase;
                }
            }

            catch (Exception Ex)
            {
                res.isOk = false;
                res.message = "Exception in AuthService.Logout " + Ex.Message;
            }


            _userModel.IsAuthenticated = false;

            return res;
        }


        public async Task<string> GetAuthToken()
        {
            // Returns the token stored by the last successful Login.
            return await Task.Run(() => _userModel.Token);
        }



        /// <summary>
        /// On success, the message stays unset and the body goes into the token field; Login puts
        /// its own message back in that case.
        /// </summary>
        public async Task<ResultPack> GetCylaraAuthToken(UserModel userModel)
        {
            string apiurl = _httpClient.BaseAddress + @"api/admin/GetCylaraAuthTokenCopy";
            string content = "";
            var res = new ResultPack();

            try
            {
                // UserName was set from the login email by Login.
                apiurl = apiurl + "?username=" + Uri.EscapeDataString(userModel.UserName);
                var result = await _httpClient.GetAsync(apiurl);

                if (result.IsSuccessStatusCode)
                {
                    content = await result.Content.ReadAsStringAsync();
                    _cylaraAuthToken = content;
                    res.isOk = true;
                }
                else
                {
                    res.isOk = false;
                    res.message = "Pconnect was unable to Authorise with cylara. (" + result.ReasonPhrase + ")";
                }
            }
            catch (Exception ex)
            {
                res.message = "Pconnect was unable to Authorise with cylara. (exception in GetCylaraAuthTokenCopy " + ex.Message + ")";
                Console.WriteLine(res.message);
                res.isOk = false;
            }

            return res;
        }









    }
}
