namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// Property descriptors used when publishing TagRuleAlarms to the alarm service.
    /// </summary>
    internal static class RulePropertyConstants
    {
        /// <summary>
        /// Property keys attached to published alarms; the rule id and version let an alarm be
        /// traced to the rule revision that raised it.
        /// </summary>
        public const string RuleIdPropertyKey = @"nitagruleRuleId";
        public const string RuleVersionPropertyKey = @"nitagruleRuleVersion";

        /// <summary>
        /// Key for the triggering tag value, paired with the key for its type so the value can be
        /// read back.
        /// </summary>
        public const string TagValuePropertyKey = @"value";
        public const string TagValueTypePropertyKey = @"valueType";
    }

    /// <summary>
    /// Constants associated with the TagRuleEngine resource type.
    /// </summary>
    public static class TagRuleResourceType
    {
        /// <summary>
        /// Identifier for TagRuleEngine resource type.
        /// </summary>
        public const string Type = @"TagRule";
    }
}
