using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    /// <summary>
    /// Indicates the kind of data a Tag will have to match an option in the TagRuleEngine
    /// </summary>
    public enum TagDataType
    {
        /// <summary> Invalid TagDataType </summary>
        [EnumMember(Value = "NONE")]
        None = 0,

        /// <summary> System and user TagDataType both accept double values </summary>
        [EnumMember(Value = "DOUBLE")]
        Double = 1,

        /// <summary> System and user TagDataType both accept int values </summary>
        [EnumMember(Value = "INT")]
        Int = 2,

        /// <summary> System and user TagDataType both accept string values </summary>
        [EnumMember(Value = "STRING")]
        String = 3,

        /// <summary> Boolean TagDataType accepts int values </summary>
        [EnumMember(Value = "BOOLEAN")]
        Boolean = 4,

        /// <summary> System and user TagDataType both accept Uint64 values </summary>
        [EnumMember(Value = "U_INT64")]
        UInt64 = 5,

        /// <summary> System TagDataType accepts DateTime values </summary>
        [EnumMember(Value = "DATE_TIME")]
        DateTime = 6,

        /// <summary> System TagDataType accepts Tag Time values </summary>
        [EnumMember(Value = "TAG_TIME")]
        TagTime = 7
    }
}
