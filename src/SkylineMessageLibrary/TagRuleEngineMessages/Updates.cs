using System;
using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    /// <summary>
    /// Updates corresponding to message BatchUpdateRulesResponse
    /// </summary>
    [Flags]
    public enum Updates
    {
        /// <summary> No update field </summary>
        [EnumMember(Value = "NONE")]
        None = 0,

        /// <summary> SearchPath update field </summary>
        [EnumMember(Value = "SEARCH_PATH")]
        SearchPath = 1 << 0,

        /// <summary> Condition update field </summary>
        [EnumMember(Value = "CONDITION")]
        Condition = 1 << 1,

        /// <summary> NotificationStrategyIds update field </summary>
        [EnumMember(Value = "NOTIFICATION_STRATEGY_IDS")]
        NotificationStrategyIds = 1 << 2,

        /// <summary> Disabled update field </summary>
        [EnumMember(Value = "DISABLED")]
        Disabled = 1 << 3,

        /// <summary> DisplayName update field </summary>
        [EnumMember(Value = "DISPLAY_NAME")]
        DisplayName = 1 << 4,

        /// <summary> Description update field </summary>
        [EnumMember(Value = "DESCRIPTION")]
        Description = 1 << 5,

        /// <summary> AlarmInstanceDisplayNameTemplate update field </summary>
        [EnumMember(Value = "ALARM_INSTANCE_DISPLAY_NAME_TEMPLATE")]
        AlarmInstanceDisplayNameTemplate = 1 << 6,

        /// <summary> AlarmInstanceDescriptionTemplate update field </summary>
        [EnumMember(Value = "ALARM_INSTANCE_DESCRIPTION_TEMPLATE")]
        AlarmInstanceDescriptionTemplate = 1 << 7,

        /// <summary> Properties update field </summary>
        [EnumMember(Value = "PROPERTIES")]
        Properties = 1 << 8,

        /// <summary> Keywords update field </summary>
        [EnumMember(Value = "KEYWORDS")]
        Keywords = 1 << 9,

        /// <summary> Conditions update field </summary>
        [EnumMember(Value = "CONDITIONS")]
        Conditions = 1 << 10
    }
}
