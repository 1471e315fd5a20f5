using System.Collections.Generic;
using NationalInstruments.Skyline.TagRuleEngine.Http.Models;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Responses
{
    /// <summary>
    /// Http Response body for a query request.
    /// </summary>
    public class HttpQueryRulesResponse
    {
        #region Properties

        /// <summary>
        /// List of rules returned in the query.
        /// </summary>
        public IList<Rule> Rules { get; set; }

        /// <summary>
        /// Total number of rules in the db which meet the filter criteria.
        /// </summary>
        public int TotalCount { get; set; }

        #endregion
    }
}
