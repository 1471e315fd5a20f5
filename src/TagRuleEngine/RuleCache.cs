using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using NationalInstruments.Skyline.TagRuleEngine.Interfaces;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// Every public member takes a lock on the dictionary, so callers may share one instance across
    /// threads; the constructor fills it before the instance is shared and so takes no lock.
    /// </summary>
    public class RuleCache : IRuleCache
    {
        private readonly Dictionary<string, RuleRecord> _cache;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleCache"/> class.
        /// </summary>
        public RuleCache(IEnumerable<RuleRecord> rules)
        {
            _cache = new Dictionary<string, RuleRecord>();
            foreach (var rule in rules)
            {
                // Add throws ArgumentException on a duplicate Id, so the initial rule set must
                // have unique ids.
                _cache.Add(rule.Id, rule);
            }
        }

        /// <summary>
        /// Adds a cache entry
        /// </summary>
        /// <exception cref="ArgumentException">Thrown if a cache entry already exists for the given id.</exception>
        public void AddCacheEntry(RuleRecord rule)
        {
            lock (_cache)
            {
                _cache.Add(rule.Id, rule);
            }
        }

        /// <summary>
        /// Replaces a cache entry.
        /// </summary>
        public void ReplaceCacheEntry(RuleRecord rule)
        {
            lock (_cache)
            {
                // The indexer inserts when the id is absent, so this works as an upsert and never
                // throws on a missing entry.
                _cache[rule.Id] = rule;
            }
        }

        /// <summary>
        /// Gets a cached rule via its Id.
        /// </summary>
        public RuleRecord GetCacheEntry(string id)
        {
            RuleRecord rule;
            // Dictionary lookups throw on a null key, so null is turned away here; an empty id
            // also returns null.
            if (string.IsNullOrEmpty(id))
                return null;
            lock (_cache)
            {
                _cache.TryGetValue(id, out rule);
                return rule;
            }
        }

        /// <summary>
        /// Gets cached rules that may be applied to the given tags.
        /// </summary>
        public IDictionary<Tag, IEnumerable<RuleRecord>> GetTagsWithMatchingRules(IEnumerable<Tag> tags, bool disabled)
        {
            var tagsWithRules = new Dictionary<Tag, IEnumerable<RuleRecord>>();
            lock (_cache)
            {
                // Distinct keeps the later Add from throwing when the same tag appears more than
                // once, since the result is keyed by tag.
                foreach (var tag in tags.Distinct())
                {
                    // Rules are materialised inside the lock so the returned lists do not
                    // enumerate the dictionary after it is released.
                    var matchingRules = _cache.Values.Where(t => t.Disabled == disabled && t.Workspace == tag.Workspace && RegexUtility.IsWildcardQueryMatch(t.SearchPath, tag.Path)).ToList();
                    // Tags with no matching rule are left out entirely, not mapped to an empty
                    // list.
                    if (matchingRules.Any())
                    {
                        tagsWithRules.Add(tag, matchingRules);
                    }
                }
            }
            return tagsWithRules;
        }

        /// <summary>
        /// Gets rules that are applied to tags of the given types by calling Enumerable.Contains on the types param.
        /// </summary>
        public IEnumerable<RuleRecord> GetRulesByTagTypes(params TagDataType[] types)
        {
            lock (_cache)
            {
                // ToList inside the lock returns a snapshot; a deferred query would read the
                // dictionary unlocked. No types yields an empty list.
                return _cache.Values.Where(t => types.Contains(t.TagDataType)).ToList();
            }
        }

        /// <summary>
        /// Removes a cached rule.
        /// </summary>
        public void RemoveCacheEntry(string id)
        {
            lock (_cache)
            {
                // Remove returns false on an unknown id, so removing an absent rule is a no-op.
                _cache.Remove(id);
            }
        }

        /// <summary>
        /// Removes multiple cached rules.
        /// </summary>
        public void RemoveCacheEntries(IEnumerable<string> ids)
        {
            lock (_cache)
            {
                // All ids are removed under one lock, so readers never see a partial removal.
                foreach (var id in ids)
                {
                    _cache.Remove(id);
                }
            }
        }

        /// <summary>
        /// Gets all cached rules.
        /// </summary>
        public IEnumerable<RuleRecord> GetAllRules()
        {
            lock (_cache)
            {
                // A copy is returned so callers can enumerate while the cache is changed.
                return _cache.Values.ToList();
            }
        }
    }
}
