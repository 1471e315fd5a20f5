using System.Net;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TagRuleEngine.Errors
{
    /// <summary>
    /// Errors specific to the tag-rule-engine service error codes.
    /// </summary>
    public static class ErrorCodes
    {
        /***************************
         * Fatal startup error codes
         ***************************/
        /// <summary>
        /// Invalid user configuration error.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidConfiguration = ErrorCode.Register(
            "TagRuleEngine", "InvalidConfiguration", "The service was unable to start because its configuration file was not valid. Check TagRuleEngine.json in the Config directory.", HttpStatusCode.InternalServerError);

        /// <summary>
        /// Database access error code.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineDatabaseError = ErrorCode.Register(
            "TagRuleEngine", "DatabaseError", "An error occurred while accessing the database.", HttpStatusCode.InternalServerError);

        /// <summary>
        /// Error indicating an id is invalid.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidId = ErrorCode.Register(
            "TagRuleEngine", "InvalidRuleId", "'{0}' is not a valid rule ID.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code when a rule is not found
        /// </summary>
        public static readonly ErrorCode TagRuleEngineRuleNotFound = ErrorCode.Register(
            "TagRuleEngine", "RuleNotFound", "A rule with ID '{0}' was not found.", HttpStatusCode.NotFound);
        
        /// <summary>
        /// Error code indicating that a rule was not sent in an http request body.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineMissingRule = ErrorCode.Register(
            "TagRuleEngine", "MissingRule", "A rule is required.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code indicating that a search path was not sent in an http request body.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineMissingSearchPath = ErrorCode.Register(
            "TagRuleEngine", "MissingSearchPath", "A search path is required.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code indicating that a condition was not sent in an http request body.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineMissingCondition = ErrorCode.Register(
            "TagRuleEngine", "MissingCondition", "A condition is required.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code indicating the set point type does not match the tag type.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidSetPointDataType = ErrorCode.Register(
            "TagRuleEngine", "InvalidSetpointDataType", "One or more set points were the wrong data type. Set points must match the rule's tag data type.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code indicating the comparator is not valid for the tag type.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidComparator = ErrorCode.Register(
            "TagRuleEngine", "InvalidComparator", "The comparator is invalid for a rule associated with a {0} tag.", HttpStatusCode.BadRequest);
        
        /// <summary>
        /// Error code indicating the rule id is locked and can't be modified. Calls to update the tag
        /// are rejected if the fields specified matches this error code. 
        /// </summary>
        public static readonly ErrorCode TagRuleEngineRuleIdIsReserved = ErrorCode.Register(
            "TagRuleEngine", "RuleIdIsReserved", "Rule ID is a reserved field and cannot be set or modified.", HttpStatusCode.BadRequest);
        
        /// <summary>
        /// Error code indicating that a comparator was not provided in the body of the http request.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineMissingComparator = ErrorCode.Register(
            "TagRuleEngine", "MissingComparator", "A comparator is required.", HttpStatusCode.BadRequest);

        /// <summary>
        /// The error code indicating the tag data type was not provided in the body of the http request.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineMissingTagDataType = ErrorCode.Register(
            "TagRuleEngine", "MissingTagDataType", "A tagDataType is required.", HttpStatusCode.BadRequest);

        /// <summary>
        /// The error code denoting that a condition has the wrong number of set points for its comparator.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidNumberOfSetPoints = ErrorCode.Register(
            "TagRuleEngine", "InvalidNumberOfSetPoints", "Invalid number of set points. Conditions with the IN_RANGE or OUT_OF_RANGE comparator must have two set points. Conditions with any other comparator must have one set point.", HttpStatusCode.BadRequest);
        
        /// <summary>
        /// The error code denoting the deadband offset was invalid. 
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidDeadbandOffset = ErrorCode.Register(
            "TagRuleEngine", "InvalidDeadbandOffset", "Invalid deadband offset. The deadband offset couldn't be converted into the same type as the tags which the rule matches.", HttpStatusCode.BadRequest);
       
        /// <summary>
        /// The error code denoting that the tag data type was invalid. 
        /// </summary>
        public static readonly ErrorCode TagRuleEngineUnsupportedTagDataType = ErrorCode.Register(
            "TagRuleEngine", "UnsupportedTagDataType", "Tag data type {0} is not supported.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code denoting the id being empty or null.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineEmptyId = ErrorCode.Register(
            "TagRuleEngine", "EmptyId", "An ID cannot be null or empty.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code denoting the deadband was negative. 
        /// </summary>
        public static readonly ErrorCode TagRuleEngineNegativeDeadband = ErrorCode.Register(
            "TagRuleEngine", "NegativeDeadband", "Deadbands cannot be negative.", HttpStatusCode.BadRequest);

        /// <summary>
        /// Error code indicating that the severity level is invalid. 
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInvalidSeverityLevel = ErrorCode.Register(
            "TagRuleEngine", "InvalidSeverityLevel", "Severity levels must be between 1 and 4 (inclusive).", HttpStatusCode.BadRequest);

        /// <summary>
        /// Use of notification strategies is inconsistent. Notification strategies must be defined either
        /// using the notificationStrategies field on all conditions or the notificationStrategyIds field
        /// on the rule, but not both.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInconsistentNotificationStrategyDefinition = ErrorCode.Register(
            "TagRuleEngine",
            "InconsistentNotificationStrategyDefinition",
            "Notification strategies must be defined either directly on conditions or on the rule's " +
            "'notificationStrategyIds' field, but not both." +
            "Defining notification strategies directly on conditions is preferred.",
            HttpStatusCode.Conflict);

        /// <summary>
        /// Use of conditions is inconsistent. Conditions must be defined either
        /// on the rule's conditions field or the rule's condition field, but not both.
        /// </summary>
        public static readonly ErrorCode TagRuleEngineInconsistentConditionDefinition = ErrorCode.Register(
            "TagRuleEngine",
            "InconsistentConditionDefinition",
            "Conditions must be defined on either the rule's 'conditions' field or" +
            " the rule's 'condition' field, but not both." +
            "Defining conditions on 'conditions' is preferred.",
            HttpStatusCode.Conflict);
    }
}
