// Settings of the stand-ins that replace the servers the service talks to (see README).
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.Skyline.MessageBus.Auth;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.Shared.Service
{
    /// <summary>Read from SKYLINE_STANDIN_SETTINGS, else stubs/StandInSettings.json under the current directory.</summary>
    public class StandInSettings
    {
        [JsonProperty("webGatewayUrl")]
        public string WebGatewayUrl { get; set; }

        [JsonProperty("databasePort")]
        public int DatabasePort { get; set; }

        /// <summary>First URL segment to the bus queue of the service that serves it.</summary>
        [JsonProperty("gatewayServices")]
        public Dictionary<string, string> GatewayServices { get; set; } = new Dictionary<string, string>();

        [JsonProperty("alarmQueryPageSize")]
        public int AlarmQueryPageSize { get; set; } = 100;

        [JsonProperty("workspaces")]
        public List<AuthWorkspace> Workspaces { get; set; } = new List<AuthWorkspace>();

        [JsonProperty("users")]
        public List<StandInUser> Users { get; set; } = new List<StandInUser>();

        /// <summary>Minion id to system alias.</summary>
        [JsonProperty("systems")]
        public Dictionary<string, string> Systems { get; set; } = new Dictionary<string, string>();

        public static StandInSettings Current { get; set; }

        public static string DefaultPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("SKYLINE_STANDIN_SETTINGS");
                return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "stubs", "StandInSettings.json") : path;
            }
        }

        public static StandInSettings Load(string path)
        {
            return JsonConvert.DeserializeObject<StandInSettings>(File.ReadAllText(path));
        }
    }

    public class StandInUser
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        /// <summary>A service's whitelisted key, which may exchange itself for session keys.</summary>
        [JsonProperty("service")]
        public bool Service { get; set; }

        [JsonProperty("policies")]
        public List<AuthPolicy> Policies { get; set; } = new List<AuthPolicy>();
    }
}
