/*
 * Sends blocking JSON REST calls (GET, POST, PUT, DELETE and a multipart mail upload) and reports
 * failures through the returned T. Each call builds a fresh HttpClient from GetHttpClientHandler,
 * sets process-wide TLS options, copies the caller's headers and logs the request under a short
 * random key. It then waits for the response. Status 200, 201 or 202 is deserialized into T by
 * GetSuccessResponse, while any other status or exception goes to GetErrorResponse, which returns
 * a new T whose Status is the network-error resource text. A finally block logs the result code
 * and body under the same key.
 */
using Newtonsoft.Json;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Properties;
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PhishingReporter.Http
{
    public class RestHttpClient
    {
        /// <summary>
        /// The class has no fields, so a new instance per caller and a shared one behave the same.
        /// </summary>
        public static RestHttpClient Create()
        {
            return new RestHttpClient();
        }

        /// <summary>
        /// Returns the body of a 200, 201 or 202 response deserialized into T. Any other status, a
        /// timeout or malformed JSON yields the object from GetErrorResponse instead. T needs a
        /// public parameterless constructor and, for the error path, a settable Status member.
        /// </summary>
        public T Get<T>(string url, WebHeaderCollection headers) where T : new()
        {
            var responseContent = string.Empty;
            // The first eight characters of a new GUID tag both the request and the result log
            // lines, so the two can be paired in the log.
            var logRequestKey = Guid.NewGuid().ToString().Substring(0, 8);
            // Stays Unused in the final log when no response arrived, for example on a connect
            // failure or a timeout.
            HttpStatusCode resultCode = HttpStatusCode.Unused;

            try
            {
                using (var httpClient = new HttpClient(GetHttpClientHandler()))
                {
                    // ServicePointManager settings are process-wide, so this also affects every
                    // other connection the process opens.
                    ConfigureServicePointManager();

                    httpClient.Timeout = TimeSpan.FromMinutes(2);
                    SetHttpHeaders(headers, httpClient);

                    Logger.LogDebug("GET Request (" + logRequestKey + ") to url : " + url);

                    // Blocks the calling thread until the response arrives, while GetAsync itself
                    // runs on a thread-pool thread. The two-minute timeout surfaces as an
                    // exception caught below.
                    var httpResponse = Task.Run(() => httpClient.GetAsync(url)).GetAwaiter().GetResult();
                    resultCode = httpResponse.StatusCode;
                    // The body is read before the status check so the error path, the success path
                    // and the final log all have it.
                    responseContent = httpResponse.Content.ReadAsStringAsync().Result;
                    // Only 200, 201 and 202 count as success; a 204 No Content or a 404 both go to
                    // the error path.
                    if (!(httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Accepted || httpResponse.StatusCode == HttpStatusCode.Created))
                    {
                        // The status name becomes the inner exception so it appears in the error
                        // log.
                        return GetErrorResponse<T>(new Exception("Error while posting request.", new Exception(httpResponse.StatusCode.ToString())), url, responseContent);
                    }

                    return GetSuccessResponse<T>(httpResponse, responseContent);
                }

            }
            catch (Exception ex)
            {
                // Also catches deserialization failures from GetSuccessResponse, because that call
                // runs inside the try.
                return GetErrorResponse<T>(ex, url, responseContent);
            }
            finally
            {
                // A finally block runs on every path, including the early returns, so each request
                // gets one result log line.
                Logger.LogDebug("GET Request (" + logRequestKey + ") result code : " + resultCode + " response : " + responseContent);
            }
        }

        /// <summary>
        /// Same flow as Get, but sends the request as JSON. The body is built by
        /// JsonBuilder.ToJsonContent after RequestInputHelper.ModifyRequest has processed it.
        /// </summary>
        public T Post<T>(string url, WebHeaderCollection headers, BaseRequest request) where T : new()
        {
            var responseContent = string.Empty;
            var logRequestKey = Guid.NewGuid().ToString().Substring(0, 8);
            HttpStatusCode resultCode = HttpStatusCode.Unused;

            try
            {
                // Reassigns the parameter, so the steps below serialize the object returned here.
                request = RequestInputHelper.ModifyRequest(request);

                using (var httpClient = new HttpClient(GetHttpClientHandler()))
                {
                    ConfigureServicePointManager();

                    httpClient.Timeout = TimeSpan.FromMinutes(2D);
                    SetHttpHeaders(headers, httpClient);

                    var postData = JsonBuilder.ToJsonContent(request);
                    // This text is used only for the debug log, and it is the same content that is
                    // sent below.
                    var postDataString = postData.ReadAsStringAsync().Result;
                    Logger.LogDebug("POST Request (" + logRequestKey + ") to url : " + url + " data : " + postDataString);

                    var httpResponse = Task.Run(() => httpClient.PostAsync(url, postData)).GetAwaiter().GetResult();
                    resultCode = httpResponse.StatusCode;
                    responseContent = httpResponse.Content.ReadAsStringAsync().Result;
                    if (!(httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Accepted || httpResponse.StatusCode == HttpStatusCode.Created))
                    {
                        return GetErrorResponse<T>(new Exception("Error while posting request.", new Exception(httpResponse.StatusCode.ToString())), url, responseContent);
                    }

                    return GetSuccessResponse<T>(httpResponse, responseContent);
                }

            }
            catch (Exception ex)
            {
                return GetErrorResponse<T>(ex, url, responseContent);
            }
            finally
            {
                Logger.LogDebug("POST Request (" + logRequestKey + ") result code : " + resultCode + " response : " + responseContent);
            }
        }

        /// <summary>
        /// HttpClient's DeleteAsync cannot carry a body, so this builds an HttpRequestMessage with
        /// JSON content and uses SendAsync. No timeout is set here, but SetHttpHeaders sets it to
        /// two minutes.
        /// </summary>
        public T Delete<T>(string url, WebHeaderCollection headers, BaseRequest request) where T : new()
        {
            var responseContent = string.Empty;
            var logRequestKey = Guid.NewGuid().ToString().Substring(0, 8);
            HttpStatusCode resultCode = HttpStatusCode.Unused;

            try
            {
                request = RequestInputHelper.ModifyRequest(request);

                using (var httpClient = new HttpClient(GetHttpClientHandler()))
                {
                    ConfigureServicePointManager();

                    SetHttpHeaders(headers, httpClient);
                    
                    // new Uri throws on a relative or malformed url, and that exception is
                    // returned as the error object by the catch below.
                    var requestMessage = new HttpRequestMessage
                    {
                        Content = JsonBuilder.ToJsonContent(request),
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(url)
                    };

                    var requestMessageString = requestMessage.Content.ReadAsStringAsync().Result;
                    Logger.LogDebug("DELETE Request (" + logRequestKey + ") to url : " + url + " data : " + requestMessageString);

                    var httpResponse = Task.Run(() => httpClient.SendAsync(requestMessage)).GetAwaiter().GetResult();
                    resultCode = httpResponse.StatusCode;
                    responseContent = httpResponse.Content.ReadAsStringAsync().Result;
                    if (!(httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Accepted || httpResponse.StatusCode == HttpStatusCode.Created))
                    {
                        return GetErrorResponse<T>(new Exception("Error while posting request.", new Exception(httpResponse.StatusCode.ToString())), url, responseContent);
                    }

                    return GetSuccessResponse<T>(httpResponse, responseContent);
                }

            }
            catch (Exception ex)
            {
                return GetErrorResponse<T>(ex, url, responseContent);
            }
            finally
            {
                Logger.LogDebug("DELETE Request (" + logRequestKey + ") result code : " + resultCode + " response : " + responseContent);
            }
        }

        /// <summary>
        /// Same flow as Post, with PUT as the verb.
        /// </summary>
        public T Put<T>(string url, WebHeaderCollection headers, BaseRequest request) where T : new()
        {
            var responseContent = string.Empty;
            var logRequestKey = Guid.NewGuid().ToString().Substring(0, 8);
            HttpStatusCode resultCode = HttpStatusCode.Unused;

            try
            {
                request = RequestInputHelper.ModifyRequest(request);

                using (var httpClient = new HttpClient(GetHttpClientHandler()))
                {
                    ConfigureServicePointManager();

                    httpClient.Timeout = TimeSpan.FromMinutes(2D);
                    SetHttpHeaders(headers, httpClient);

                    var postData = JsonBuilder.ToJsonContent(request);
                    var postDataString = postData.ReadAsStringAsync().Result;
                    Logger.LogDebug("PUT Request (" + logRequestKey + ") to url : " + url + " data : " + postDataString);


                    var httpResponse = Task.Run(() => httpClient.PutAsync(url, postData)).GetAwaiter().GetResult();
                    resultCode = httpResponse.StatusCode;
                    responseContent = httpResponse.Content.ReadAsStringAsync().Result;
                    if (!(httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Accepted || httpResponse.StatusCode == HttpStatusCode.Created))
                    {
                        return GetErrorResponse<T>(new Exception("Error while posting request.", new Exception(httpResponse.StatusCode.ToString())), url, responseContent);
                    }

                    return GetSuccessResponse<T>(httpResponse, responseContent);
                }

            }
            catch (Exception ex)
            {
                return GetErrorResponse<T>(ex, url, responseContent);
            }
            finally
            {
                Logger.LogDebug("PUT Request (" + logRequestKey + ") result code : " + resultCode + " response : " + responseContent);
            }
        }

        /// <summary>
        /// Posts a multipart form with a "Data" part holding the JSON request. When bytes are
        /// given, it adds a "File" part named File.eml carrying the raw mail. It logs under the
        /// POST label, and only the JSON part is logged, not the file bytes.
        /// </summary>
        public T NotifyEmail<T>(string url, WebHeaderCollection headers, BaseRequest request, byte[] emailFileAsByteArray) where T : new()
        {
            var responseContent = string.Empty;
            var logRequestKey = Guid.NewGuid().ToString().Substring(0, 8);
            HttpStatusCode resultCode = HttpStatusCode.Unused;

            try
            {
                request = RequestInputHelper.ModifyRequest(request);

                using (var httpClient = new HttpClient(GetHttpClientHandler()))
                {
                    ConfigureServicePointManager();

                    httpClient.Timeout = TimeSpan.FromMinutes(2D);
                    SetHttpHeaders(headers, httpClient);

                    var stringData = JsonBuilder.ToJsonContent(request);
                    // The JSON part's Content-Type header is sent with its charset parameter
                    // emptied.
                    stringData.Headers.ContentType.CharSet = string.Empty;

                    var stringDataString = stringData.ReadAsStringAsync().Result;

                    // Disposing the form also disposes the parts added to it, including
                    // stringData.
                    using (var formDataContent = new MultipartFormDataContent())
                    {
                        // The part name is passed already quoted, so Content-Disposition carries
                        // it exactly as given.
                        formDataContent.Add(stringData, "\"Data\"");

                        // A null or zero-length array sends the Data part alone.
                        if (emailFileAsByteArray != null && emailFileAsByteArray.Length > 0)
                        {
                            formDataContent.Add(new ByteArrayContent(emailFileAsByteArray), "\"File\"", "\"File.eml\"");
                        }

                        Logger.LogDebug("POST Request (" + logRequestKey + ") to url : " + url + " data : " + stringDataString);

                        var httpResponse = Task.Run(() => httpClient.PostAsync(url, formDataContent)).GetAwaiter().GetResult();
                        resultCode = httpResponse.StatusCode;
                        responseContent = httpResponse.Content.ReadAsStringAsync().Result;
                        if (!(httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Accepted || httpResponse.StatusCode == HttpStatusCode.Created))
                        {
                            return GetErrorResponse<T>(new Exception("Error while posting request.", new Exception(httpResponse.StatusCode.ToString())), url, responseContent);
                        }

                        return GetSuccessResponse<T>(httpResponse, responseContent);
                    }
                }

            }
            catch (Exception ex)
            {
                return GetErrorResponse<T>(ex, url, responseContent);
            }
            finally
            {
                Logger.LogDebug("POST Request (" + logRequestKey + ") result code : " + resultCode + " response : " + responseContent);
            }
        }

        /// <summary>
        /// Builds the failure result, a new T whose Status is set through dynamic binding to the
        /// NETWORK_ERROR resource. T must therefore expose a public writable Status that accepts
        /// that value, or the binder throws at run time. The caller attributes are filled at the
        /// call sites inside this class, so the log names the request method and line that failed.
        /// </summary>
        private static T GetErrorResponse<T>(Exception exc, string url, string responseContent, [CallerLineNumber] int line = 0, [CallerFilePath] string path = "", [CallerMemberName] string memberName = "") where T : new()
        {
            dynamic response = new T();
            response.Status = Resources.NETWORK_ERROR;
            Logger.LogError("Request url : " + url + " response content : " + responseContent+" ", exc, line, path, memberName);
            return (T)response;
        }

        /// <summary>
        /// With IsDefaultProxy off, the handler keeps its own defaults. With it on, requests go
        /// through WebRequest.DefaultWebProxy and authenticate as the logged-on user.
        /// </summary>
        public static HttpClientHandler GetHttpClientHandler()
        {
            if (!AppSettings.IsDefaultProxy)
            {
                return new HttpClientHandler();
            }

            return new HttpClientHandler
            {
                UseDefaultCredentials = true,
                Proxy = WebRequest.DefaultWebProxy
            };
        }

        /// <summary>
        /// Besides copying headers, it also sets the TLS versions and the two-minute timeout, so
        /// every request method gets them. A null header collection throws here, and the calling
        /// method returns that as the error object.
        /// </summary>
        private static void SetHttpHeaders(WebHeaderCollection headers, HttpClient httpClient)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            httpClient.Timeout = TimeSpan.FromMinutes(2D);

            foreach (string key in headers.Keys)
            {
                if (httpClient.DefaultRequestHeaders.Contains(key))
                {
                    httpClient.DefaultRequestHeaders.Remove(key);
                }

                // Add validates each name, and content headers such as Content-Type are rejected
                // with an exception that ends in the error result.
                httpClient.DefaultRequestHeaders.Add(key, headers.Get(key));
            }

        }

        /// <summary>
        /// Turns on Expect: 100-continue and TLS 1.0, 1.1 and 1.2 for the whole process. It runs
        /// before each request is sent, so new connections pick these values up.
        /// </summary>
        private static void ConfigureServicePointManager()
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Deserializes the body into T with null values and unknown properties ignored, so extra
        /// fields in the response don't fail the call. Dates go through JsonDateTimeConverter.
        /// Malformed JSON throws here, and the caller's catch turns it into the error result.
        /// </summary>
        private static T GetSuccessResponse<T>(HttpResponseMessage httpResponseMessage, string responseContent)
        {
            var settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            settings.Converters.Add(new JsonDateTimeConverter());
            return JsonConvert.DeserializeObject<T>(responseContent, settings);
        }
    }
}
