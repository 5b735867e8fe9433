/*
 * Turns a request into compact camelCase JSON wrapped as UTF-8 application/json HTTP content.
 * SerializeObject uses the object's runtime type, so properties that subclasses of BaseRequest add
 * are included too.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Http;
using System.Text;

namespace PhishingReporter.Http
{
    public static class JsonBuilder
    {
        private static string SerializeToJsonString(BaseRequest request)
        {
            // Null and default values are left out, so a null CompanyId, a false flag or a 0
            // number produces no key at all.
            return JsonConvert.SerializeObject(request, new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }

        public static StringContent ToJsonContent(BaseRequest request)
        {
            return new StringContent(SerializeToJsonString(request), Encoding.UTF8, "application/json");
        }
    }

    public class ProcessOptions
    {
        public string Token { get; set; }
        public string BaseUrl { get; set; }
    }
}
