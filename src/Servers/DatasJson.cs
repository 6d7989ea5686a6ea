using Newtonsoft.Json;

namespace SensorHub.Servers.JsonFormat
{
    public class DatasJson
    {
        /// <summary>Comes first in the JSON, before the readings of a subclass.</summary>
        [JsonProperty("uptime", Order = -2)]
        public string uptime { get; set; }
    }
}
