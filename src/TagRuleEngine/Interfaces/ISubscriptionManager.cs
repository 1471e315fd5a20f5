using System;
using System.Collections.Generic;

using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TagRuleEngine.Interfaces
{
    /// <summary>
    /// Interface for the subscription manager that will subscribe to tag service on demand.
    /// </summary>
    public interface ISubscriptionManager : IDisposable
    {
        /// <summary>
        /// Creates subscribtion to tags with the given search path (iot.hierarchy.paths) from api if not already present.
        /// </summary>
        /// <param name="searchPath">
        /// Search path that will be used to subscribtion tags.
        /// </param>
        /// <returns>
        /// null in success other wise an error with the corresponding message.
        /// </returns>
        Error CreateSubscription(string searchPath);

        /// <summary>
        /// Creates subscribtion to given tags if not already present.
        /// </summary>
        /// <param name="tagPaths">
        /// A list of tag paths to be used for subscription.
        /// </param>
        /// <returns>
        /// null in success other wise an error with the corresponding message.
        /// </returns>
        Error CreateSubscription(List<string> tagPaths);

        /// <summary>
        /// Returns a list of tag paths for which a subscribtion exists.
        /// </summary>
        /// <returns>
        /// A list of tag paths for which subscribtions exist.
        /// </returns>
        HashSet<string> GetTagPathsForWhichSubscriptionsExist();
    }
}
