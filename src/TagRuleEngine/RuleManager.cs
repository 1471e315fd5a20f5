/*
 * Keeps tag rules in a store and an in-memory cache, and turns rule matches into alarm instances.
 * Create, update, toggle, delete and duplicate requests check authorization, write to the store,
 * then bring the cache and a per-rule semaphore table in line with the store. Evaluating a rule
 * queries the tag service over the message bus for matching tags and their current values, runs
 * each value through the rule and hands each result to the alarm manager. Incoming tag updates go
 * the same way. Rule work is serialized through one semaphore per rule id, which every path
 * acquires before touching that rule.
 */
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Auth;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using NationalInstruments.Skyline.TagRuleEngine.Http.Requests;
using NationalInstruments.Skyline.TagRuleEngine.Http.Responses;
using NationalInstruments.Skyline.TagRuleEngine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IAlarmInstanceManager = NationalInstruments.Skyline.TagRuleEngine.Interfaces.IAlarmInstanceManager;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    public class RuleManager : IRuleManager, IDisposable
    {
        /// <summary>
        /// Write target for every mutation; the cache is changed only after the matching store call
        /// returns.
        /// </summary>
        private readonly IRuleStore _ruleStore;
        /// <summary>
        /// Sole read source for single-rule lookups, and the index used to match tags to rules.
        /// </summary>
        private readonly IRuleCache _ruleCache;
        private readonly ITraceLogger _traceLogger;
        private readonly IAuthenticationFacade _authentication;
        private readonly IAlarmInstanceManager _alarmManager;
        private readonly MessageService _service;
        /// <summary>
        /// One count-1 semaphore per known rule id. The dictionary itself is guarded by
        /// lock(_ruleLocks), but callers wait on a semaphore outside that lock. An id with no entry
        /// is simply not locked.
        /// </summary>
        private readonly Dictionary<string, SemaphoreSlim> _ruleLocks;
        /// <summary>
        /// Number of tags requested per page when a wildcard search path is expanded.
        /// </summary>
        private const int TagQueryPageSize = 10000;
        /// <summary>
        /// If the tag service reports more matching tags than this, the whole create/update-time
        /// evaluation of the rule is skipped, not truncated.
        /// </summary>
        private const int MaxNumTagsForInitialRuleEvaluation = 20000;
        /// <summary>
        /// Used only to log failed alarm create-or-update responses at debug level.
        /// </summary>
        private readonly TracePoint _traceDebug;

        /// <summary>
        /// Semaphores are seeded from whatever the cache holds at construction, so rules must
        /// already be cached by then. Rules added later get their semaphores from CreateRule or
        /// DuplicateRules.
        /// </summary>
        public RuleManager(IRuleStore ruleStore,
                           IRuleCache ruleCache,
                           ITraceLogger traceLogger,
                           IAuthenticationFacade authentication,
                           IAlarmInstanceManager alarmManager,
                           MessageService service)
        {
            _authentication = authentication;
            _ruleStore = ruleStore;
            _ruleCache = ruleCache;
            _traceLogger = traceLogger;
#pragma warning disable REL002 // Use INITracePoint instead of either the format property or a string literal
            _traceDebug = traceLogger.MakeTracePoint("Debug");
#pragma warning restore REL002 // Use INITracePoint instead of either the format property or a string literal
            _service = service;
            // Alarm create-or-update replies arrive asynchronously through this callback, not as
            // return values of the alarm manager calls.
            _service.RegisterCallback(typeof(AlarmInstanceCreateOrUpdateResponse), HandleAlarmInstanceCreateOrUpdateResponse);
            _alarmManager = alarmManager;

            var allRules = ruleCache.GetAllRules();
            _ruleLocks = new Dictionary<string, SemaphoreSlim>();
            foreach (var rule in allRules)
            {
                _ruleLocks[rule.Id] = new SemaphoreSlim(1);
            }
        }

        /// <summary>
        /// Validates create rights on the requested workspace and writes the normalized workspace
        /// back into the request before the store sees it.
        /// </summary>
        public TagRuleEngineCreateRuleResponse CreateRule(TagRuleEngineCreateRuleRequest request, AuthResult authResult)
        {
            var normalizeResultTuple = Authorization.ValidateAuthAndNormalizeWorkspace(authResult, request.Rule.Workspace, AuthorizationActions.Create);
            if (normalizeResultTuple.HasError)
            {
                return new TagRuleEngineCreateRuleResponse(request, normalizeResultTuple.Error);
            }
            request.Rule.Workspace = normalizeResultTuple.Result;

            return CreateRule(request);
        }

        /// <summary>
        /// Order is store, evaluate, semaphore, cache. While the first evaluation runs, the rule
        /// has no semaphore and no cache entry. As a result, GetRuleLock returns null for it, and
        /// tag updates cannot yet match it through the cache.
        /// </summary>
        public TagRuleEngineCreateRuleResponse CreateRule(TagRuleEngineCreateRuleRequest request)
        {
            var ruleCreateResult = _ruleStore.CreateRule(request);
            if (ruleCreateResult.HasError)
            {
                return new TagRuleEngineCreateRuleResponse(request, ruleCreateResult.Error);
            }

            var createdRule = ruleCreateResult.Result;

            // Evaluates against current tag values so alarms reflect the new rule immediately,
            // without waiting for the next tag update.
            QueryTagsAndEvaluateRule(createdRule);

            lock (_ruleLocks)
            {
                // Assigning by index rather than calling Add means a repeated id replaces its
                // semaphore instead of throwing.
                _ruleLocks[ruleCreateResult.Result.Id] = new SemaphoreSlim(1);
            }
            _ruleCache.AddCacheEntry(createdRule);

            return new TagRuleEngineCreateRuleResponse(request, ruleCreateResult.Result.Id);
        }

        /// <summary>
        /// Holds the rule's semaphore for the whole update. Authorization is checked against the
        /// cached rule's workspace, not the request's. If the id is empty or unknown, GetRuleLock
        /// returns null and the lookup below reports not found; ReleaseRuleLock tolerates the null.
        /// </summary>
        public TagRuleEngineUpdateRuleResponse UpdateRule(TagRuleEngineUpdateRuleRequest request, AuthResult authResult)
        {
            SemaphoreSlim semaphore = null;
            try
            {
                semaphore = GetRuleLock(request.Id);

                // Reads from the cache only, so a rule present in the store but absent from the
                // cache reports not found.
                var ruleGetResult = GetRuleWithoutAuthentication(request.Id);
                if (ruleGetResult.HasError)
                {
                    return new TagRuleEngineUpdateRuleResponse(request, ruleGetResult.Error);
                }

                var oldRule = ruleGetResult.Result;

                var error = Authorization.ValidateAuth(authResult, oldRule.Workspace, AuthorizationActions.Update);
                if (error != null)
                {
                    return new TagRuleEngineUpdateRuleResponse(request, error);
                }

                // The store write happens only after auth passed on the old rule, so a rejected
                // request leaves both store and cache unchanged.
                var ruleUpdateResult = _ruleStore.UpdateRule(request);
                if (ruleUpdateResult.HasError)
                {
                    return new TagRuleEngineUpdateRuleResponse(request, ruleUpdateResult.Error);
                }

                var newRule = ruleUpdateResult.Result;

                // If the changes we've made require reevaluation, then let's queue it up!
                if (request.Updates.HasFlag(Updates.SearchPath) || request.Updates.HasFlag(Updates.Condition) || request.Updates.HasFlag(Updates.Conditions))
                {
                    // Evaluation uses the new record before the cache is replaced, so concurrent
                    // tag updates still match the old cached rule until the next line.
                    QueryTagsAndEvaluateRule(newRule);

                    // We must replace the cache entry in order to update the cached regex's, etc. inside the rule so that they can be used in rule evaluation.
                    _ruleCache.ReplaceCacheEntry(newRule);

                    if (request.Updates.HasFlag(Updates.SearchPath))
                    {
                        // Clearing is keyed on the old rule, because instances created under the
                        // previous search path may no longer match the new one. A failure is only
                        // logged and the update still succeeds.
                        var clearError = _alarmManager.ForceClearInstancesAfterRuleUpdate(oldRule, _authentication.GetAlarmSessionKey());
                        if (clearError != null)
                        {
                            _traceLogger.Error($"Error while forcing alarm instances clear after updating a rule: {clearError}");
                        }
                    }
                }
                else
                {
                    // Changes that do not affect matching still replace the cache entry so later
                    // reads return the stored version.
                    _ruleCache.ReplaceCacheEntry(newRule);
                }

                return new TagRuleEngineUpdateRuleResponse(request);
            }
            finally
            {
                ReleaseRuleLock(semaphore);
            }
        }

        /// <summary>
        /// Checks update privilege once, then locks every requested id before reading any of them.
        /// Per-id failures go into a partial error instead of failing the whole call.
        /// </summary>
        public ResultTuple<HttpToggleRulesResponse> ToggleRules(TagRuleEngineToggleRulesRequest request, AuthResult authResult)
        {
            var rulePrivilegeChecker = Authorization.GetUpdatePrivilegeChecker(authResult);
            if (rulePrivilegeChecker.HasError)
            {
                return new ResultTuple<HttpToggleRulesResponse>(rulePrivilegeChecker.Error);
            }

            List<SemaphoreSlim> semaphores = null;
            try
            {
                // GetRuleLocks sorts and de-duplicates ids, so concurrent toggles over overlapping
                // sets take semaphores in the same order.
                semaphores = GetRuleLocks(request.Ids);

                // Container for per-id failures; it is returned only if at least one inner error
                // was added.
                HttpError partialResultError = new HttpError(new Error(SkylineErrorCodes.OneOrMoreErrorsOccurred));

                // Lazy query over the original id list; the foreach below enumerates it once. Ids
                // missing from the cache are dropped here silently. They stay in request.Ids, so
                // the store reports them as not found.
                IEnumerable<RuleRecord> preexistingRules = request.Ids.Select(id => GetRuleWithoutAuthentication(id)).Where(rule => !rule.HasError).Select(rule => rule.Result);

                // Filter out rules the user does not have access to edit
                List<string> authorizationFailIds = new List<string>();
                foreach (var rule in preexistingRules)
                {
                    var error = Authorization.ValidateAuth(authResult, rule.Workspace, rulePrivilegeChecker.Result);
                    if (error != null)
                    {
                        partialResultError.AddInnerError(error, TagRuleResourceType.Type, rule.Id);
                        authorizationFailIds.Add(rule.Id);
                    }
                }
                // Only ids that passed authorization, or were not in the cache, reach the store.
                request.Ids = request.Ids.Except(authorizationFailIds).ToList();

                // Operate on all rules that can still be uniquely identified in the DB
                List<RuleRecord> modifiedRules;
                List<string> toggledIds;
                List<string> notFoundIds;
                // The store fills three outputs: records it changed, ids it toggled, and ids it
                // could not find.
                Error toggleError = _ruleStore.ToggleRules(request, out modifiedRules, out toggledIds, out notFoundIds);

                foreach (string id in notFoundIds)
                {
                    partialResultError.AddInnerError(new Error(ErrorCodes.TagRuleEngineRuleNotFound), TagRuleResourceType.Type, id);
                }

                // The cache is refreshed for every modified record before toggleError is checked,
                // so changes the store reported survive even when the call returns an error.
                foreach (RuleRecord record in modifiedRules)
                {
                    _ruleCache.ReplaceCacheEntry(record);
                }

                if (toggleError != null)
                {
                    return new ResultTuple<HttpToggleRulesResponse>(toggleError);
                }

                // A null partial error keeps an empty error object out of the response.
                return new ResultTuple<HttpToggleRulesResponse>(new HttpToggleRulesResponse(toggledIds, notFoundIds, partialResultError.InnerErrors.Any() ? partialResultError : null));
            }
            finally
            {
                ReleaseRuleLocks(semaphores);
            }
        }

        /// <summary>
        /// Delegates to the private GetRule, which turns an auth failure into not found.
        /// </summary>
        public TagRuleEngineGetRuleResponse GetRule(TagRuleEngineGetRuleRequest request, AuthResult authResult)
        {
            var getResult = GetRule(request.Id, authResult);

            if (getResult.HasError)
            {
                return new TagRuleEngineGetRuleResponse(request, getResult.Error);
            }

            return new TagRuleEngineGetRuleResponse(request, getResult.Result.ToRule());
        }

        /// <summary>
        /// Resolves which resources the caller may read, and passes that set to the store as a
        /// filter.
        /// </summary>
        public TagRuleEngineQueryRulesResponse QueryRules(TagRuleEngineQueryRulesRequest request, AuthResult authResult)
        {
            var authFilter = Authorization.ValidateAuthAndFindAllowedResources(authResult, AuthorizationActions.Read);

            if (authFilter.HasError)
            {
                return new TagRuleEngineQueryRulesResponse(request, authFilter.Error);
            }

            return QueryRules(request, authFilter.Result);
        }

        public TagRuleEngineQueryRulesResponse QueryRules(TagRuleEngineQueryRulesRequest request)
        {
            // The cast selects the private overload taking IEnumerable<ResourceId>; a bare null
            // would be ambiguous with the AuthResult overload. Null is handed to the store as the
            // allowed-resource argument.
            return QueryRules(request, (IEnumerable<ResourceId>)null);
        }

        /// <summary>
        /// Unlike ToggleRules, an id missing from the cache fails here and is reported alongside
        /// auth failures. Locks are held across the store delete, the cache removal and the
        /// alarm-instance cleanup.
        /// </summary>
        public ResultTuple<HttpDeleteRulesResponse> DeleteRules(TagRuleEngineDeleteRulesRequest request, AuthResult authResult)
        {
            var rulePrivilegeChecker = Authorization.GetDeletePrivilegeChecker(authResult);
            if (rulePrivilegeChecker.HasError)
            {
                return new ResultTuple<HttpDeleteRulesResponse>(rulePrivilegeChecker.Error);
            }

            List<SemaphoreSlim> semaphores = null;
            try
            {
                semaphores = GetRuleLocks(request.Ids);

                HttpError partialResultError = new HttpError(new Error(SkylineErrorCodes.OneOrMoreErrorsOccurred));

                List<string> authorizationFailIds = new List<string>();
                foreach (var id in request.Ids)
                {
                    ResultTuple<RuleRecord> rule = GetRuleWithoutAuthentication(id);
                    if (rule.HasError)
                    {
                        partialResultError.AddInnerError(rule.Error, TagRuleResourceType.Type, id);
                        authorizationFailIds.Add(id);
                    }
                    else
                    {
                        Error error = Authorization.ValidateAuth(authResult, rule.Result.Workspace, rulePrivilegeChecker.Result);
                        if (error != null)
                        {
                            partialResultError.AddInnerError(error, TagRuleResourceType.Type, id);
                            authorizationFailIds.Add(id);
                        }
                    }
                }
                request.Ids = request.Ids.Except(authorizationFailIds).ToList();

                // Operate on all rules that can still be uniquely identified in the DB
                var deleteError = _ruleStore.DeleteRules(request);
                if (deleteError != null)
                {
                    return new ResultTuple<HttpDeleteRulesResponse>(deleteError);
                }

                _ruleCache.RemoveCacheEntries(request.Ids);

                // Removing ids from the table does not release them. The semaphores already held
                // are still in the local list and are released in the finally block.
                lock (_ruleLocks)
                {
                    foreach (var id in request.Ids)
                    {
                        _ruleLocks.Remove(id);
                    }
                }

                // The response is built before alarm cleanup. If cleanup fails, the rules are
                // already deleted, yet the caller receives only the cleanup error.
                HttpDeleteRulesResponse httpDeleteRulesResponse = new HttpDeleteRulesResponse(request.Ids, authorizationFailIds, partialResultError.InnerErrors.Any() ? partialResultError : null);

                var deleteInstancesError = _alarmManager.DeleteCreatedAlarmInstances(request.Ids, request.DeletionOption, _authentication.GetAlarmSessionKey());
                return deleteInstancesError == null ?
                    new ResultTuple<HttpDeleteRulesResponse>(httpDeleteRulesResponse) :
                    new ResultTuple<HttpDeleteRulesResponse>(deleteInstancesError);
            }
            finally
            {
                ReleaseRuleLocks(semaphores);
            }
        }

        /// <summary>
        /// Requires create rights on the target workspace and read rights on each source rule.
        /// Holds no rule semaphores while reading sources.
        /// </summary>
        public HttpDuplicateRulesResponse DuplicateRules(HttpDuplicateRulesRequest request, AuthResult authResult)
        {
            Dictionary<string, string> clientIdServerIdMapping = new Dictionary<string, string>();

            var authError = Authorization.ValidateAuth(authResult, request.Workspace, AuthorizationActions.Create);
            if (authError != null)
            {
                return new HttpDuplicateRulesResponse(clientIdServerIdMapping, request.Ids, new HttpError(authError));
            }

            var rulePrivilegeChecker = Authorization.GetReadPrivilegeChecker(authResult);
            if (rulePrivilegeChecker.HasError)
            {
                return new HttpDuplicateRulesResponse(clientIdServerIdMapping, request.Ids, new HttpError(rulePrivilegeChecker.Error));
            }

            HttpError partialResultError = new HttpError(new Error(SkylineErrorCodes.OneOrMoreErrorsOccurred));

            List<string> failedIds = new List<string>();
            List<string> idsToDuplicate = new List<string>();
            foreach (var id in request.Ids)
            {
                // Sources the caller cannot read are reported as not found by GetRule, so their
                // existence is not revealed.
                ResultTuple<RuleRecord> getRuleResult = GetRule(id, authResult, rulePrivilegeChecker.Result);
                if (getRuleResult.HasError)
                {
                    failedIds.Add(id);
                    partialResultError.AddInnerError(getRuleResult.Error, TagRuleResourceType.Type, id);
                }
                else
                {
                    idsToDuplicate.Add(id);
                }
            }

            // Operate on all rules that can still be uniquely identified in the DB
            IDictionary<string, ResultTuple<RuleRecord>> createRuleResults = _ruleStore.DuplicateRules(idsToDuplicate, request.Workspace);

            foreach (KeyValuePair<string, ResultTuple<RuleRecord>> kvp in createRuleResults)
            {
                string requestId = kvp.Key;
                ResultTuple<RuleRecord> createRuleResult = kvp.Value;
                if (createRuleResult.HasError)
                {
                    // Unlike other inner errors here, this one is added without a resource type or
                    // id.
                    partialResultError.InnerErrors.Add(new HttpError(createRuleResult.Error));
                    failedIds.Add(requestId);
                    continue;
                }

                var rule = createRuleResult.Result;
                clientIdServerIdMapping.Add(requestId, rule.Id);

                // Same order as CreateRule: evaluate, then register the semaphore, then cache.
                QueryTagsAndEvaluateRule(rule);

                lock (_ruleLocks)
                {
                    _ruleLocks[rule.Id] = new SemaphoreSlim(1);
                }
                _ruleCache.AddCacheEntry(rule);
            }

            if (!partialResultError.InnerErrors.Any())
            {
                partialResultError = null;  // Don't want to serialize an empty object
            }

            return new HttpDuplicateRulesResponse(clientIdServerIdMapping, failedIds, partialResultError);
        }

        /// <summary>
        /// Matches only the incoming tags against cached rules; the false argument is passed
        /// through unchanged. Updates for tags with no matching rule are dropped. Returns null when
        /// nothing matched.
        /// </summary>
        public Error HandleNewTagsCreated(List<UpdateWithAggregatesAndMetadata> tagUpdates)
        {
            IDictionary<Tag, IEnumerable<RuleRecord>> tagsWithMatchingRules = _ruleCache.GetTagsWithMatchingRules(tagUpdates.Select(t => t.Tag), false);

            if (tagsWithMatchingRules.Any())
            {
                return HandleTagUpdates(tagUpdates.Where(t => tagsWithMatchingRules.ContainsKey(t.Tag)), tagsWithMatchingRules);
            }

            return null;
        }

        /// <summary>
        /// Reevaluates, one at a time under its own semaphore, each cached rule on DateTime or
        /// TagTime tags that has a relative-time condition. Such conditions can change outcome as
        /// time passes, even without new tag values.
        /// </summary>
        public void EvaluateRelativeTimeRules()
        {
            foreach (var rule in _ruleCache.GetRulesByTagTypes(new[] { TagDataType.DateTime, TagDataType.TagTime })
                .Where(rule => rule.Conditions.Exists(cond => cond.UsesRelativeTime)))
            {
                SemaphoreSlim semaphore = null;
                try
                {
                    semaphore = GetRuleLock(rule.Id);
                    QueryTagsAndEvaluateRule(rule);
                }
                finally
                {
                    ReleaseRuleLock(semaphore);
                }
            }
        }

        /// <summary>
        /// Pass-through to the store.
        /// </summary>
        public ResultTuple<List<string>> GetWorkspaceIdsWithPreviouslyCreatedPredefinedRules()
        {
            return _ruleStore.GetWorkspaceIdsWithPreviouslyCreatedPredefinedRules();
        }

        /// <summary>
        /// Pass-through to the store; its error, or null, is returned as is.
        /// </summary>
        public Error AddWorkspaceIdsWithPreviouslyCreatedPredefinedRules(IEnumerable<string> workspaceIds)
        {
            return _ruleStore.AddWorkspaceIdsWithPreviouslyCreatedPredefinedRules(workspaceIds);
        }

        /// <summary>
        /// Groups updates by tag, then, for each tag, locks its matching rules and evaluates every
        /// value in timestamp order. Every alarm call in one batch uses a single alarm session key.
        /// Evaluation errors are logged and skipped, and the method returns null.
        /// </summary>
        private Error HandleTagUpdates(IEnumerable<UpdateWithAggregatesAndMetadata> tagUpdates, IDictionary<Tag, IEnumerable<RuleRecord>> tagsWithMatchingRules)
        {
            // Merge multiple message with the same tag into a single large message for that tag.
            var tagUpdatesMerged = new Dictionary<Tag, List<TimestampedValueWithAggregate>>();

            foreach (var update in tagUpdates)
            {
                if (!tagUpdatesMerged.TryGetValue(update.Tag, out List<TimestampedValueWithAggregate> mergedUpdates))
                {
                    // The first update's own list is stored, so later AddRange calls append into
                    // that caller-supplied list rather than a copy.
                    tagUpdatesMerged.Add(update.Tag, update.Updates);
                }
                else
                {
                    mergedUpdates.AddRange(update.Updates);
                }
            }

            string alarmSessionKey = _authentication.GetAlarmSessionKey();
            foreach (var kvp in tagUpdatesMerged)
            {
                List<SemaphoreSlim> semaphores = null;

                // Every merged key came from updates already filtered to tags present in this
                // dictionary, so the indexer finds it.
                var rules = tagsWithMatchingRules[kvp.Key];

                try
                {
                    // Getting locks for tags that are already locked in the right order to prevent deadlocks. Also when getting locks for multiple tags, ensure we don't grab duplicate
                    // locks to prevent deadlocks.
                    semaphores = GetRuleLocks(rules.Select(t => t.Id), out List<string> notFoundIds);
                    // Rules whose semaphore no longer exists, for example after a concurrent
                    // delete, are skipped.
                    rules = rules.Where(t => !notFoundIds.Contains(t.Id)).ToList();

                    foreach (var rule in rules)
                    {
                        // Sorting by timestamp means merged updates from several messages reach
                        // the rule in time order. Example: values at t=5 and t=2 from two messages
                        // are evaluated 2 then 5.
                        foreach (var update in kvp.Value.OrderBy(t => t.Timestamp))
                        {
                            var ruleEvaluationResult = rule.Evaluate(update);

                            if (ruleEvaluationResult.HasError)
                            {
                                _traceLogger.Error($"Error while evaluating a rule: {ruleEvaluationResult.Error}");
                                continue;
                            }

                            _alarmManager.CreateOrUpdateAlarmInstance(rule, kvp.Key, update, ruleEvaluationResult.Result, alarmSessionKey);
                        }
                    }
                }
                finally
                {
                    ReleaseRuleLocks(semaphores);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null without waiting for an empty or unknown id. The dictionary lock covers only
        /// the lookup; Wait happens after it is released, so a blocked waiter does not stop others
        /// from reading the table.
        /// </summary>
        private SemaphoreSlim GetRuleLock(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            SemaphoreSlim semaphore;

            lock (_ruleLocks)
            {
                if (!_ruleLocks.TryGetValue(id, out semaphore))
                {
                    return null;
                }
            }

            semaphore.Wait();

            return semaphore;
        }

        /// <summary>
        /// Collects semaphores under the dictionary lock, then waits on them in sorted order
        /// outside it. A fixed global order prevents two callers from each holding one semaphore
        /// the other needs. Example: ids [b, a, b] become [a, b]; a is waited on first, then b.
        /// Empty and unknown ids are returned in notFoundRuleIds.
        /// </summary>
        private List<SemaphoreSlim> GetRuleLocks(IEnumerable<string> ruleIds, out List<string> notFoundRuleIds)
        {
            notFoundRuleIds = new List<string>();

            var semaphores = new List<SemaphoreSlim>();

            // Ordering the rule IDs and removing any possible duplicates.
            var rules = ruleIds.Distinct().OrderBy(id => id);

            lock (_ruleLocks)
            {
                foreach (var ruleId in rules)
                {
                    if (string.IsNullOrEmpty(ruleId))
                    {
                        notFoundRuleIds.Add(ruleId);
                        continue;
                    }
                    if (_ruleLocks.TryGetValue(ruleId, out SemaphoreSlim semaphore))
                    {
                        semaphores.Add(semaphore);
                    }
                    else
                    {
                        notFoundRuleIds.Add(ruleId);
                    }
                }
            }

            foreach (var semaphore in semaphores)
            {
                semaphore.Wait();
            }

            return semaphores;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the not-found list.
        /// </summary>
        private List<SemaphoreSlim> GetRuleLocks(IEnumerable<string> ruleIds)
        {
            return GetRuleLocks(ruleIds, out List<string> notFound);
        }

        private static void ReleaseRuleLock(SemaphoreSlim ruleLock)
        {
            ruleLock?.Release();
        }

        /// <summary>
        /// Releases in reverse acquisition order. A null list, left when acquisition never ran, is
        /// a no-op.
        /// </summary>
        private static void ReleaseRuleLocks(List<SemaphoreSlim> ruleLocks)
        {
            if (ruleLocks != null)
            {
                for (int i = ruleLocks.Count - 1; i >= 0; i--)
                {
                    ruleLocks[i]?.Release();
                }
            }
        }

        /// <summary>
        /// A search path containing * is paged: each page advances startIndex by the number of tags
        /// returned until it reaches totalCount, or until a page call asks to stop. Example:
        /// totalCount 15000 gives pages at skip 0 (10000 tags), then skip 10000 (5000 tags), and
        /// stops at 15000. A path without * is queried once from offset 0, so only the first page
        /// is evaluated.
        /// </summary>
        private void QueryTagsAndEvaluateRule(RuleRecord rule)
        {
            if (rule.SearchPath.Contains("*"))
            {
                int startIndex = 0;
                int numTagsInPage = 0;
                int totalCount;

                while (true)
                {
                    if (QueryTagsAndEvaluateRule(rule, startIndex, out numTagsInPage, out totalCount))
                    {
                        break;
                    }
                    else
                    {
                        startIndex += numTagsInPage;
                        if (startIndex >= totalCount)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                QueryTagsAndEvaluateRule(rule, 0, out _, out _);
            }
        }

        /// <summary>
        /// Returns true to tell the paging loop to stop: on no reply from the tag service, or when
        /// totalCount exceeds the cap. Returns false after evaluating a page. The outputs stay 0 on
        /// early failure.
        /// </summary>
        private bool QueryTagsAndEvaluateRule(RuleRecord rule, int skip, out int numTagsInPage, out int totalCount)
        {
            // One session key per rule is used for both tag-service queries and for the alarm
            // calls below.
            var sessionKey = _authentication.GetQueryTagsAndEvaluateRuleSessionKey(rule);

            numTagsInPage = 0;
            totalCount = 0;

            // Queries a single page of tags matching the rule's search path, limited to the rule's
            // workspace, starting at skip and capped at TagQueryPageSize.
            var request = new TagInfoQueryTagsRequest(new List<string> { rule.SearchPath }, null, null, skip, TagQueryPageSize, false, new List<string>() { rule.Workspace });
            request.Header.ApiKey = sessionKey;
            var queryTagsMessage = _service.PublishSynchronousMessage(request);
            var response = queryTagsMessage?.ToTagInfoQueryTagsResponse();
            if (response == null)
            {
                _traceLogger.Error("Tag service did not respond to the rule engine when trying to query tags after creating or updating a rule.");
                return true;
            }

            numTagsInPage = response.Tags.Count;
            totalCount = response.TotalCount;

            // Checked on every page, so the cap also applies when totalCount is reported only on
            // later pages.
            if (totalCount > MaxNumTagsForInitialRuleEvaluation)
            {
                _traceLogger.Info($"Skipping rule evaluation after create or update for the rule with ID " +
                    $"{rule.Id} and version {rule.Version} because " +
                    $"there were too many tags which matched it ({totalCount})");
                return true;
            }

            // Keyed by path so current values, which come back by path, can be mapped back to
            // their Tag. A repeated path keeps the last tag seen.
            IDictionary<string, Tag> tagMap = new Dictionary<string, Tag>();
            foreach (var tag in response.Tags)
            {
                tagMap[tag.Path] = tag;
            }

            // Fetches current values for exactly the paths on this page, in the rule's workspace.
            var cvRequest = new SkylineMessageLibrary.TagCurrentValueMessages.TagCvQueryCurrentValuesByPathRequest(tagMap.Keys.ToList(), false, rule.Workspace);
            cvRequest.Header.ApiKey = sessionKey;
            var cvMessage = _service.PublishSynchronousMessage(cvRequest);
            var cvResponse = cvMessage?.ToTagCvQueryCurrentValuesByPathResponse();
            if (cvResponse == null)
            {
                _traceLogger.Error("Tag service did not respond to the rule engine when trying to query tags after creating or updating a rule.");
                return true;
            }

            foreach (var outstandingValue in cvResponse.Values)
            {
                // Each current value is wrapped in the same shape that live tag updates use, so
                // rule.Evaluate behaves alike on both paths.
                var timestampedValueWithAggregate = new TimestampedValueWithAggregate()
                {
                    Aggregates = outstandingValue.Aggregates,
                    Timestamp = outstandingValue.Current.Timestamp,
                    Value = outstandingValue.Current.Value
                };

                var ruleEvaluationResult = rule.Evaluate(timestampedValueWithAggregate);

                if (ruleEvaluationResult.HasError)
                {
                    _traceLogger.Error($"Error while evaluating a rule: {ruleEvaluationResult.Error}");
                    continue;
                }

                // Alarm calls here use the rule's session key, while HandleTagUpdates uses the
                // alarm session key.
                _alarmManager.CreateOrUpdateAlarmInstance(rule, tagMap[outstandingValue.Path], timestampedValueWithAggregate, ruleEvaluationResult.Result, sessionKey);
            }

            return false;
        }

        /// <summary>
        /// The only handling of alarm replies is a debug-level log on error; successful replies are
        /// ignored.
        /// </summary>
        private void HandleAlarmInstanceCreateOrUpdateResponse(GenericMessage generic)
        {
            var response = generic.ToAlarmInstanceCreateOrUpdateResponse();
            if (response.HasError)
            {
                _traceLogger.Log(_traceDebug, $"Error while creating or updating an alarm: {response.Error}");
                return;
            }
        }

        /// <summary>
        /// Maps stored records to API rule objects and returns them together with the store's total
        /// count.
        /// </summary>
        private TagRuleEngineQueryRulesResponse QueryRules(TagRuleEngineQueryRulesRequest request, IEnumerable<ResourceId> allowedResources)
        {
            var queryResult = _ruleStore.QueryRules(request, allowedResources, out int totalCount);
            if (queryResult.HasError)
            {
                return new TagRuleEngineQueryRulesResponse(request, queryResult.Error);
            }

            return new TagRuleEngineQueryRulesResponse(request, totalCount, queryResult.Result.Select(t => t.ToRule()).ToList());
        }

        private ResultTuple<RuleRecord > GetRule(string id, AuthResult authResult)
        {
            var getRuleResult = GetRuleWithoutAuthentication(id);
            if (getRuleResult.HasError)
            {
                return getRuleResult;
            }

            // Failing auth fails the read operation as not found instead of Unauthorized, as we do not wish to disclose the
            // the existence of resources to unauthorized users
            var error = Authorization.ValidateAuth(authResult, getRuleResult.Result.Workspace, AuthorizationActions.Read, true);
            if (error != null)
            {
                return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineRuleNotFound, id));
            }

            return getRuleResult;
        }

        /// <summary>
        /// Same as the overload above, but checks access with a caller-supplied resource checker.
        /// DuplicateRules builds that checker once for all source ids.
        /// </summary>
        private ResultTuple<RuleRecord > GetRule(string id, AuthResult authResult, IResourceChecker resourceChecker)
        {
            var getRuleResult = GetRuleWithoutAuthentication(id);
            if (getRuleResult.HasError)
            {
                return getRuleResult;
            }

            // Failing auth fails the read operation as not found instead of Unauthorized, as we do not wish to disclose the
            // the existence of resources to unauthorized users
            var error = Authorization.ValidateAuth(authResult, getRuleResult.Result.Workspace, resourceChecker, true);
            if (error != null)
            {
                return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineRuleNotFound, id));
            }

            return getRuleResult;
        }

        /// <summary>
        /// Looks only in the cache; the store is never consulted. A cache miss is reported as rule
        /// not found.
        /// </summary>
        private ResultTuple<RuleRecord> GetRuleWithoutAuthentication(string id)
        {
            var cacheEntry = _ruleCache.GetCacheEntry(id);

            if (cacheEntry == null)
            {
                return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineRuleNotFound, id));
            }

            return new ResultTuple<RuleRecord>(cacheEntry);
        }

        #region IDisposable Support

        /// <summary>
        /// Makes Dispose idempotent; only the first disposing call does any work.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every semaphore still in the table. Semaphores removed earlier by DeleteRules
        /// are not reached here. After disposal, a Wait on a table entry throws
        /// ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            _disposed = true;

            lock (_ruleLocks)
            {
                foreach (var entry in _ruleLocks)
                {
                    entry.Value?.Dispose();
                }
            }
        }

        #endregion   // IDisposable Support
    }
}
