using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>An event as the Office 365 calendar REST API (v1.0) returns it.</summary>
    public class Office365CalendarItem
    {
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsCancelled { get; set; }
        public JObject Body { get; set; }
        [JsonProperty("Location")]
        public JObject LocationValue { get; set; }
        public JArray Attendees { get; set; }

        [JsonIgnore]
        public string Description => (string)Body?["Content"];

        [JsonIgnore]
        public string Location => (string)LocationValue?["DisplayName"];

        [JsonIgnore]
        public string[] RequiredAttendee => Attendees?.Where(a => (string)a["Type"] == "Required").Select(a => (string)a["EmailAddress"]?["Address"]).ToArray();
    }
}
