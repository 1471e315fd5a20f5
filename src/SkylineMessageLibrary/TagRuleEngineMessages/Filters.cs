using System;
using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    /// <summary>
    /// Filters corresponding to messages QueryRules, DeleteRulesByFilter, BatchUpdateRulesByFilter, and
    /// TagRuleEngineSubscription
    /// </summary>
    [Flags]
    public enum Filters
    {
        /// <summary> Indicates no filter that is, don't apply any filter at all.
        /// For messages such as QueryRules, results in returning all rules</summary>
        [EnumMember(Value = "NONE")]
        None = 0,

        /// <summary> DisplayName filter field </summary>
        [EnumMember(Value = "DISPLAY_NAME")]
        DisplayName = 1 << 0,

        /// <summary> Description filter field </summary>
        [EnumMember(Value = "DESCRIPTION")]
        Description = 1 << 1,

        /// <summary> SearchPath filter field </summary>
        [EnumMember(Value = "SEARCH_PATH_MATCH")]
        SearchPathMatch = 1 << 2,

        /// <summary> Keyword filter field </summary>
        [EnumMember(Value = "KEYWORDS_MATCH")]
        KeywordsMatch = 1 << 3,

        /// <summary> Properties filter field </summary>
        [EnumMember(Value = "PROPERTIES_MATCH")]
        PropertiesMatch = 1 << 4,

        /// <summary> Workspaces filter field </summary>
        [EnumMember(Value = "WORKSPACES")]
        Workspaces = 1 << 5
    }
}
