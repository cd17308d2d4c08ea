/*
 * Calls the /poslink REST endpoints for stores, terminals, payment requests and refunds, using the
 * token type and access token held in shared static fields, and turns each JSON reply into a
 * model. Every call builds a fresh HttpClient and request, sends it, logs status and body through
 * utt.TrcLog, and throws HttpRequestException on a non-success status. Apart from GetStores and
 * GetTerminals, each call retries once on 401 Unauthorized: GetToken refreshes the token through
 * Token.RefreshToken, then a new client and message are built so the retry carries the new token.
 * Some calls put the error body in the exception message, others only the reason phrase.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Ixletra.Models;

namespace Ixletra.OAuth
{
    internal class ApiRequest
    {
        #region API

        /// <summary>
        /// Lists the stores visible to the current token; builds its own client inline rather than
        /// through CreateHttpClient, so no Accept header is sent, and a 401 is thrown straight away
        /// without a refresh.
        /// </summary>
        public static async Task<StoresModel> GetStores()
        {
            var httpClient = new HttpClient();
            var oauthValues = new OAuthValues();
            oauthValues.url = Teya.apiUrl + "/poslink/v1/stores";
            oauthValues.content_type = "application/json";

            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
            // Reads token type and access token now; a refresh made after this point does not
            // reach this client.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Teya.tokenType, Teya.accessToken);

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var request = new HttpRequestMessage(HttpMethod.Get, oauthValues.url);

            var apiResponse = await httpClient.SendAsync(request);
            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            // Logs the response status line and the raw body before the status check, so failures
            // are traced too.
            utt.TrcLog("GetStores() " + apiResponse.ToString(), jsonContent.ToString());

            if (!apiResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(apiResponse.ReasonPhrase);
            }
            return JsonConvert.DeserializeObject<StoresModel>(jsonContent);
        }

        /// <summary>
        /// Lists the terminals of one store; storeId is inserted into the path unescaped, so it
        /// must already be a valid path segment. Same inline setup as GetStores, with no Accept
        /// header and no 401 retry.
        /// </summary>
        public static async Task<TerminalsModel> GetTerminals(string storeId)
        {
            var httpClient = new HttpClient();
            var oauthValues = new OAuthValues();
            oauthValues.url = string.Format("{0}/poslink/v1/stores/{1}/terminals", Teya.apiUrl, storeId);

            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Teya.tokenType, Teya.accessToken);

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var request = new HttpRequestMessage(HttpMethod.Get, oauthValues.url);

            var apiResponse = await httpClient.SendAsync(request);
            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            utt.TrcLog("GetTerminals() " + apiResponse.ToString(), jsonContent.ToString());

            if (!apiResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(apiResponse.ReasonPhrase);
            }
            return JsonConvert.DeserializeObject<TerminalsModel>(jsonContent);
        }

        /// <summary>
        /// Posts an already-serialized JSON body to create a payment request. Example: a first
        /// attempt answered 401 triggers GetToken; if that succeeds, the same JSON is sent again on
        /// a rebuilt client, and the second response alone decides success or the exception.
        /// </summary>
        public static async Task<RequestPaymentResponseModel> CreatePaymentRequest(string jsonRequest)
        {
            var oauthValues = new OAuthValues();
            oauthValues.url = Teya.apiUrl + "/poslink/v1/payment-requests";
            oauthValues.content_type = "application/json";

            var httpClient = CreateHttpClient(oauthValues);
            // A non-empty jsonRequest becomes a UTF-8 application/json body via
            // CreateHttpRequestMessage.
            var request = CreateHttpRequestMessage(oauthValues, HttpMethod.Post, jsonRequest);

            //Call to the API
            var apiResponse = await httpClient.SendAsync(request);
            // The request JSON is logged after sending, once per call, not per retry.
            utt.TrcLog("CreatePaymentRequest() JSON REQUEST ", jsonRequest);

            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            utt.TrcLog("CreatePaymentRequest() " + apiResponse.ToString(), jsonContent.ToString());

            // Refresh the token and try again
            if (apiResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // GetToken returns false instead of throwing; then the 401 response stays in
                // apiResponse and ends in the exception below.
                var isTokenOk = await GetToken();
                if (isTokenOk)
                {
                    // Both objects are rebuilt: CreateHttpClient copies the token at creation
                    // time, and an HttpRequestMessage cannot be sent twice.
                    httpClient = CreateHttpClient(oauthValues);
                    request = CreateHttpRequestMessage(oauthValues, HttpMethod.Post, jsonRequest);
                    apiResponse = await httpClient.SendAsync(request);
                    jsonContent = await apiResponse.Content.ReadAsStringAsync();
                    utt.TrcLog("CreatePaymentRequest() " + apiResponse.ToString(), jsonContent.ToString());
                }
            }

            if (!apiResponse.IsSuccessStatusCode)
            {
                // Prefers the raw error body as the exception message, so the caller sees the
                // server's JSON; an empty body falls back to the reason phrase.
                if (jsonContent.ToString().Length > 0)
                {
                    throw new HttpRequestException(jsonContent.ToString());
                }
                else
                {
                    throw new HttpRequestException(apiResponse.ReasonPhrase);
                }
            }

            return JsonConvert.DeserializeObject<RequestPaymentResponseModel>(jsonContent);
        }

        /// <summary>
        /// Fetches one payment request by id, retrying once after a 401 like CreatePaymentRequest;
        /// errors carry only the reason phrase, not the body.
        /// </summary>
        public static async Task<RetrievePaymentModel> RetrievePayment(string paymentRequestId)
        {
            var oauthValues = new OAuthValues();
            oauthValues.url = string.Format("{0}/poslink/v1/payment-requests/{1}", Teya.apiUrl, paymentRequestId);
            oauthValues.content_type = "application/json";

            var httpClient = CreateHttpClient(oauthValues);
            // An empty string tells CreateHttpRequestMessage to attach no body, as suits a GET.
            var request = CreateHttpRequestMessage(oauthValues, HttpMethod.Get, "");

            //Call to the API
            var apiResponse = await httpClient.SendAsync(request);
            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            utt.TrcLog("RetrievePayment() " + apiResponse.ToString(), jsonContent.ToString());

            // Refresh the token and try again
            if (apiResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var isTokenOk = await GetToken();
                if (isTokenOk)
                {
                    httpClient = CreateHttpClient(oauthValues);
                    request = CreateHttpRequestMessage(oauthValues, HttpMethod.Get, "");
                    apiResponse = await httpClient.SendAsync(request);
                    jsonContent = await apiResponse.Content.ReadAsStringAsync();
                    utt.TrcLog("RetrievePayment() " + apiResponse.ToString(), jsonContent.ToString());
                }
            }

            if (!apiResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(apiResponse.ReasonPhrase);
            }

            // A success with an empty body yields null rather than a model.
            return JsonConvert.DeserializeObject<RetrievePaymentModel>(jsonContent);
        }

        /// <summary>
        /// Cancels a payment request by PATCHing status CANCELLING to the v2 path, while the other
        /// payment-request calls use v1. Retries once after a 401; errors carry only the reason
        /// phrase.
        /// </summary>
        public static async Task<CancelPaymentModel> CancelPaymentRequest(string paymentRequestId)
        {
            var oauthValues = new OAuthValues();
            oauthValues.url = string.Format("{0}/poslink/v2/payment-requests/{1}", Teya.apiUrl, paymentRequestId);
            oauthValues.content_type = "application/json";

            var cancelPayment = new CancelPaymentModel();
            cancelPayment.Status = "CANCELLING";
            // With default serializer settings the unset payment_request_id and update_at go out
            // as JSON nulls next to the status.
            var jsonRequest = JsonConvert.SerializeObject(cancelPayment);

            var httpClient = CreateHttpClient(oauthValues);
            var request = CreateHttpRequestMessage(oauthValues, new HttpMethod("PATCH"), jsonRequest);

            //Call to the API
            var apiResponse = await httpClient.SendAsync(request);
            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            utt.TrcLog("CancelPaymentRequest() " + apiResponse.ToString(), jsonContent.ToString());

            // Refresh the token and try again
            if (apiResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var isTokenOk = await GetToken();
                if (isTokenOk)
                {
                    httpClient = CreateHttpClient(oauthValues);
                    request = CreateHttpRequestMessage(oauthValues, new HttpMethod("PATCH"), jsonRequest);
                    apiResponse = await httpClient.SendAsync(request);
                    jsonContent = await apiResponse.Content.ReadAsStringAsync();
                    utt.TrcLog("CancelPaymentRequest() " + apiResponse.ToString(), jsonContent.ToString());
                }
            }

            if (!apiResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(apiResponse.ReasonPhrase);
            }

            // Parses the reply into the same model type that was sent.
            return JsonConvert.DeserializeObject<CancelPaymentModel>(jsonContent);
        }

        /// <summary>
        /// Posts jsonRequest unchanged to the refunds endpoint and parses a RetrieveRefundModel;
        /// 401 retry and error reporting follow CreatePaymentRequest, body text before reason
        /// phrase.
        /// </summary>
        public static async Task<RetrieveRefundModel> MakeRefund(string jsonRequest)
        {
            var oauthValues = new OAuthValues();
            oauthValues.url = Teya.apiUrl + "/poslink/v1/refunds";
            oauthValues.content_type = "application/json";

            var httpClient = CreateHttpClient(oauthValues);
            var request = CreateHttpRequestMessage(oauthValues, HttpMethod.Post, jsonRequest);

            var apiResponse = await httpClient.SendAsync(request);
            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            utt.TrcLog("MakeRefund() " + apiResponse.ToString(), jsonContent.ToString());

            // Refresh the token and try again
            if (apiResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var isTokenOk = await GetToken();
                if (isTokenOk)
                {
                    httpClient = CreateHttpClient(oauthValues);
                    request = CreateHttpRequestMessage(oauthValues, HttpMethod.Post, jsonRequest);
                    apiResponse = await httpClient.SendAsync(request);
                    jsonContent = await apiResponse.Content.ReadAsStringAsync();
                    utt.TrcLog("MakeRefund() " + apiResponse.ToString(), jsonContent.ToString());
                }
            }

            if (!apiResponse.IsSuccessStatusCode)
            {
                if (jsonContent.ToString().Length > 0)
                {
                    throw new HttpRequestException(jsonContent.ToString());
                }
                else
                {
                    throw new HttpRequestException(apiResponse.ReasonPhrase);
                }
            }
            return JsonConvert.DeserializeObject<RetrieveRefundModel>(jsonContent);
        }

        /// <summary>
        /// Lists payment requests matching filters passed as query parameters, one page at a time
        /// via limit and offset; 401 retry and error reporting follow CreatePaymentRequest.
        /// </summary>
        public static async Task<RetrieveListOfPaymentModel> RetrieveListOfPaymentRequest(RequestListOfPaymentModel requestListOfPaymentModel)
        {
            // ParseQueryString on an empty string yields an empty collection whose ToString
            // URL-encodes keys and values and joins them with &, in the order added. Example:
            // limit 20 and offset 40 give "limit=20&offset=40" within the final string.
            NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
            queryString.Add("end_date_time", requestListOfPaymentModel.EndDateTime);
            queryString.Add("limit", requestListOfPaymentModel.Limit.ToString());
            queryString.Add("offset", requestListOfPaymentModel.Offset.ToString());
            queryString.Add("sort", requestListOfPaymentModel.Sort);
            queryString.Add("start_date_time", requestListOfPaymentModel.StartDateTime);
            // Status is the one filter left out when null; every other key is added whatever its
            // value.
            if (requestListOfPaymentModel.Status != null)
            {
                queryString.Add("status", requestListOfPaymentModel.Status);
            }           
            queryString.Add("terminal_id", requestListOfPaymentModel.TerminalId);
            queryString.Add("transaction_type", requestListOfPaymentModel.TransactionType);
            queryString.Add("store_id", requestListOfPaymentModel.StoreId);

            var oauthValues = new OAuthValues();
            oauthValues.url = string.Format("{0}/poslink/v1/payment-requests?{1}", Teya.apiUrl, queryString.ToString());
            oauthValues.content_type = "application/json";

            var httpClient = CreateHttpClient(oauthValues);
            var request = CreateHttpRequestMessage(oauthValues, HttpMethod.Get, "");

            //Call to the API
            var apiResponse = await httpClient.SendAsync(request);
            var jsonContent = await apiResponse.Content.ReadAsStringAsync();
            utt.TrcLog("RetrieveListOfPaymentRequest() " + apiResponse.ToString(), jsonContent.ToString());

            // Refresh the token and try again
            if (apiResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var isTokenOk = await GetToken();
                if (isTokenOk)
                {
                    httpClient = CreateHttpClient(oauthValues);
                    request = CreateHttpRequestMessage(oauthValues, HttpMethod.Get, "");
                    apiResponse = await httpClient.SendAsync(request);
                    jsonContent = await apiResponse.Content.ReadAsStringAsync();
                    utt.TrcLog("RetrieveListOfPaymentRequest() " + apiResponse.ToString(), jsonContent.ToString());
                }
            }

            if (!apiResponse.IsSuccessStatusCode)
            {
                if (jsonContent.ToString().Length > 0)
                {
                    throw new HttpRequestException(jsonContent.ToString());
                }
                else
                {
                    throw new HttpRequestException(apiResponse.ReasonPhrase);
                }
            }

            return JsonConvert.DeserializeObject<RetrieveListOfPaymentModel>(jsonContent);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a client whose Accept header is oav.content_type and whose Authorization comes
        /// from the static token fields as they stand now; callers make a new one after a token
        /// refresh for that reason.
        /// </summary>
        private static HttpClient CreateHttpClient(OAuthValues oav)
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(oav.content_type));
            httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Teya.tokenType, Teya.accessToken);
            return httpClient;
        }

        /// <summary>
        /// Builds the message for one send; an empty jsonRequest means no body, any other string
        /// becomes StringContent in UTF-8 with oav.content_type, giving for example
        /// application/json; charset=utf-8.
        /// </summary>
        private static HttpRequestMessage CreateHttpRequestMessage(OAuthValues oav, HttpMethod httpMethod, string jsonRequest)
        {
            // Assigns the process-wide protocol setting before every request, leaving TLS 1.2 as
            // the only one enabled.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var request = new HttpRequestMessage(httpMethod, oav.url);
            if (jsonRequest != "")
            {
                request.Content = new StringContent(jsonRequest, System.Text.Encoding.UTF8, oav.content_type);
            }
            return request;
        }

        /// <summary>
        /// Refreshes with the stored refresh token through Token.RefreshToken, which updates the
        /// static fields on success; any exception is logged by its message and turned into false,
        /// so callers decide whether to retry.
        /// </summary>
        private static async Task<bool> GetToken()
        {
            try
            {
                await Token.RefreshToken(Teya.refreshToken);
            }
            catch (Exception ex)
            {
                utt.TrcLog("GetToken() ", ex.Message.ToString());
                return false;
            }
            return true;
        }

        #endregion
    }
}
