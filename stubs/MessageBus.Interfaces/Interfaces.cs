// Stand-in for the message bus library's interfaces (not available here).
using System.Collections.Generic;

namespace NationalInstruments.Skyline.MessageBus.Interfaces
{
    /// <summary>Where a response goes and how the requester matches it.</summary>
    public interface IRoutingSource
    {
        string ReplyTo { get; }

        string CorrelationId { get; }
    }

    /// <summary>MEF contract: message name to its LabVIEW body conversions.</summary>
    public interface ILvConversion
    {
        IEnumerable<KeyValuePair<string, MessageConversion>> Conversions { get; }
    }

    public interface ITraceLogger
    {
        void Error(string message);

        void Error(string format, params object[] args);

        void Info(string message);

        void Log(TracePoint tracePoint, string message);

        TracePoint MakeTracePoint(string name);
    }

    /// <summary>Synchronous request and reply; null when no reply comes.</summary>
    public interface IAmqpServiceCommunicator
    {
        GenericMessage PublishRequest(RequestMessage request);
    }
}
