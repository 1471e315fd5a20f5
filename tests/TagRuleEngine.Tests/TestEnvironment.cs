using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    /// <summary>
    /// A temporary Config, Data and stand-in settings with free ports, made from the shipped
    /// Config/TagRuleEngine.json and stubs/StandInSettings.json, and an HTTP client for its gateway.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Send uses AdminKey unless a test passes another key or null.
        /// </summary>
        public const string AdminKey = "admin-key";
        public const string ReaderKey = "reader-key";
        public const string DefaultWorkspace = "7d5c3d3e-0000-4000-8000-000000000001";
        public const string LabWorkspace = "7d5c3d3e-0000-4000-8000-000000000002";

        public TestEnvironment()
        {
            // The "N" format gives 32 hex digits with no dashes, so each environment gets its own
            // root.
            Root = Path.Combine(Path.GetTempPath(), "tagrule-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDirectory);
            Directory.CreateDirectory(DataDirectory);
            var databasePort = FreePort();
            GatewayUrl = $"http://127.0.0.1:{FreePort()}/";

            var settings = JObject.Parse(File.ReadAllText(Path.Combine(RepositoryRoot, "stubs", "StandInSettings.json")));
            settings["webGatewayUrl"] = GatewayUrl;
            settings["databasePort"] = databasePort;
            settings["alarmQueryPageSize"] = 2;
            File.WriteAllText(SettingsPath, settings.ToString());

            var config = JObject.Parse(File.ReadAllText(Path.Combine(RepositoryRoot, "Config", "TagRuleEngine.json")));
            // The text 27817 in the connection string is replaced with the chosen database port.
            // For example, with port 50123 ":27817" becomes ":50123"; a string without 27817 is
            // left unchanged.
            config["Mongo.ConnectionString"] = config["Mongo.ConnectionString"].ToString().Replace("27817", databasePort.ToString());
            File.WriteAllText(Path.Combine(ConfigDirectory, "TagRuleEngine.json"), config.ToString());
            // The 60 second timeout applies to every Send.
            Http = new HttpClient { BaseAddress = new Uri(GatewayUrl), Timeout = TimeSpan.FromSeconds(60) };
        }

        /// <summary>
        /// Walks up from the test output directory to the first directory that contains
        /// stubs/StandInSettings.json.
        /// </summary>
        public static string RepositoryRoot
        {
            get
            {
                var directory = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(directory.FullName, "stubs", "StandInSettings.json")))
                {
                    directory = directory.Parent;
                }

                return directory.FullName;
            }
        }

        public string Root { get; }

        public string ConfigDirectory => Path.Combine(Root, "Config");

        public string DataDirectory => Path.Combine(Root, "Data");

        public string RulesDirectory => Path.Combine(DataDirectory, "TagRuleEngineRules");

        public string SettingsPath => Path.Combine(Root, "StandInSettings.json");

        public string GatewayUrl { get; }

        public HttpClient Http { get; }

        /// <summary>
        /// A new dictionary is built on each read, from the current paths.
        /// </summary>
        public IDictionary<string, string> Variables => new Dictionary<string, string>
        {
            ["SKYLINE_CONFIG_DIR"] = ConfigDirectory,
            ["SKYLINE_DATA_DIR"] = DataDirectory,
            ["SKYLINE_STANDIN_SETTINGS"] = SettingsPath
        };

        /// <summary>Sends a request through the web gateway; the body is JSON text or an object.</summary>
        public (HttpStatusCode Status, JToken Body) Send(HttpMethod method, string path, string key = AdminKey, object body = null, bool labview = false)
        {
            var request = new HttpRequestMessage(method, path);
            // A null key leaves out the header altogether, which the unauthenticated checks rely
            // on.
            if (key != null)
            {
                request.Headers.Add("x-ni-api-key", key);
            }

            if (labview)
            {
                request.Headers.Add("x-ni-labview", "true");
            }

            if (body != null)
            {
                // A string body is sent as it is. Any other object is serialised with
                // JToken.FromObject, so anonymous object property names such as searchPath go out
                // as written.
                var text = body as string ?? JToken.FromObject(body).ToString();
                request.Content = new StringContent(text, Encoding.UTF8, "application/json");
            }

            // The request is sent synchronously and blocks until the response arrives or the
            // timeout ends.
            var response = Http.Send(request);
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // An empty response body gives a null Body rather than a parse error.
            return (response.StatusCode, string.IsNullOrEmpty(content) ? null : JToken.Parse(content));
        }

        public void Dispose()
        {
            Http.Dispose();
            // An IOException while deleting is ignored, so files that are still in use do not fail
            // the test.
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again at once, so
            // the port is free when returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
