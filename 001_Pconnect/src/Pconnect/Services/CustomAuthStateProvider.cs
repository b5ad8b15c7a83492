/*
 * Builds claims-based authentication state from a bearer token and keeps that token on the shared
 * HttpClient, so later requests made through that client carry it. BuildAuthenticationState sets
 * the Authorization header and then decodes the token's middle segment through ParseClaimsFromJwt
 * and ParseBase64WithoutPadding. Logout clears the header again through CleanUp. The HttpClient
 * given to the constructor is the state these calls share.
 */
using PconSrv.Shared.Models;
using Microsoft.AspNetCore.Components.Authorization;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace Pconnect.Services
{


    public class CustomAuthStateProvider 
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Starts as an empty UserModel from the constructor, so it is not null unless a caller
        /// assigns null.
        /// </summary>
        public UserModel _currentUser;

        /// <summary>
        /// Each read makes a new principal whose identity has no authentication type, so that
        /// identity counts as not authenticated.
        /// </summary>
        AuthenticationState AnonymousAuthState
            => new(new ClaimsPrincipal(new ClaimsIdentity()));

        public CustomAuthStateProvider(HttpClient httpClient)
        {
            _httpClient = httpClient;
            _currentUser = new UserModel();
        }

        public async Task Logout()
        {
            await CleanUp();
        }

        private async Task CleanUp()
        {
            await Task.Delay(100);
            _httpClient.DefaultRequestHeaders.Authorization = null;

        }


        /// <summary>
        /// The header is set before the claims are parsed, so a token whose payload fails to parse
        /// still stays on the client; the identity then has type "jwt" but no claims.
        /// </summary>
        public AuthenticationState BuildAuthenticationState(string token)
        {
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("bearer", token);
                
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(ParseClaimsFromJwt(token), "jwt")));
        }

        public void MarkUserAsAuthenticated(string email)
        {
            var authenticatedUser = new ClaimsPrincipal(new ClaimsIdentity(
                                                                new List<Claim>
                                                            {
                                                                        new Claim(ClaimTypes.Name, email),
                                                            }, "apiauth"));

            var authState = Task.FromResult(
                                    new AuthenticationState(authenticatedUser));

        }

        /// <summary>
        /// Returns the payload's claims, with a role value that is a JSON array split into one
        /// claim per entry. Any failure yields an empty list rather than an exception, for example
        /// a token with no second segment or a payload that is not JSON.
        /// </summary>
        private IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            var claims = new List<Claim>();
            try
            {
                var payload = jwt.Split('.')[1];
                var jsonBytes = ParseBase64WithoutPadding(payload);
                var keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes);

                keyValuePairs.TryGetValue(ClaimTypes.Role, out object roles);

                if (roles != null)
                {
                    // For example, a role value of ["a","b"] becomes two role claims, while a
                    // plain "a" becomes one.
                    if (roles.ToString().Trim().StartsWith("["))
                    {
                        var parsedRoles = JsonSerializer.Deserialize<string[]>(roles.ToString());

                        foreach (var parsedRole in parsedRoles)
                        {
                            claims.Add(new Claim(ClaimTypes.Role, parsedRole));
                        }
                    }
                    else
                    {
                        claims.Add(new Claim(ClaimTypes.Role, roles.ToString()));
                    }

                    // The role key is removed so the general pass below does not add the raw array
                    // text as one more role claim.
                    keyValuePairs.Remove(ClaimTypes.Role);
                }
                claims.AddRange(keyValuePairs.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString())));
            }
            catch (System.Exception)
            {
                claims = new List<Claim>();
            }

            return claims;

        }

        private byte[] ParseBase64WithoutPadding(string base64)
        {
            // A JWT segment is URL-safe base64: '-' and '_' stand for '+' and '/'. Length % 4 of 2
            // needs "==" and 3 needs "=", so "eyJ" becomes "eyJ=". A remainder of 1 is left as is
            // and makes FromBase64String throw.
            base64 = base64.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
