// Stand-in for the Skyline utilities library (not available here).
using System.Collections.Generic;

namespace NationalInstruments.Skyline.SkylineUtilities.Logging
{
    public enum FieldDeserializationStatus
    {
        /// <summary>The JSON did not name the field.</summary>
        NotSpecified,

        /// <summary>The JSON named the field, possibly with null.</summary>
        Specified
    }

    /// <summary>A request body that records which of its fields the JSON named.</summary>
    public interface IHasFieldStatus
    {
        Dictionary<string, FieldDeserializationStatus> FieldStatus { get; set; }
    }
}
