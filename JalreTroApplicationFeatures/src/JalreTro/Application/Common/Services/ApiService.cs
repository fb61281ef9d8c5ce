/*
 * Sends GET or POST requests through one HttpClient taken from the factory under a fixed name.
 * Each call sets the Accept and bearer Authorization headers, and for POST it builds a form or
 * JSON body from the caller's data. The response is returned unread, so checking the status and
 * disposing of it fall to the caller.
 */
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace JalreTro.Application.Common.Services
{
    public class ApiService
    {
        //Api general
        private readonly HttpClient _client;

        public ApiService(IHttpClientFactory httpClientFactory)
        {
            // Create a named HttpClient using the factory, so can use with ApiLogging feature to hit the api
            _client = httpClientFactory.CreateClient("ClientName");
        }

        public async Task<HttpResponseMessage> CallWebApi(string baseUrl, string apiPath, HttpMethod method, string mediaType,
                                                            object? postData = null, string? accessToken = null)
        {
            var apiUrl = baseUrl + apiPath;

            //get the named httpClient
            var client = _client;
            // Headers set on DefaultRequestHeaders stay on the shared client for later calls, so
            // Accept is cleared before the new media type is added; without the clear, types from
            // earlier calls would pile up.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

            if (!string.IsNullOrEmpty(accessToken))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            else
            {
                // Clears a token left by an earlier call, so a request made without a token does
                // not carry one.
                client.DefaultRequestHeaders.Authorization = null;
            }

            HttpResponseMessage response;
            if (method == HttpMethod.Get)
            {
                response = await client.GetAsync(apiUrl);
            }
            else if (method == HttpMethod.Post)
            {
                HttpContent? content = null;
                if (mediaType == "application/x-www-form-urlencoded")
                {
                    // Form encoding expects postData to be a list of string pairs; any other
                    // non-null type makes this cast throw InvalidCastException.
                    content = new FormUrlEncodedContent((List<KeyValuePair<string, string>>?)postData);
                }
                else if (mediaType == "application/json")
                {
                    content = new StringContent(JsonConvert.SerializeObject(postData), Encoding.UTF8, mediaType);
                }

                // For a media type other than these two, content stays null here.
                response = await client.PostAsync(apiUrl, content!);
            }
            else
            {
                throw new ArgumentException("Unsupported HTTP method.");
            }

            return response;
        }
    }

}
