using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Models
{
    /// <summary>
    /// Condition Model
    /// </summary>
    public class Condition
    {
        #region Properties

        /// <summary>
        /// Set of setpoints
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<string> SetPoints { get; set; }

        /// <summary>
        /// Condition's comparator
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Comparator Comparator { get; set; }

        /// <summary>
        /// The condition's deadband
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Deadband { get; set; }

        /// <summary>
        /// The condition's severity level
        /// </summary>
        public int SeverityLevel { get; set; }

        /// <summary>
        /// List of notification IDs
        /// </summary>
        public List<string> NotificationStrategyIds { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        [JsonConstructor]
        public Condition()
        {
        }

        /// <summary>
        /// Condition constructor taking an amqp condition object.
        /// </summary>
        /// <param name="condition"></param>
        public Condition(SkylineMessageLibrary.TagRuleEngineMessages.Condition condition)
        {
            // The lists are shared with the message object, not copied.
            SetPoints = condition.SetPoints;
            Comparator = condition.Comparator;
            Deadband = condition.Deadband;
            SeverityLevel = condition.SeverityLevel;
            NotificationStrategyIds = condition.NotificationStrategyIds;
        }

        #endregion

        #region methods

        /// <summary>
        /// Converts the model object to an AMQP message. 
        /// </summary>
        /// <returns></returns>
        public SkylineMessageLibrary.TagRuleEngineMessages.Condition ToAmqpCondition()
        {
            // SetPoints and NotificationStrategyIds are passed by reference, so later changes
            // affect both objects. SeverityLevel is not required in JSON and is 0 when omitted.
            return new SkylineMessageLibrary.TagRuleEngineMessages.Condition
            {
                SetPoints = SetPoints,
                Comparator = Comparator,
                Deadband = Deadband,
                SeverityLevel = SeverityLevel,
                NotificationStrategyIds = NotificationStrategyIds
            };
        }

        #endregion

    }
}
