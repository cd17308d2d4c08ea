/*
 * Runs the client side of an OAuth device-code login and the later token refresh against the idUrl
 * base. GetDeviceVerification posts the client id and secret as a form and returns the
 * verification reply; RequestToken then sends the device code back and, on a success status,
 * stores access token, refresh token, type and a computed expiry in shared static fields and calls
 * uttp.TokenReg. RefreshToken repeats that storing step for the refresh grant and is what
 * ApiRequest.GetToken calls after a 401.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Ixletra.Models;

namespace Ixletra.OAuth
{
    internal class Token
    {
        /// <summary>
        /// Starts the device flow; the client credentials go in the form body, and any non-success
        /// status throws with the reason phrase only.
        /// </summary>
        public static async Task<DeviceVerificationModel> GetDeviceVerification()
        {
            var httpClient = new HttpClient();
            var oauthValues = new OAuthValues();
            oauthValues.url = Teya.idUrl + "/oauth/v2/device";

            var httpContent = new Dictionary<string, string>
            {
                { "client_id", oauthValues.client_id },
                { "client_secret", oauthValues.client_secret }
            };

            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            var request = new HttpRequestMessage(HttpMethod.Post, oauthValues.url);
            request.Content = new FormUrlEncodedContent(httpContent);
            // Content type comes from the OAuthValues default, application/x-www-form-urlencoded.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(oauthValues.content_type);

            var tokenResponse = await httpClient.SendAsync(request);
            var tokenJson = await tokenResponse.Content.ReadAsStringAsync();
            utt.TrcLog("GetDeviceVerification() " + tokenResponse.ToString(), tokenJson.ToString());

            if (!tokenResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(tokenResponse.ReasonPhrase);
            }

            return JsonConvert.DeserializeObject<DeviceVerificationModel>(tokenJson);
        }

        /// <summary>
        /// Exchanges the device code for tokens. Unlike the other calls it does not throw on a
        /// non-success status: the error body is parsed and returned, so the caller inspects Error
        /// and ErrorDescription.
        /// </summary>
        public static async Task<TokenModel> RequestToken(DeviceVerificationModel deviceVerificationModel)
        {
            var httpClient = new HttpClient();           
            var oauthValues = new OAuthValues
            {
                url = Teya.idUrl + "/oauth/v2/oauth-token",
                grant_type = "urn:ietf:params:oauth:grant-type:device_code"
            };

            var httpContent = new Dictionary<string, string>
            {
                { "grant_type", oauthValues.grant_type },
                { "device_code", deviceVerificationModel.DeviceCode },
                { "client_id", oauthValues.client_id },
                { "client_secret", oauthValues.client_secret }
            };

            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            var request = new HttpRequestMessage(HttpMethod.Post, oauthValues.url);
            request.Content = new FormUrlEncodedContent(httpContent);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(oauthValues.content_type);

            var tokenResponse = await httpClient.SendAsync(request);
            var tokenJson = await tokenResponse.Content.ReadAsStringAsync();
            // On success only the words token received are logged, so the tokens in the body stay
            // out of the trace.
            utt.TrcLog("RequestToken() " + tokenResponse.ToString(), tokenResponse.IsSuccessStatusCode ? "token received" : tokenJson.ToString());
            // Parsed before the status check so failures also yield a model.
            var tokenModel = JsonConvert.DeserializeObject<TokenModel>(tokenJson);

            if (tokenResponse.IsSuccessStatusCode)
            {
                Teya.accessToken = tokenModel.AccessToken;
                Teya.refreshToken = tokenModel.RefreshToken;
                Teya.tokenType = tokenModel.TokenType;
                Teya.expiresIn = tokenModel.ExpiresIn.ToString();
                // Stored expiry is now minus one hour plus expires_in seconds. Example: expires_in
                // 3600 gives the current time; 7200 gives one hour ahead. It is saved as a
                // 14-digit yyyyMMddHHmmss string in local time.
                DateTime lastRefresh = DateTime.Now;
                lastRefresh = lastRefresh.AddHours(-1);
                lastRefresh = lastRefresh.AddSeconds(tokenModel.ExpiresIn);
                Teya.lastRefresh = lastRefresh.ToString("yyyyMMddHHmmss");
                // uttp.TokenReg runs only after all static fields are set.
                uttp.TokenReg();
            }
            return tokenModel;
        }
        
        /// <summary>
        /// Refreshes tokens with the refresh grant. The client id and secret travel as HTTP Basic
        /// credentials, base64 of id:secret, instead of in the form; the form holds just
        /// refresh_token and grant_type.
        /// </summary>
        public static async Task<TokenModel> RefreshToken(string refreshToken)
        {
            var httpClient = new HttpClient();

            string grant_type = "refresh_token";
            string client_id = Teya.clientId;
            string client_secret = Teya.clientSecret;
            OAuthValues oauthValues = new OAuthValues();

            var base64ClientIdSecret = Convert.ToBase64String(Encoding.UTF8.GetBytes(client_id + ":" + client_secret));
            oauthValues.url = Teya.idUrl + "/oauth/v2/oauth-token";
            oauthValues.grant_type = grant_type;

            var httpContent = new Dictionary<string, string>
            {
                { "refresh_token", refreshToken },
                { "grant_type", grant_type }
            };

            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64ClientIdSecret);
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;


            var request = new HttpRequestMessage(HttpMethod.Post, oauthValues.url);
            request.Content = new FormUrlEncodedContent(httpContent);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(oauthValues.content_type);

            var tokenResponse = await httpClient.SendAsync(request);
            var tokenJson = await tokenResponse.Content.ReadAsStringAsync();
            utt.TrcLog("RefreshToken() " + tokenResponse.ToString(), tokenResponse.IsSuccessStatusCode ? "token received" : tokenJson.ToString());

            // A non-success status throws with the reason phrase, which ApiRequest.GetToken turns
            // into false.
            if (!tokenResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(tokenResponse.ReasonPhrase);
            }
            var tokenModel = JsonConvert.DeserializeObject<TokenModel>(tokenJson);
            if (tokenResponse.IsSuccessStatusCode)
            {
                // Replaces the stored refresh token with the one returned, so the next refresh
                // uses the new value; if the reply has no refresh_token the stored value becomes
                // null. Expiry is computed as in RequestToken.
                Teya.accessToken = tokenModel.AccessToken;
                Teya.refreshToken = tokenModel.RefreshToken;
                Teya.tokenType = tokenModel.TokenType;
                Teya.expiresIn = tokenModel.ExpiresIn.ToString();
                DateTime lastRefresh = DateTime.Now;
                lastRefresh = lastRefresh.AddHours(-1);
                lastRefresh = lastRefresh.AddSeconds(tokenModel.ExpiresIn);
                Teya.lastRefresh = lastRefresh.ToString("yyyyMMddHHmmss");
                uttp.TokenReg();
            }
            return tokenModel;
        }

    }
}
