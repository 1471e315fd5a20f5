// Stand-in for the message bus library's LabVIEW conversion pair (not available here).
using System;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>The in-place body rewriters the bus applies for LabVIEW clients of one message.</summary>
    public sealed class MessageConversion
    {
        public MessageConversion(Action<GenericMessage> toLv, Action<GenericMessage> fromLv)
        {
            ToLv = toLv;
            FromLv = fromLv;
        }

        public Action<GenericMessage> ToLv { get; }

        public Action<GenericMessage> FromLv { get; }
    }
}
