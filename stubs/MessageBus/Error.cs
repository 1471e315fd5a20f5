// Stand-in for the message bus library's error type (not available here).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NationalInstruments.Skyline.MessageBus.Utility;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>
    /// An error with its code, the code's message filled in with the arguments, and inner errors.
    /// It travels on the bus as JSON; the code is found again from the name.
    /// </summary>
    public class Error
    {
        [JsonConstructor]
        private Error()
        {
        }

        public Error(ErrorCode code, params string[] args)
        {
            Code = code;
            Name = code.FullName;
            Args = args?.ToList() ?? new List<string>();
            Message = MessageTemplate.Fill(code.Message, Args);
        }

        [JsonIgnore]
        public ErrorCode Code { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("message")]
        public string Message { get; private set; }

        [JsonProperty("args")]
        public List<string> Args { get; private set; } = new List<string>();

        [JsonProperty("innerErrors")]
        public List<Error> InnerErrors { get; private set; } = new List<Error>();

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Code = ErrorCode.Lookup(Name);
        }

        public override string ToString()
        {
            var text = $"{Name}: {Message}";
            return InnerErrors.Any() ? $"{text} [{string.Join("; ", InnerErrors)}]" : text;
        }
    }
}
