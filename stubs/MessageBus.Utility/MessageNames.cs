// Stand-in for the message bus library's utilities (not available here).
using System;
using System.Reflection;

namespace NationalInstruments.Skyline.MessageBus.Utility
{
    /// <summary>Resolves a message class to the bus name in its [Message] attribute.</summary>
    public static class MessageNames
    {
        public static string Of(Type messageType)
        {
            return messageType.GetCustomAttribute<MessageAttribute>()?.Name
                ?? throw new ArgumentException($"{messageType} has no [Message] name.", nameof(messageType));
        }
    }
}
