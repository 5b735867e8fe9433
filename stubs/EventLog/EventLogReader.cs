// Stand-in for the Windows event log reader (System.Diagnostics.Eventing.Reader): reads events saved as event XML from the folder in EVENTLOG_DIR.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; }
        internal string Query { get; }
        public bool ReverseDirection { get; set; }
    }

    public class EventProperty
    {
        /// <summary>
        /// Value here is always the element's text as a string, whereas the Windows reader gives
        /// typed values such as numbers.
        /// </summary>
        internal EventProperty(object value) { Value = value; }
        public object Value { get; }
    }

    public class EventRecord : IDisposable
    {
        internal EventRecord(DateTime timeCreated, IList<EventProperty> properties)
        {
            TimeCreated = timeCreated;
            Properties = properties;
        }

        public DateTime? TimeCreated { get; }
        public IList<EventProperty> Properties { get; }

        public void Dispose() { }
    }

    /// <summary>
    /// Every *.xml file under the folder may hold one &lt;Event&gt; or an &lt;Events&gt; list, as
    /// Windows saves them. Events of the query's log (System/Channel) are filtered by the query's
    /// provider name, EventID and SystemTime bounds, oldest first or newest first.
    /// </summary>
    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> _records;

        /// <summary>
        /// The Windows reader runs the whole XPath query on a live log. This stub only picks
        /// provider names, EventIDs and SystemTime bounds out of the query text and reads saved
        /// files. An unset or missing folder gives no events.
        /// </summary>
        public EventLogReader(EventLogQuery eventQuery)
        {
            var providers = Regex.Matches(eventQuery.Query, @"Provider/@Name\s*=\s*'([^']*)'").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            var ids = Regex.Matches(eventQuery.Query, @"EventID\s*=\s*(\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            var bounds = Regex.Matches(eventQuery.Query, @"@SystemTime\s*(>=|<=|>|<)\s*'([^']*)'").Cast<Match>()
                .Select(m => Tuple.Create(m.Groups[1].Value, ParseTime(m.Groups[2].Value))).ToList();

            var folder = Environment.GetEnvironmentVariable("EVENTLOG_DIR");
            var files = string.IsNullOrEmpty(folder) || !Directory.Exists(folder)
                ? new string[0]
                : Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories);

            var found = new List<Tuple<DateTime, EventRecord>>();
            foreach (var file in files)
            {
                foreach (var e in XDocument.Load(file).Descendants().Where(x => x.Name.LocalName == "Event"))
                {
                    var system = Child(e, "System");
                    if (system == null || (string)Child(system, "Channel") != eventQuery.Path) continue;
                    if (providers.Any(p => (string)Child(system, "Provider")?.Attribute("Name") != p)) continue;
                    // Every EventID term must match here, so a query listing two IDs joined by or
                    // finds nothing.
                    if (ids.Any(id => ((string)Child(system, "EventID"))?.Trim() != id)) continue;
                    var systemTime = (string)Child(system, "TimeCreated")?.Attribute("SystemTime");
                    if (systemTime == null) continue;
                    var time = ParseTime(systemTime);
                    if (!bounds.All(b => Compare(time, b.Item1, b.Item2))) continue;
                    var properties = (Child(e, "EventData") ?? Child(e, "UserData"))?.Elements()
                        .Select(d => new EventProperty(d.Value)).ToList() ?? new List<EventProperty>();
                    found.Add(Tuple.Create(time, new EventRecord(time.ToLocalTime(), properties)));
                }
            }

            var ordered = eventQuery.ReverseDirection ? found.OrderByDescending(f => f.Item1) : found.OrderBy(f => f.Item1);
            _records = new Queue<EventRecord>(ordered.Select(f => f.Item2));
        }

        /// <summary>
        /// The next matching event, or null when there are no more.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return _records.Count > 0 ? _records.Dequeue() : null;
        }

        public void Dispose() { }

        private static XElement Child(XElement element, string localName)
        {
            return element.Elements().FirstOrDefault(x => x.Name.LocalName == localName);
        }

        private static bool Compare(DateTime time, string op, DateTime bound)
        {
            switch (op)
            {
                case ">=": return time >= bound;
                case "<=": return time <= bound;
                case ">": return time > bound;
                default: return time < bound;
            }
        }

        /// <summary>
        /// Event XML writes up to nine fraction digits; DateTime takes seven.
        /// </summary>
        private static DateTime ParseTime(string value)
        {
            value = Regex.Replace(value.Trim(), @"(\.\d{7})\d+", "$1");
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
