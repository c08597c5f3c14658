/*
 * Wraps one RestSharp client bound to a base address. Execute and DownloadData both go through
 * Send, which builds the request, adds the Token and SessionGuid headers when set, extra headers,
 * query parameters and a JSON body, runs it synchronously and throws on failure; Execute then
 * reads the body with Newtonsoft as T, while DownloadData returns the raw bytes. Token and
 * SessionGuid are instance state that applies to every later request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;

namespace QuataVik.Enterpise.Service.Helpers
{
    /// <summary>
    /// REST client of the AS-8X Wages web service.
    /// </summary>
    public class WagesClient
    {
        private readonly RestClient client;

        /// <summary>
        /// Null or empty means no Authorization header is added.
        /// </summary>
        public string Token { get; set; }
        public string SessionGuid { get; set; }

        public WagesClient(string address)
        {
            client = new RestClient(address);
        }

        public T Execute<T>(Method method, string resource, object body = null, TimeSpan? timeout = null,
            List<KeyValuePair<string, string>> parameters = null, List<KeyValuePair<string, string>> headers = null)
        {
            IRestResponse response = Send(method, resource, body, timeout, parameters, headers);
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public byte[] DownloadData(Method method, string resource, object body = null, TimeSpan? timeout = null,
            List<KeyValuePair<string, string>> parameters = null, List<KeyValuePair<string, string>> headers = null)
        {
            return Send(method, resource, body, timeout, parameters, headers).RawBytes;
        }

        private IRestResponse Send(Method method, string resource, object body, TimeSpan? timeout,
            List<KeyValuePair<string, string>> parameters, List<KeyValuePair<string, string>> headers)
        {
            var request = new RestRequest(resource, method);
            if (timeout.HasValue)
            {
                // Converted to whole milliseconds, so 30 seconds becomes 30000; without a value,
                // no timeout is set on the request.
                request.Timeout = (int)timeout.Value.TotalMilliseconds;
            }
            if (!string.IsNullOrEmpty(Token))
            {
                request.AddHeader("Authorization", "Bearer " + Token);
            }
            if (!string.IsNullOrEmpty(SessionGuid))
            {
                request.AddHeader("SessionGuid", SessionGuid);
            }
            foreach (var header in headers ?? new List<KeyValuePair<string, string>>())
            {
                request.AddHeader(header.Key, header.Value);
            }
            foreach (var parameter in parameters ?? new List<KeyValuePair<string, string>>())
            {
                request.AddQueryParameter(parameter.Key, parameter.Value);
            }
            if (body != null)
            {
                // Serialized with Newtonsoft defaults and sent as the body with content type
                // application/json; a null body sends none.
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            }

            IRestResponse response = client.Execute(request);
            // Transport failures are checked first, so the thrown exception keeps the inner error;
            // a completed call with a non-success status then throws with its code, description
            // and body text.
            if (response.ErrorException != null)
            {
                throw new Exception($"{method} {resource}: {response.ErrorMessage}", response.ErrorException);
            }
            if (!response.IsSuccessful)
            {
                throw new Exception($"{method} {resource}: {(int)response.StatusCode} {response.StatusDescription} {response.Content}");
            }
            return response;
        }
    }
}
