using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Requests
{
    /// <summary>
    /// Http Body for a toggle request
    /// </summary>
    public class HttpToggleRulesRequest
    {
        #region Properties

        /// <summary>
        /// List of IDs to toggle
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<string> Ids { get; set; }

        /// <summary>
        /// Indicates whether the rule(s) should be enabled or disabled
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public bool Disabled { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Converts an HTTP toggle request into an AMQP toggle request.
        /// </summary>
        /// <returns></returns>
        public TagRuleEngineToggleRulesRequest ToAmqpToggleRulesRequest()
        {
            // Both fields are required in JSON, so Disabled always comes from the caller. The same
            // flag applies to every ID in the list.
            return new TagRuleEngineToggleRulesRequest(
                Ids,
                Disabled);
        }

        #endregion
    }
}
