/*
 * JSON shapes for the signals response: a list of per-day signals, each with a day string, a daily
 * level and hourly Values keyed by Pas.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class Signal
    {
        [JsonProperty("GenerationFichier")]
        public DateTime GenerationFichier { get; set; }

        [JsonProperty("jour")]
        public string Jour {  get; set; }

        [JsonProperty("dvalue")]
        public int Dvalue { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("values")]
        public List<Value> Values { get; set; }
    }
    public class Value
    {
        /// <summary>
        /// CalculateDayLevel matches Pas against the current hour to pick the hourly level.
        /// </summary>
        [JsonProperty("pas")]
        public int Pas { get; set; }

        [JsonProperty("hvalue")]
        public int Hvalue { get; set; }

    }
    public class SignalsList
    {
        [JsonProperty("signals")]
        public List<Signal> Signals { get; set; }
    }
}
