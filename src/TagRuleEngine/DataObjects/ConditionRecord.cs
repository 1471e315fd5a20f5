using System.Collections.Generic;
using System.ComponentModel;
using MongoDB.Bson.Serialization.Attributes;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using MessageBusError = NationalInstruments.Skyline.MessageBus.Error;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    /// <summary>
    /// Represents a condition
    /// </summary>
    public class ConditionRecord : ISupportInitialize
    {
        private ConditionEvaluator _evaluator;

        /// <summary>
        /// Creates a new condition from a condition message
        /// </summary>
        public ConditionRecord(Condition condition, TagDataType tagDataType)
        {
            TagDataType = tagDataType;
            SetPoints = condition.SetPoints;
            Comparator = condition.Comparator;
            Deadband = condition.Deadband;
            SeverityLevel = condition.SeverityLevel;
            NotificationStrategyIds = condition.NotificationStrategyIds;
            // The TagDataType setter above creates _evaluator, so this call depends on TagDataType
            // being assigned first.
            _evaluator.Initialize();
        }

        /// <summary>
        /// Set points
        /// </summary>
        public List<string> SetPoints { get; set; }

        /// <summary>
        /// Typed set points
        /// </summary>
        [BsonIgnore]
        public List<TypedValue> TypedValueSetPoints { get; set; }

        /// <summary>
        /// Comparator property
        /// </summary>
        public Comparator Comparator { get; set; }

        /// <summary>
        /// Deadband
        /// </summary>
        public string Deadband { get; set; }

        /// <summary>
        /// Typed deadband
        /// </summary>
        [BsonIgnore]
        public TypedValue TypedValueDeadband { get; set; }
        
        /// <summary>
        /// Severity level
        /// </summary>
        public int SeverityLevel { get; set; }

        /// <summary>
        /// Notification strategy IDs
        /// </summary>
        public List<string> NotificationStrategyIds { get; set; }
        
        /// <summary>
        /// Tag data type
        /// </summary>
        public TagDataType TagDataType
        {
            // The tag data type is not stored separately; it is whatever the current evaluator
            // reports.
            get => _evaluator.TagDataType;
            // Assigning the type replaces the evaluator, so Initialize must run again afterwards
            // to rebuild the typed set points and deadband.
            set => _evaluator = ConditionEvaluatorFactory.Create(this, value);
        }

        /// <summary>
        /// Indicates if the condition uses tag time or local time
        /// </summary>
        public bool UsesRelativeTime
        {
            // Derived from the evaluator; the empty setter lets serialization write and read the
            // member without changing it.
            get => _evaluator.UsesRelativeTime;
            set
            {
            }
        }

        /// <summary>
        /// The data type associated with the TagDataType. Use TagDataType for tag type checking.
        /// </summary>
        [BsonIgnore]
        public DataType DataType => _evaluator.DataType;

        /// <summary>
        /// Copies only the message fields; the data type and typed values are not part of the
        /// Condition.
        /// </summary>
        public Condition ToCondition()
        {
            return new Condition
            {
                SetPoints = SetPoints,
                Comparator = Comparator,
                Deadband = Deadband,
                SeverityLevel = SeverityLevel,
                NotificationStrategyIds = NotificationStrategyIds
            };
        }

        /// <summary>
        /// Evaluates a timestamped value against the condition to determine if a transition has occurred.
        /// </summary>
        /// <param name="timestampedValue">The value to evaluate. This value can only be null if the comparator is
        /// <see cref="Comparator.None"/>.</param>
        /// <returns><see cref="AlarmTransitionType.Set"/> if the value satisfies the condition, <see cref="AlarmTransitionType.None"/> if the
        /// value does not satisfy the comparator, but does satisfy the deadband., and <see cref="AlarmTransitionType.Clear"/> if the value
        /// doesn't satisfy the condition.</returns>
        public ResultTuple<AlarmTransitionType> Evaluate(TimestampedValueWithAggregate timestampedValue)
        {
            return _evaluator.Evaluate(timestampedValue);
        }

        /// <summary>
        /// Validates the condition
        /// </summary>
        public MessageBusError Validate()
        {
            return _evaluator.Validate();
        }

        /// <summary>
        /// Gets the set point at the given index as a <see cref="TypedValue"/>.
        ///
        /// For example, for filtering conditions, index 0 should always be used to retrieve the primary value. Index 1 should only be used when using the <see cref="Comparator.InRange"/>
        /// and <see cref="Comparator.OutOfRange"/> conditions.
        /// </summary>
        public TypedValue GetSetPointAtIndex(int index)
        {
            // Returns null rather than throwing for an index past the end, so callers can test for
            // an optional second set point.
            if (index >= TypedValueSetPoints.Count)
            {
                // A negative index is not checked here and still reaches the list indexer.
                return null;
            }
            return TypedValueSetPoints[index];
        }

        /// <summary>
        /// Gets the value from a timestamped value with aggregate that this condition evaluates.
        /// </summary>
        public TypedValue GetValue(TimestampedValueWithAggregate timestampedValue)
        {
            return _evaluator.GetValue(timestampedValue);
        }

        public override string ToString()
        {
            return _evaluator.ToString();
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Runs after deserialization has filled the properties, so the typed values, which are not
        /// stored, are rebuilt from the stored strings here.
        /// </summary>
        public void EndInit()
        {
            _evaluator.Initialize();
        }
    }
}
