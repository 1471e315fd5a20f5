using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.Http.Requests
{
    /// <summary>
    /// Request body for a query request coming in from Http.
    /// </summary>
    public class HttpQueryRulesRequest
    {
        #region Properties

        /// <summary>
        /// A string that must match the rule's display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// A string that must match the rule's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A string that must match the rule's search path.
        /// </summary>
        public string TagPath { get; set; }

        /// <summary>
        /// Keywords to match on, at least one keyword must match the rule's keywords.
        /// </summary>
        public List<string> Keywords { get; set; }

        /// <summary>
        /// A dictionary which must match the rule's properties field exactly.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }
        
        /// <summary>
        /// The list o workspaces to find tags in.
        /// </summary>
        public List<string> Workspaces { get; set; }

        /// <summary>
        /// The number of matching tags to skip past, used for pagination. Ignored if not set.
        /// </summary>
        public int? Skip { get; set; }

        /// <summary>
        /// The number of matching tags to return, used for pagination. Ignored if not set.
        /// </summary>
        public int? Take { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Converts an HTTP query request into an AMQP query request
        /// </summary>
        /// <returns></returns>
        public TagRuleEngineQueryRulesRequest ToAmqpQueryRulesRequest()
        {
            // Each criterion sets its bit in the filter flags only when a value is present. Null
            // or empty strings and null or empty collections are left out of the filter entirely
            // rather than being matched.
            var filter = new FilterDefinition();
            var filters = Filters.None;

            if (!string.IsNullOrEmpty(DisplayName))
            {
                filters |= Filters.DisplayName;
                filter.DisplayName = DisplayName;
            }

            if (!string.IsNullOrEmpty(Description))
            {
                filters |= Filters.Description;
                filter.Description = Description;
            }

            if (!string.IsNullOrEmpty(TagPath))
            {
                filters |= Filters.SearchPathMatch;
                filter.TagPath = TagPath;
            }

            // An empty keyword list counts as no filter at all, not as a filter that matches
            // nothing.
            if (Keywords != null && Keywords.Any())
            {
                filters |= Filters.KeywordsMatch;
                filter.Keywords = Keywords;
            }

            // An empty properties dictionary adds no filter. Only a non-empty one requires an
            // exact match.
            if (Properties != null && Properties.Any())
            {
                filters |= Filters.PropertiesMatch;
                filter.Properties = Properties;
            }

            if (Workspaces != null && Workspaces.Any())
            {
                filters |= Filters.Workspaces;
                filter.Workspaces = Workspaces;
            }

            // If no criterion was supplied, Filters stays None.
            filter.Filters = filters;

            // Missing Skip or Take values become 0 and are written back into this request. For
            // example, a request with Take unset is sent on with Take 0.
            if (!Skip.HasValue) Skip = 0;
            if (!Take.HasValue) Take = 0;

            // The casts cannot fail, because both values were given defaults above.
            return new TagRuleEngineQueryRulesRequest(filter, (int)Skip, (int)Take);
        }

        #endregion
    }
}
