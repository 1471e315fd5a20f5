using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    /// <summary>
    /// Comparators indicate how the rule will compare tag values to setpoints
    /// </summary>
    /// <remarks>
    /// Note most of these comparators are not valid until we introduce more complex alarm
    /// scenarios, and instead meant to future proof as much as possible at this stage for
    /// what conditions could be introduced.
    /// </remarks>
    public enum Comparator
    {
        /// <summary> Invalid comparator </summary>
        [EnumMember(Value = "NONE")]
        None = 0,

        /// <summary> Comparator that is met when the value is less than the setpoint </summary>
        [EnumMember(Value = "LESS_THAN")]
        LessThan = 1,

        /// <summary> Comparator that is met when the value is less than or equal to the setpoint </summary>
        [EnumMember(Value = "LESS_THAN_OR_EQUAL")]
        LessThanOrEqual = 2,

        /// <summary> Comparator that is met when the value is greater than the setpoint </summary>
        [EnumMember(Value = "GREATER_THAN")]
        GreaterThan = 3,

        /// <summary> Comparator that is met when the value is greater than or equal to the setpoint </summary>
        [EnumMember(Value = "GREATER_THAN_OR_EQUAL")]
        GreaterThanOrEqual = 4,

        /// <summary>
        /// Comparator that is met when the value is within the range including the endpoints defined by the
        /// setpoints. For example, InRange setpoints of 0 and 10 would be 0 &lt;= value &lt;= 10,
        /// using a deadband of 1 would be -1 &lt;= value &lt;= 11
        /// </summary>
        [EnumMember(Value = "IN_RANGE")]
        InRange = 5,

        /// <summary>
        /// Comparator that is met when the value is outside of the range not including the endpoints defined
        /// by the setpoints. For example, OutOfRange setpoints of 0 and 10 would be
        /// value &lt; 0 or value &gt; 10, using a deadband of 1 would be value &lt; 1 or value &gt; 9
        /// </summary>
        [EnumMember(Value = "OUT_OF_RANGE")]
        OutOfRange = 6,

        /// <summary> Comparator that is met when the value is equal to the setpoint </summary>
        [EnumMember(Value = "EQUAL")]
        Equal = 7,

        /// <summary> Comparator that is met when the value is not equal to the setpoint </summary>
        [EnumMember(Value = "NOT_EQUAL")]
        NotEqual = 8,

        /// <summary> Comparator that is met when the setpoint appears anywhere within the value </summary>
        [EnumMember(Value = "CONTAINS")]
        Contains = 9,

        /// <summary> Comparator that is met when the setpoint does not exist anywhere within the value </summary>
        [EnumMember(Value = "NOT_CONTAINS")]
        NotContains = 10
    }
}
