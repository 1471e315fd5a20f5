/*
 * Describes the service's HTTP operations by filling the inherited OperationMap dictionary with
 * three named entries for deleting, reading and writing rules, each marked available at version 2.
 */
using System.Collections.Generic;
using NationalInstruments.Skyline.SkylineUtilities.Http;

namespace NationalInstruments.Skyline.TagRuleEngine.Http
{
    /// <summary>
    /// HTTP operation descriptions of TRE
    /// </summary>
    public class V1Operations : OperationMap
    {
        /// <summary>
        /// Indicate the operation is v2 styled
        /// </summary>
        public sealed override Dictionary<string, Operation> Operations { get; set; }

        /// <inheritdoc />
        public V1Operations()
        {
            // A new dictionary is assigned on every construction, so instances never share one
            // map.
            Operations = new Dictionary<string, Operation>
            {
                    { "deleteRules", new Operation { Available = true, Version = 2 } },
                    { "readRules", new Operation { Available = true, Version = 2 } },
                    { "writeRules", new Operation { Available = true, Version = 2 } },
            };
        }
    }
}
