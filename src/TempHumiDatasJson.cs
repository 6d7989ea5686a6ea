/*
 * Serializable reading that carries uptime from DatasJson together with temperature and humidity.
 * DefaultValueHandling.Ignore with DefaultValue drops a field equal to its sentinel, -127 or -1.
 */
using Newtonsoft.Json;
using SensorHub.Servers.JsonFormat;
using System.ComponentModel;

namespace SensorHub.TempHumi
{
    public class TempHumiDatasJson : DatasJson
    {
        private float _temperature;
        private float _humidity;


        [DefaultValue(-127f)]
        [JsonProperty("temperature", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }

        [JsonProperty("humidity", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(-1f)]
        public float humidity
        {
            get { return _humidity; }
            set { _humidity = value; }
        }

        /// <summary>
        /// TempHumi passes its sentinels unchanged when a channel had no data.
        /// </summary>
        public TempHumiDatasJson(string uptime, float temperature, float humidity)
        {
            this.uptime = uptime;
            this.temperature = temperature;
            this.humidity = humidity;
        }
    }
}
