/*
 * Posts the collected system information as JSON to the configured API's diagnostic endpoint and
 * logs the outcome. SendDiagnosticData builds an HttpClient over the handler from
 * GetHttpClientHandler, whose proxy depends on the ProxyMode app setting. It copies headers from
 * WebHelper onto the client, then blocks until the POST completes. Non-success statuses and
 * exceptions raised inside its try both go to LogError, which adds the caller's file, member and
 * line to the log entry.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CyviNix.Extensions;
using CyviNix.Helper;
using Newtonsoft.Json;
using PhishingReporter.Extensions;

namespace CyviNix
{
    public class HttpOperation
    {
        public void SendDiagnosticData(SystemInformation.SystemInformation data)
        {
            // A missing ApiUrl setting leaves just "/diagnostic", because concatenating null gives
            // an empty string.
            var url = ConfigurationManager.AppSettings["ApiUrl"] + "/diagnostic";
            // content is declared outside the try so the catch block can report whatever response
            // body was read before a failure.
            var content = string.Empty;
            var responseStatus = HttpStatusCode.Unused;

            try
            {
                var headers = WebHelper.GetHttpHeaders();
                var httpClientHandler = GetHttpClientHandler();


                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this also affects
                    // every other request made by the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    httpClient.Timeout = TimeSpan.FromMinutes(2);
                    SetHttpHeaders(headers, httpClient);

                    // Task.Run moves the POST off the caller's context and GetResult blocks until
                    // it finishes, which makes this method synchronous. Dates in the body are
                    // formatted day/month/year hour:minute.
                    var httpResponseMessage = Task.Run(() => httpClient.PostAsync(url, new StringContent(JsonConvert.SerializeObject(data, new JsonSerializerSettings { DateFormatString = "dd/MM/yyyy HH:mm" }), Encoding.UTF8, "application/json"))).GetAwaiter().GetResult();

                    responseStatus = httpResponseMessage.StatusCode;

                    content = httpResponseMessage.Content.ReadAsStringAsync().Result;
                    // Only 200, 201 and 202 count as success; any other status, including other
                    // 2xx codes, is logged as an error with the URL, payload and body, and the
                    // status name becomes the inner exception's message.
                    if (httpResponseMessage.StatusCode != HttpStatusCode.OK && httpResponseMessage.StatusCode != HttpStatusCode.Accepted &&
                        httpResponseMessage.StatusCode != HttpStatusCode.Created)
                    {
                        // The logged payload is serialized with default settings, so its dates can
                        // differ in format from the posted body.
                        LogError("Request url : " + url + Environment.NewLine + "Request Data : " + JsonConvert.SerializeObject(data) +
                            Environment.NewLine + "Response content : " + content + Environment.NewLine,
                            new Exception("Error while posting request.", new Exception(httpResponseMessage.StatusCode.ToString())));
                    }
                    else
                    {
                        Logger.Instance.Log(Logger.LogLevel.Info, "Diagnostic data has been posted to server" +
                            Environment.NewLine + "Request Data : " + JsonConvert.SerializeObject(data));
                    }
                }
            }
            catch (Exception e)
            {
                LogError($"Request url : {url} response content : {content} ", e);
            }
        }

        /// <summary>
        /// Caller-info attributes fill line, path and member at each call site, so entries name the
        /// method that called LogError. Only the part after the last backslash of the path is kept,
        /// e.g. a\b\HttpOperation.cs gives HttpOperation.cs.
        /// </summary>
        private static void LogError(string message, Exception exception, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, [System.Runtime.CompilerServices.CallerFilePath] string path = "", [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            var filename = string.Empty;

            if (!string.IsNullOrEmpty(path))
                filename = path.Split('\\').Last();

            // Layout is message : file : member : line, followed on the next line by the exception
            // as rendered by the ToFormattedString extension.
            var logMessage = $"{message} : {filename} : {memberName} : {line}" + Environment.NewLine + exception.ToFormattedString();
            Logger.Instance.Log(Logger.LogLevel.Error, logMessage);
        }

        /// <summary>
        /// Any default header with the same name is removed before adding, so each key ends up with
        /// the single string from headers.Get; a key holding several values arrives as the
        /// comma-joined string that WebHeaderCollection.Get returns.
        /// </summary>
        private static void SetHttpHeaders(WebHeaderCollection headers, HttpClient httpClient)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            httpClient.Timeout = TimeSpan.FromMinutes(2);

            foreach (string key in headers.Keys)
            {
                if (httpClient.DefaultRequestHeaders.Contains(key)) httpClient.DefaultRequestHeaders.Remove(key);
                httpClient.DefaultRequestHeaders.Add(key, headers.Get(key));
            }
        }


        /// <summary>
        /// The proxy starts disabled and stays disabled for NoProxy or for an unparseable
        /// ProxyMode. The parse ignores case, so "custom" matches Custom. A numeric string also
        /// parses, and a number outside the enum reaches no case, which leaves the proxy off.
        /// </summary>
        private HttpClientHandler GetHttpClientHandler()
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.UseProxy = false;

            var isParsed = Enum.TryParse(ConfigurationManager.AppSettings["ProxyMode"], true, out ProxyMode proxyMode);
            if (isParsed)
            {
                switch (proxyMode)
                {
                    case ProxyMode.Auto:
                        httpClientHandler.UseProxy = true;
                        // Auto uses the machine's default proxy settings as returned by
                        // WebProxy.GetDefaultProxy.
                        httpClientHandler.Proxy = WebProxy.GetDefaultProxy();
                        break;
                    case ProxyMode.Custom:
                        var proxyAddress = ConfigurationManager.AppSettings["ProxyAddress"];
                        var proxyPort = ConfigurationManager.AppSettings["ProxyPort"];
                        var proxyUserName = ConfigurationManager.AppSettings["ProxyUserName"];
                        var proxyUserPassword = ConfigurationManager.AppSettings["ProxyUserPassword"];

                        httpClientHandler.UseProxy = true;
                        var customProxy = new WebProxy
                        {
                            Address = new Uri(proxyAddress + ":" + proxyPort),
                            BypassProxyOnLocal = false
                        };
                        // Credentials are attached only when both the name and the password are
                        // non-blank; otherwise the proxy is used without explicit credentials.
                        if (!proxyUserName.IsNullOrWhitespace() && !proxyUserPassword.IsNullOrWhitespace())
                        {
                            customProxy.UseDefaultCredentials = false;
                            customProxy.Credentials = new NetworkCredential(proxyUserName, proxyUserPassword);
                        }

                        httpClientHandler.Proxy = customProxy;
                        break;
                    case ProxyMode.NoProxy:
                        //ignored
                        break;
                }
            }
            else
            {
                // The valid names come from the enum itself, so the message always lists the
                // current ProxyMode options.
                Logger.Instance.Log(Logger.LogLevel.Error, "AppSettings > ProxyMode parse error, Http requests will work with NoProxy mode.(Valid options: " + string.Join(",", Enum.GetNames(typeof(ProxyMode))) + ")");
            }

            return httpClientHandler;
        }
    }
}
