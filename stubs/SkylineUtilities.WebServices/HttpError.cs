// Stand-in for the Skyline utilities library's HTTP error object (not available here).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineUtilities.WebServices
{
    /// <summary>The JSON error object of an HTTP API, with errors about single resources inside it.</summary>
    public class HttpError
    {
        [JsonConstructor]
        private HttpError()
        {
        }

        public HttpError(Error error)
        {
            Name = error.Name;
            Message = error.Message;
            Args = error.Args;
            InnerErrors.AddRange(error.InnerErrors.Select(inner => new HttpError(inner)));
        }

        public string Name { get; set; }

        public string Message { get; set; }

        public List<string> Args { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        public List<HttpError> InnerErrors { get; } = new List<HttpError>();

        public void AddInnerError(Error error, string resourceType, string resourceId)
        {
            InnerErrors.Add(new HttpError(error) { ResourceType = resourceType, ResourceId = resourceId });
        }
    }
}
