using Newtonsoft.Json;
using System;
using System.Globalization;

namespace PhishingReporter.Helper
{
    public class JsonDateTimeConverter : JsonConverter
    {
        private string _dateTimeFormat = "dd/MM/yyyy HH:mm";
        private string _timeZoneId = "UTC";

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(DateTime) || objectType == typeof(DateTime?));
        }

        /// <summary>
        /// Text must match "dd/MM/yyyy HH:mm" exactly under the invariant culture. For example
        /// "07/03/2021 09:05" is day 7, month 3. Anything else, including null, is returned
        /// unchanged as the raw token value.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            //Convert dd/MM/yyyy HH:mm to utc

            DateTime dateTime;
            if (DateTime.TryParseExact(reader.Value?.ToString(), _dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(_timeZoneId);
                return TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZoneInfo);
            }
            return reader.Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            //Convert utc date time to dd/MM/yyyy HH:mm
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(_timeZoneId);
            // Convert.ToDateTime throws on values that cannot be converted to a DateTime. A local
            // time is taken to UTC first. With the zone fixed to UTC, the written clock time equals
            // the UTC value.
            DateTime dateTime = Convert.ToDateTime(value);
            dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime, timeZoneInfo);
            writer.WriteValue(dateTime.ToString(_dateTimeFormat, CultureInfo.InvariantCulture));
        }
    }
}
