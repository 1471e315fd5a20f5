/*
 * Plain data holder that groups notification strategies and rules with a persisted flag, and has
 * no logic of its own.
 */
using System.Collections.Generic;
using NationalInstruments.Skyline.SkylineMessageLibrary.NotificationMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    public class PredefinedRuleFile
    {
        /// <summary>
        /// Neither list has an initializer, so each stays null until a caller assigns it.
        /// </summary>
        public List<NotificationStrategy> NotificationStrategies { get; set; }
        public List<Rule> Rules { get; set; }
        public bool Persisted { get; set; }
    }
}
