using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.TagRuleEngine.Http.Models;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities.Http;
using NationalInstruments.Skyline.SkylineUtilities.Logging;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Requests
{
    /// <summary>
    /// Http Body for an update rule request.
    /// </summary>
    [JsonConverter(typeof(OptionalFieldJsonConverter))]
    public class HttpUpdateRuleRequest : IHasFieldStatus
    {
        #region Properties

        /// <summary>
        /// Rule Update: Search Path component.
        /// </summary>
        public string SearchPath { get; set; }

        /// <summary>
        /// UPdate rule: Condition to update
        /// </summary>
        public Models.Condition Condition { get; set; }

        /// <summary>
        /// Rule Update: Conditions to update
        /// </summary>
        public List<Models.Condition> Conditions { get; set; }

        /// <summary>
        /// Rule Update: Notification Strategy IDs
        /// </summary>
        public List<string> NotificationStrategyIds { get; set; }

        /// <summary>
        /// Rule Update: disabled flag 
        /// </summary>
        public bool? Disabled { get; set; }

        /// <summary>
        /// Rule Update: Display Name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Rule Update: Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Rule Update: AlarmInstanceDisplayNameTemplate
        /// </summary>
        public string AlarmInstanceDisplayNameTemplate { get; set; }

        /// <summary>
        /// Rule Update: AlarmInstanceDescriptionTemplate
        /// </summary>
        public string AlarmInstanceDescriptionTemplate { get; set; }

        /// <summary>
        /// User-specified custom metadata.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Keywords associated with this tag.
        /// </summary>
        public List<string> Keywords { get; set; }

        /// <summary>
        /// dictionary representing weather the fields in the json request were specified by the user.
        /// </summary>
        public Dictionary<string, FieldDeserializationStatus> FieldStatus { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Converts an http update rule request to an AMQP update rule request.
        /// </summary>
        /// <param name="id">ID of the rule to update</param>
        /// <returns></returns>
        public TagRuleEngineUpdateRuleRequest ToAmqpUpdateRuleRequest(string id)
        {
            // Each field that appeared in the JSON, including one sent explicitly as null, sets
            // its bit in the update flags. Fields left out are never updated.
            var updates = Updates.None;

            // The indexer throws if the converter did not record a status for a field. It assumes
            // OptionalFieldJsonConverter fills an entry for every property.
            if (FieldStatus[nameof(SearchPath)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.SearchPath;
            }

            // Condition and Conditions are flagged independently, so a request can mark both at
            // once.
            if (FieldStatus[nameof(Condition)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.Condition;
            }

            if (FieldStatus[nameof(Conditions)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.Conditions;
            }

            if (FieldStatus[nameof(NotificationStrategyIds)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.NotificationStrategyIds;
            }

            // An explicit null for Disabled still sets the flag. In that case false is sent,
            // because of GetValueOrDefault below.
            if (FieldStatus[nameof(Disabled)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.Disabled;
            }

            if (FieldStatus[nameof(DisplayName)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.DisplayName;
            }

            if (FieldStatus[nameof(Description)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.Description;
            }

            if (FieldStatus[nameof(AlarmInstanceDisplayNameTemplate)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.AlarmInstanceDisplayNameTemplate;
            }

            if (FieldStatus[nameof(AlarmInstanceDescriptionTemplate)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.AlarmInstanceDescriptionTemplate;
            }

            if (FieldStatus[nameof(Properties)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.Properties;
            }

            if (FieldStatus[nameof(Keywords)] != FieldDeserializationStatus.NotSpecified)
            {
                updates |= Updates.Keywords;
            }

            // Condition and Conditions are converted only when non-null. An unspecified Disabled
            // becomes false, but its flag bit tells the receiver whether to apply it.
            return new TagRuleEngineUpdateRuleRequest(id,
                updates,
                SearchPath,

                Condition?.ToAmqpCondition(),
                Conditions?.ConvertAll(t => t.ToAmqpCondition()),
                NotificationStrategyIds,

                Disabled.GetValueOrDefault(),
                DisplayName,
                Description,
                AlarmInstanceDisplayNameTemplate,
                AlarmInstanceDescriptionTemplate,
                Properties,
                Keywords);
        }

        #endregion
    }
}
