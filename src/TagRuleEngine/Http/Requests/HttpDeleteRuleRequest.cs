namespace NationalInstruments.Skyline.TagRuleEngine.Http.Requests
{
    using System.Collections.Generic;
    using SkylineMessageLibrary.TagRuleEngineMessages;

    /// <summary>
    /// Http Body for a delete request
    /// </summary>
    public class HttpDeleteRuleRequest
    {
        #region Properties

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
        public TagRuleEngineDeleteRulesRequest ToAmqpDeleteRulesRequest(string id)
        {
            // A default (None) option is replaced with DeleteAllInstances. This mutates the request
            // object, so the property reads DeleteAllInstances after the call.
            if (DeletionOption == DeletionOption.None)
            {
                DeletionOption = DeletionOption.DeleteAllInstances;
            }

            // The single route ID is wrapped in a one-element list, so single and bulk deletes
            // share the same message type.
            return new TagRuleEngineDeleteRulesRequest(
               new List<string> {id}, 
               DeletionOption);
        }

        #endregion
    }
}
