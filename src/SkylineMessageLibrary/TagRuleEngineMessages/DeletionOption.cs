using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    /// <summary>
    /// <dl>
    /// <dt><b>Description:</b></dt>
    /// <dd>Enumeration which defines how instances are deleted after a call to GrpcDeleteCreatedAlarmInstances or ForceClearInstancesAfterRuleUpdate.</dd>
    /// </dl>
    /// </summary>
    public enum DeletionOption
    {
        /// <summary>
        /// The request is invalid.
        /// </summary>
        [EnumMember(Value = "NONE")]
        None = 0,

        /// <summary>
        /// Delete all matching alarm instances.
        /// </summary>
        [EnumMember(Value = "DELETE_ALL_INSTANCES")]
        DeleteAllInstances = 1,

        /// <summary>
        /// Do not delete any matching alarm instances.
        /// </summary>
        [EnumMember(Value = "PRESERVE_ALL_INSTANCES")]
        PreserveAllInstances = 2,

        /// <summary>
        /// Preserve active alarm instances (evaluated condition is set).
        /// </summary>
        [EnumMember(Value = "PRESERVE_ACTIVE_INSTANCES")]
        PreserveActiveInstances = 3
    }
}
