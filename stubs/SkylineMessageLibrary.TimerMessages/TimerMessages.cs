// Stand-in for the message library of the timer service (not available here).
using NationalInstruments.Skyline.MessageBus;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TimerMessages
{
    public enum TimerCallbackType
    {
        Periodic,
        OneShot
    }

    public class TimerRegistration
    {
        [JsonProperty("type")]
        public TimerCallbackType Type { get; set; }

        [JsonProperty("intervalMinutes")]
        public int IntervalMinutes { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>Asks the timer service to call the sender back after the interval, with the token.</summary>
    [Message(Name = Name)]
    public class TimerRegisterCallbackRoutedMessage : JsonRouted<TimerRegistration>
    {
        public const string Name = "TimerRegisterCallbackRoutedMessage";
        public const string TimerServiceName = "Timer";

        public TimerRegisterCallbackRoutedMessage(GenericMessage message)
            : base(message)
        {
        }

        public TimerRegisterCallbackRoutedMessage(TimerCallbackType type, int intervalMinutes, string token)
            : base(Name, TimerServiceName)
        {
            Body.Type = type;
            Body.IntervalMinutes = intervalMinutes;
            Body.Token = token;
        }
    }

    public class TimerCallback
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    [Message(Name = Name)]
    public class TimerCallbackResponseRoutedMessage : JsonRouted<TimerCallback>
    {
        public const string Name = "TimerCallbackResponseRoutedMessage";

        public TimerCallbackResponseRoutedMessage(GenericMessage message)
            : base(message)
        {
        }

        public TimerCallbackResponseRoutedMessage(string serviceName, string token)
            : base(Name, serviceName)
        {
            Body.Token = token;
        }

        [JsonIgnore]
        public string Token => Body.Token;
    }

    public static class MessageExtensions
    {
        public static TimerRegisterCallbackRoutedMessage ToTimerRegisterCallbackRoutedMessage(this GenericMessage generic)
        {
            return generic.MessageName == TimerRegisterCallbackRoutedMessage.Name ? new TimerRegisterCallbackRoutedMessage(generic) : null;
        }

        public static TimerCallbackResponseRoutedMessage ToTimerCallbackResponseRoutedMessage(this GenericMessage generic)
        {
            return generic.MessageName == TimerCallbackResponseRoutedMessage.Name ? new TimerCallbackResponseRoutedMessage(generic) : null;
        }
    }
}
