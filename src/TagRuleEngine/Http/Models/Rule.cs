using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.TagRuleEngine.Http.Requests;
using NationalInstruments.Skyline.SkylineUtilities.Logging;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Models
{
    /// <summary>
    /// Rule Model.
    /// </summary>
    public class Rule
    {
        #region Properties

        /// <summary>
        /// Rule ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Required Search Path to perform matching on
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string SearchPath { get; set; }

        /// <summary>
        /// Tag Data type to perform matching for
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public TagDataType TagDataType { get; set; }

        /// <summary>
        /// Condition to evaluate if a tag value matches
        /// </summary>
        public Condition Condition { get; set; }

        /// <summary>
        /// Conditions to evaluate if a tag value matches
        /// </summary>
        public List<Condition> Conditions { get; set; }

        /// <summary>
        /// Notification IDs for this rule
        /// </summary>
        public List<string> NotificationStrategyIds { get; set; }

        /// <summary>
        /// Indicated if the rule is disabled.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// Updated At timestamp
        /// </summary>
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// User Defined String displayed as the name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// User Defined String displayed in the description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Template for naming alarm instances created for disabled state window coalescing.
        /// </summary>
        public string AlarmInstanceDisplayNameTemplate { get; set; }

        /// <summary>
        /// Template for naming alarm instance descriptions created for disabled state window coalescing.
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
        /// Workspace the tag is associated with.
        /// </summary>
        public string Workspace { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Deserialization constructor for the rule object.
        /// </summary>
        [JsonConstructor]
        public Rule()
        {
        }

        /// <summary>
        /// Serialization constructor for the rule object.
        /// </summary>
        /// <param name="rule"></param>
        public Rule(SkylineMessageLibrary.TagRuleEngineMessages.Rule rule)
        {
            // Copies a message rule for HTTP output. A null single Condition stays null, and null
            // lists stay null rather than becoming empty.
            Id = rule.Id;
            SearchPath = rule.SearchPath;
            TagDataType = rule.TagDataType;
            // A null check is needed because the Condition constructor dereferences its argument.
            Condition = rule.Condition != null ? new Http.Models.Condition(rule.Condition) : null;
            Conditions = rule.Conditions?.ConvertAll(t => new Condition(t));
            NotificationStrategyIds = rule.NotificationStrategyIds;
            Disabled = rule.Disabled;
            UpdatedAt = rule.UpdatedAt;
            DisplayName = rule.DisplayName;
            Description = rule.Description;
            AlarmInstanceDisplayNameTemplate = rule.AlarmInstanceDisplayNameTemplate;
            AlarmInstanceDescriptionTemplate = rule.AlarmInstanceDescriptionTemplate;
            Properties = rule.Properties;
            Keywords = rule.Keywords;
            Workspace = rule.Workspace;
        }

        /// <summary>
        /// Converts the Model object to amqp
        /// </summary>
        /// <returns></returns>
        public SkylineMessageLibrary.TagRuleEngineMessages.Rule ToAmqpRule()
        {
            // Id is always sent as empty, so any Id in the HTTP body is dropped. Null strings,
            // lists and dictionaries become empty ones; Workspace and the conditions keep null.
            return new SkylineMessageLibrary.TagRuleEngineMessages.Rule
            {
                Id = string.Empty,
                SearchPath = SearchPath,
                TagDataType = TagDataType,
                Condition = Condition?.ToAmqpCondition(),
                Conditions = Conditions?.ConvertAll(t => t.ToAmqpCondition()),
                NotificationStrategyIds = NotificationStrategyIds ?? new List<string>() ,
                Disabled = Disabled,
                UpdatedAt = UpdatedAt,
                DisplayName = DisplayName ?? string.Empty,
                Description = Description ?? string.Empty,
                AlarmInstanceDisplayNameTemplate = AlarmInstanceDisplayNameTemplate ?? string.Empty,
                AlarmInstanceDescriptionTemplate = AlarmInstanceDescriptionTemplate ?? string.Empty,
                Properties = Properties ?? new Dictionary<string, string>(),
                Keywords = Keywords ?? new List<string>(),
                Workspace = Workspace,
            };
        }

        #endregion
    }
}
