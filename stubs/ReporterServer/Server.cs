// Stand-in for the product's reporting server (ApiUrl) and the Enterprise Vault web server's download page: stores every request in a data folder and answers only from what was queued or received there.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReporterServer
{
    public class Server : IDisposable
    {
        private static readonly string[] ActionKeys = { "deleteActions", "warningActions", "deleteAndNotifyActions" };
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly object _lock = new object();
        private int _sequence;

        public string DataFolder { get; }

        /// <summary>
        /// apiUrl is the ApiUrl the callers are configured with; the listener takes the root of
        /// its host and port, so the vault's download page is served beside the API.
        /// </summary>
        public Server(string apiUrl, string dataFolder)
        {
            var uri = new Uri(apiUrl);
            _basePath = Regex.Replace(uri.AbsolutePath, "/+", "/").TrimEnd('/');
            DataFolder = Path.GetFullPath(dataFolder);
            _listener.Prefixes.Add(uri.Scheme + "://" + uri.Authority + "/");
        }

        public void Start()
        {
            foreach (var folder in new[] { "requests", "heartbeat", "ev" })
            {
                Directory.CreateDirectory(Path.Combine(DataFolder, folder));
            }

            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var method = request.HttpMethod;
            byte[] body;
            using (var stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }

            var path = Regex.Replace(request.Url.AbsolutePath, "/+", "/");
            var route = path.StartsWith(_basePath + "/", StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length).Trim('/') : path.Trim('/');
            var stem = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref _sequence).ToString("D4") + "_" + method + "_" +
                       Regex.Replace(route.Replace('/', '_'), @"[^\w.\-]", "-");
            var stemPath = Path.Combine(DataFolder, "requests", stem);
            File.WriteAllBytes(stemPath + ".txt", body);

            var code = 200;
            var contentType = "application/json";
            byte[] answer;
            try
            {
                if (method == "GET" && path.Equals("/EnterpriseVault/download.asp", StringComparison.OrdinalIgnoreCase))
                {
                    var saveSetId = request.QueryString["SavesetID"];
                    var file = Directory.GetFiles(Path.Combine(DataFolder, "ev"))
                        .FirstOrDefault(f => Path.GetFileName(f) == saveSetId || Path.GetFileNameWithoutExtension(f) == saveSetId);
                    code = file == null ? 404 : 200;
                    contentType = file == null ? contentType : "application/octet-stream";
                    answer = file == null ? Json("NOT_FOUND", "No archived message for SavesetID " + saveSetId) : File.ReadAllBytes(file);
                }
                else if (method == "POST" && route == "notify/email/v2")
                {
                    var hasData = Notify(request.ContentType, body, stemPath);
                    code = hasData ? 200 : 400;
                    answer = hasData ? Json("SUCCESS") : Json("ERROR", "No readable Data part");
                }
                else if (method == "POST" && route == "heartbeat")
                {
                    answer = Json("SUCCESS", null, Heartbeat(Email(body)));
                }
                else if (method == "PUT" && Regex.IsMatch(route, "^investigations/[^/]+/user$"))
                {
                    Finish(route.Split('/')[1], Email(body));
                    answer = Json("SUCCESS");
                }
                else if ((method == "POST" && (route == "diagnostic" || Regex.IsMatch(route, "^investigations/[^/]+/(user|result)$"))) ||
                         (method == "PUT" && Regex.IsMatch(route, "^investigations/(actions-(warning|delete|delete-and-notify)|[^/]+/progress)$")))
                {
                    var readable = Readable(route, body);
                    code = readable ? 200 : 400;
                    answer = readable ? Json("SUCCESS") : Json("ERROR", "The body is not the JSON object " + route + " takes");
                }
                else
                {
                    code = 404;
                    answer = Json("NOT_FOUND", "No route " + method + " " + path);
                }
            }
            catch (Exception e)
            {
                code = 400;
                answer = Json("ERROR", e.Message);
            }

            var line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + method + " " + request.Url.PathAndQuery + " -> " + code + " requests/" + stem + ".txt";
            Console.WriteLine(line);
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(DataFolder, "requests.log"),
                    line + " | " + string.Join("; ", request.Headers.AllKeys.Select(k => k + ": " + request.Headers[k])) + Environment.NewLine);
            }

            try
            {
                context.Response.StatusCode = code;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("  answer not sent: " + e.Message);
            }
        }

        /// <summary>
        /// Splits the multipart body on its boundary and keeps the Data part (which must be a JSON
        /// object) and the File part beside the raw request.
        /// </summary>
        private static bool Notify(string contentType, byte[] body, string stemPath)
        {
            var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var hasData = false;
            if (boundary.Length == 0)
            {
                return false;
            }

            foreach (var part in Latin1.GetString(body).Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                {
                    continue;
                }

                var name = Regex.Match(part.Substring(0, split), "(?i)(?<!file)name=\"?([^\";\r\n]+)").Groups[1].Value;
                var content = Latin1.GetBytes(part.Substring(split + 4, Math.Max(0, part.Length - split - 6)));
                if (name == "Data")
                {
                    try
                    {
                        hasData = Parse(Encoding.UTF8.GetString(content)) != null;
                        File.WriteAllBytes(stemPath + ".Data.json", content);
                    }
                    catch (JsonException)
                    {
                    }
                }
                else if (name == "File")
                {
                    File.WriteAllBytes(stemPath + ".File.eml", content);
                }
            }

            return hasData;
        }

        /// <summary>
        /// Answers the queue file of that e-mail: its investigations as they stand, and its
        /// actions once (they are emptied in the file afterwards).
        /// </summary>
        private JObject Heartbeat(string email)
        {
            lock (_lock)
            {
                var file = QueueFile(email);
                var queue = file == null ? new JObject() : Parse(File.ReadAllText(file));
                var data = new JObject();
                foreach (var key in new[] { "investigations" }.Concat(ActionKeys))
                {
                    data[key] = queue.GetValue(key, StringComparison.OrdinalIgnoreCase)?.DeepClone() as JArray ?? new JArray();
                }

                if (file != null)
                {
                    foreach (var property in queue.Properties().Where(p => ActionKeys.Contains(p.Name, StringComparer.OrdinalIgnoreCase)))
                    {
                        property.Value = new JArray();
                    }

                    File.WriteAllText(file, queue.ToString(Formatting.Indented));
                }

                return data;
            }
        }

        /// <summary>
        /// Marks the investigation finished in that e-mail's queue file, so later heartbeats list
        /// it as no longer active.
        /// </summary>
        private void Finish(string investigationId, string email)
        {
            lock (_lock)
            {
                var file = QueueFile(email);
                if (file == null)
                {
                    return;
                }

                var queue = Parse(File.ReadAllText(file));
                var investigation = (queue.GetValue("investigations", StringComparison.OrdinalIgnoreCase) as JArray)?.OfType<JObject>()
                    .FirstOrDefault(i => (string)i.GetValue("investigationId", StringComparison.OrdinalIgnoreCase) == investigationId);
                if (investigation == null)
                {
                    return;
                }

                var status = investigation.Properties().FirstOrDefault(p => p.Name.Equals("status", StringComparison.OrdinalIgnoreCase));
                investigation[status?.Name ?? "status"] = "Finished";
                File.WriteAllText(file, queue.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// The body must be a JSON object (else Parse throws): an investigation's own route names
        /// its investigationId, and the action-status puts carry their items.
        /// </summary>
        private static bool Readable(string route, byte[] body)
        {
            var json = Parse(Encoding.UTF8.GetString(body));
            var parts = route.Split('/');
            if (parts.Length == 3)
            {
                return (string)json.GetValue("investigationId", StringComparison.OrdinalIgnoreCase) == parts[1];
            }

            return !route.StartsWith("investigations/actions-") || json.GetValue("items", StringComparison.OrdinalIgnoreCase) is JArray;
        }

        private string QueueFile(string email)
        {
            return email == null ? null : Directory.GetFiles(Path.Combine(DataFolder, "heartbeat"), "*.json")
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(email, StringComparison.OrdinalIgnoreCase));
        }

        private static string Email(byte[] body)
        {
            return (string)Parse(Encoding.UTF8.GetString(body)).GetValue("email", StringComparison.OrdinalIgnoreCase);
        }

        private static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                   ?? throw new JsonSerializationException("Empty JSON body");
        }

        private static byte[] Json(string status, string message = null, JToken data = null)
        {
            var response = new JObject { ["status"] = status };
            if (message != null)
            {
                response["message"] = message;
            }

            if (data != null)
            {
                response["data"] = data;
            }

            return Encoding.UTF8.GetBytes(response.ToString(Formatting.None));
        }
    }
}
