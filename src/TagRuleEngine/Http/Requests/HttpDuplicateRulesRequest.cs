using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Requests
{
    /// <summary>
    /// Http model class for rules duplication. 
    /// </summary>
    public class HttpDuplicateRulesRequest
    {
        #region Properties

        /// <summary>
        /// List of IDs to dupliate
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<string> Ids { get; set; }

        /// <summary>
        /// Destination workspace for duplicated items.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Workspace { get; set; }

        #endregion
    }
}
