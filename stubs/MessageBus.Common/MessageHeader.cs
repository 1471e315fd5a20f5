// Stand-in for the message bus library's message header (not available here).
namespace NationalInstruments.Skyline.MessageBus.Common
{
    /// <summary>The header every bus message carries.</summary>
    public class MessageHeader
    {
        /// <summary>The API or session key the receiving service authenticates.</summary>
        public string ApiKey { get; set; }

        public MessageHeader Clone() => (MessageHeader)MemberwiseClone();
    }
}
