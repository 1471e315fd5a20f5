using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TagRuleEngine.Interfaces
{
    /// <summary>
    /// A cache to store rules locally on the Tag Rule Engine, and refresh on added or updated tags
    /// </summary>
    public interface IRuleCache
    {
        /// <summary>
        /// Function to add a rule to the cache
        /// </summary>
        /// <param name="rule"> that to add to the cache </param>
        void AddCacheEntry(RuleRecord rule);

        /// <summary>
        /// Updates a rule entry with the version of the updated rule
        /// </summary>
        /// <param name="rule"> Rule to use as an update version of the existing rule</param>
        void ReplaceCacheEntry(RuleRecord rule);

        /// <summary>
        /// Function to get a rule from the cache.
        /// </summary>
        /// <param name="id"> Id of the rule to retrieve </param>
        /// <returns> RuleRecord that matches the id </returns>
        RuleRecord GetCacheEntry(string id);

        /// <summary>
        /// Function to remove and clear a rule from the cache
        /// </summary>
        /// <param name="id"> Id of the rule to remove </param>
        void RemoveCacheEntry(string id);

        /// <summary>
        /// Function to remove and clean rules from the cache
        /// </summary>
        /// <param name="ids"> ids of the rules to be removed from the cache</param>
        void RemoveCacheEntries(IEnumerable<string> ids);

        /// <summary>
        /// Returns all rules in cache
        /// </summary>
        /// <returns> all rules in cache</returns>
        IEnumerable<RuleRecord> GetAllRules();

        /// <summary>
        /// Returns a dictionary of mappings between the tag that a rule matches to (if any) and the rules that match it
        /// </summary>
        /// <param name="tags"> Tags to compare to cached rules </param>
        /// <param name="disabled"> Whether or not to compare against disabled rules </param>
        /// <returns> Dictionary of rules with tags that matched rules</returns>
        IDictionary<Tag, IEnumerable<RuleRecord>> GetTagsWithMatchingRules(IEnumerable<Tag> tags, bool disabled);

        /// <summary>
        /// Returns a collection of rules that match one or more tag data types contained in the specified collection 
        /// </summary>
        /// <param name="types">TagDataTypes of rules to be returned in the cache</param>
        IEnumerable<RuleRecord> GetRulesByTagTypes(params TagDataType[] types);
    }
}
