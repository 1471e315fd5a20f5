using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Requests
{
    /// <summary>
    /// Http Body for a delete request
    /// </summary>
    public class HttpDeleteRulesRequest
    {
        #region Properties

        /// <summary>
        /// List of IDs to delete
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<string> Ids { get; set; }

        /// <summary>
        /// Option specifying how a rule being depended on should be handled.
        /// </summary>
        public DeletionOption DeletionOption { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Converts an HTTP delete request into an AMQP delete request
        /// </summary>
        /// <returns></returns>
        public TagRuleEngineDeleteRulesRequest ToAmqpDeleteRulesRequest()
        {
            // A default (None) option becomes DeleteAllInstances. The request object itself is changed,
            // and later reads of the property see the new value.
            if (DeletionOption == DeletionOption.None)
            {
                DeletionOption = DeletionOption.DeleteAllInstances;
            }

            // Ids is passed by reference. It is required in JSON, but it can still be empty.
            return new TagRuleEngineDeleteRulesRequest(
                Ids,
                DeletionOption);
        }

        #endregion
    }
}
