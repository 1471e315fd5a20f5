/*
 * Turns rule evaluation results into alarm instance create-or-update requests, and deletes or
 * force-closes the instances a rule produced, all by messages to the alarm service. Creation is
 * fire-and-forget through PublishRequest, while deletion and force-clear first read instances with
 * synchronous paged queries in QueryAlarmInstances. Alarm IDs join rule ID, rule version and tag
 * path, so each rule version raises separate alarms per tag. The authentication facade and alias
 * resolver are used only to fill the "system" template value. Errors come back as Error objects or
 * ResultTuple values, with null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.SystemsManagement;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using Error = NationalInstruments.Skyline.MessageBus.Error;
using FilterDefinition = NationalInstruments.Skyline.Alarms.AlarmInstanceMessages.FilterDefinition;
using Filters = NationalInstruments.Skyline.Alarms.AlarmInstanceMessages.Filters;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// Handles the creation and deletion of alarm instances created by rule evaluations.
    /// </summary>
    internal class AlarmInstanceManager : Interfaces.IAlarmInstanceManager
    {
        /// <summary>
        /// Used both for one-way requests that wait for no reply and for synchronous
        /// request/response queries.
        /// </summary>
        public IMessageService MessageService { get; }

        private readonly ITraceLogger _traceLogger;
        /// <summary>
        /// Supplies the session key that AddSystemProperty passes to the alias resolver.
        /// </summary>
        private Interfaces.IAuthenticationFacade _authenticationFacade;
        private ISystemAliasResolver _systemAliasResolver;

        public AlarmInstanceManager(
            IMessageService service,
            ITraceLogger traceLogger,
            Interfaces.IAuthenticationFacade authenticationFacade,
            ISystemAliasResolver systemAliasResolver)
        {
            MessageService = service;
            _traceLogger = traceLogger;
            _authenticationFacade = authenticationFacade;
            _systemAliasResolver = systemAliasResolver;
        }

        /// <summary>
        /// Creates or updates an alarm instance.
        /// </summary>
        /// <param name="rule">The rule that evaluated to true.</param>
        /// <param name="tag">The tag that was evaluated.</param>
        /// <param name="value">The tag's value that evaluated to true.</param>
        /// <param name="ruleEvaluationResult">The result of an evaluation of a tag value/per device property value against a rule.</param>
        /// <param name="apiKey">The user's API key.</param>
        public void CreateOrUpdateAlarmInstance(
            RuleRecord rule,
            Tag tag,
            TimestampedValueWithAggregate value,
            RuleEvaluationResult ruleEvaluationResult,
            string apiKey)
        {
            // None results produce no request at all.
            if (ruleEvaluationResult.TransitionType == Alarms.AlarmInstanceMessages.AlarmTransitionType.None)
            {
                return;
            }

            // These defaults are written back onto the caller's tag object. They are needed
            // because the dictionary copy below and the keyword Concat would both fail on null.
            tag.Properties ??= new Dictionary<string, string>();
            tag.Keywords ??= new List<string>();

            // A null TransitionValue leaves this null, so no tag value keys are added to the
            // instance properties.
            var transitionValue = ruleEvaluationResult.TransitionValue?.Object.ToString();

            // if it is a datetime, the format needs to be in ISO8601
            if (ruleEvaluationResult.TransitionValue?.Type == DataType.DateTime)
            {
                transitionValue = ruleEvaluationResult.TransitionValue.DateTime
                    .ToString("o", CultureInfo.InvariantCulture);
            }

            // The tag's properties are copied so the added value keys never change the tag itself.
            // Add throws if the tag already carries a key with one of these names.
            var instanceProperties = new Dictionary<string, string>(tag.Properties);
            if (!string.IsNullOrEmpty(transitionValue))
            {
                instanceProperties.Add(RulePropertyConstants.TagValuePropertyKey, transitionValue);
                instanceProperties.Add(RulePropertyConstants.TagValueTypePropertyKey, ruleEvaluationResult.TransitionValue.Type.GetEnumMemberValue());
            }

            // Properties holds the same dictionary object as instanceProperties, so the minionId
            // written below still shows up in this transition.
            var alarmTransition = new Alarms.AlarmInstanceMessages.AlarmTransition
            {
                OccurredAt = value.Timestamp,
                TransitionType = ruleEvaluationResult.TransitionType,
                SeverityLevel = ruleEvaluationResult.SeverityLevel,
                Properties = instanceProperties,
                Keywords = tag.Keywords,
                NotificationStrategyIds = ruleEvaluationResult.NotificationStrategyIds
            };

            // The key check is case-sensitive. A tag that already has a "minionId" property keeps
            // its own value instead of the one taken from the path.
            if (!instanceProperties.ContainsKey("minionId"))
            {
                //Add the minion ID from the tag path if it doesn't exist
                instanceProperties["minionId"] = tag.Path.GetMinionIdFromTagPath();
            }

            // Rule properties come first and the rule ID and version overwrite them. Instance
            // properties only fill keys that are still missing, so rule values win over tag
            // values. For example, if the rule has site=A and the tag has site=B, templates see A.
            var templateSubstitutionDictionary = new Dictionary<string, string>(rule.Properties ?? new Dictionary<string, string>());
            templateSubstitutionDictionary[RulePropertyConstants.RuleIdPropertyKey] = rule.Id;
            templateSubstitutionDictionary[RulePropertyConstants.RuleVersionPropertyKey] = rule.Version.ToString(CultureInfo.InvariantCulture);

            foreach (var instanceProperty in instanceProperties)
            {
                if (!templateSubstitutionDictionary.ContainsKey(instanceProperty.Key))
                {
                    templateSubstitutionDictionary.Add(instanceProperty.Key, instanceProperty.Value);
                }
            }

            // Rule keywords come before tag keywords, and Distinct keeps the first of any
            // exact-match duplicates.
            var keywords = (rule.Keywords ?? new List<string>()).Concat(tag.Keywords).Distinct().ToList();

            var minionIdFromTagPath = TagPathUtilities.GetMinionIdFromTagPath(tag.Path);

            if ((rule.AlarmInstanceDisplayNameTemplate?.ToUpperInvariant().Contains("<minionId>".ToUpperInvariant()) ?? false) ||
                (rule.AlarmInstanceDescriptionTemplate?.ToUpperInvariant().Contains("<minionId>".ToUpperInvariant()) ?? false))
            {
                if (!templateSubstitutionDictionary.ContainsKey("minionId"))
                {
                    templateSubstitutionDictionary.Add("minionId", minionIdFromTagPath);
                }
            }

            // The system name is looked up only when neither the rule nor the tag properties
            // supply one. It goes into the template values, not into the transition properties.
            if (!templateSubstitutionDictionary.ContainsKey("system"))
            {
                AddSystemProperty(minionIdFromTagPath, templateSubstitutionDictionary);
            }

            // When the display name template is null or empty, the tag path is used as the display
            // name. The same alarm ID is rebuilt on every evaluation, so later transitions update
            // the same alarm.
            var alarmInstanceCreateOrUpdateRequest = new AlarmInstanceCreateOrUpdateRequest(
                alarmTransition,
                GetAlarmId(rule, tag.Path),
                "TagRuleEngine",
                ruleEvaluationResult.NotificationStrategyIds,
                tag.Path,
                TagConstants.ResourceType,
                ruleEvaluationResult.Condition,
                string.IsNullOrEmpty(rule.AlarmInstanceDisplayNameTemplate)
                    ? tag.Path
                    : RegexUtility.ExpandTemplatedString(
                        rule.AlarmInstanceDisplayNameTemplate,
                        templateSubstitutionDictionary),
                RegexUtility.ExpandTemplatedString(rule.AlarmInstanceDescriptionTemplate, templateSubstitutionDictionary),
                templateSubstitutionDictionary,
                keywords,
                rule.Workspace)
            {
                Header =
                {
                    ApiKey = apiKey
                }
            };

            // No reply is awaited, so failures on the alarm service side never reach this method's
            // caller.
            MessageService.PublishRequest(alarmInstanceCreateOrUpdateRequest);
        }

        /// <summary>
        /// Deletes created alarm instances for some number of rules.
        /// </summary>
        /// <param name="ruleIds">The IDs of the rules for which we want to delete instances.</param>
        /// <param name="deletionOption">Selects which alarm instances to delete</param>
        /// <param name="apiKey">The user's API key.</param>
        /// <returns>The error generated while trying to delete instances, if there was one.</returns>
        public Error DeleteCreatedAlarmInstances(
            IEnumerable<string> ruleIds,
            DeletionOption deletionOption,
            string apiKey)
        {
            // Keeping every instance needs no query and no delete message.
            if (deletionOption == DeletionOption.PreserveAllInstances)
            {
                return null;
            }

            // If any per-rule query fails, the method returns before anything is deleted, so no
            // partial deletion is sent.
            var idResult = GetInstanceIdsToDelete(ruleIds, deletionOption, apiKey);
            if (idResult.HasError)
            {
                return idResult.Error;
            }

            // If there are no rule IDs or no matching instances, a delete request with an empty ID
            // list is still published.
            var deleteRequest = new AlarmInstanceDeleteByInstanceIdRequest(idResult.Result)
            {
                Header =
                {
                    ApiKey = apiKey
                }
            };

            var responseAsGeneric = MessageService.PublishSynchronousMessage(deleteRequest);
            // A null result is treated as the alarm service not answering. It is logged and
            // reported as an internal service error.
            var response = responseAsGeneric?.ToAlarmInstanceDeleteByInstanceIdResponse();
            if (response == null)
            {
                _traceLogger.Error(
                    "Alarm service did not respond to the rule service's request to delete some alarm instances.");
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            return response.HasError ? response.Error : null;
        }

        /// <summary>
        /// When we update a rule, we should clear any active alarm instances that were created by that rule.
        /// </summary>
        /// <returns>An error if one occurred.</returns>
        public Error ForceClearInstancesAfterRuleUpdate(
            RuleRecord oldRule,
            string apiKey)
        {
            // Matching on both rule ID and version, plus Active, picks only the still-open
            // instances of the old rule version. Instances of other versions are left alone.
            var filter = new FilterDefinition
            {
                Filters = Filters.Properties | Filters.Active,
                Properties = new Dictionary<string, string>
                {
                    [RulePropertyConstants.RuleIdPropertyKey] = oldRule.Id,
                    [RulePropertyConstants.RuleVersionPropertyKey] = oldRule.Version.ToString(CultureInfo.InvariantCulture)
                },
                Active = true
            };

            var instanceSearchResult = QueryAlarmInstances(filter, apiKey);
            if (instanceSearchResult.HasError)
            {
                return instanceSearchResult.Error;
            }

            // Several instances can share an alarm ID, so Distinct sends one Closed transition per
            // alarm. The transition is stamped with the current UTC time, not with any tag
            // timestamp.
            foreach (var alarmId in instanceSearchResult.Result.Select(t => t.AlarmId).Distinct())
            {
                var request = new AlarmInstanceCreateOrUpdateRequest(
                    new Alarms.AlarmInstanceMessages.AlarmTransition
                    {
                        OccurredAt = DateTime.UtcNow,
                        ShortText = "Forcing clear after rule update",
                        TransitionType = Alarms.AlarmInstanceMessages.AlarmTransitionType.Closed
                    },
                    alarmId,
                    "TagRuleEngine")
                {
                    Header =
                    {
                        ApiKey = apiKey
                    }
                };

                MessageService.PublishRequest(request);
            }

            // Null is returned once the close requests are published, without checking whether the
            // alarm service applied them.
            return null;
        }

        /// <summary>
        /// Takes a deletion option and returns a list of IDs of alarm instances that match the option.
        /// </summary>
        /// <param name="ruleIds">The IDs of the rules for which we want to delete instances.</param>
        /// <param name="deletionOption">The deletion option determines which instances get deleted.</param>
        /// <param name="apiKey">The user's API key.</param>
        /// <returns>The instances.</returns>
        private ResultTuple<List<string>> GetInstanceIdsToDelete(
            IEnumerable<string> ruleIds,
            DeletionOption deletionOption,
            string apiKey)
        {
            var instanceIds = new List<string>();
            foreach (var ruleId in ruleIds)
            {
                // Only the rule ID is matched, so instances from every version of the rule are
                // collected.
                var filter = new FilterDefinition
                {
                    Filters = Filters.Properties,
                    Properties = new Dictionary<string, string>
                    {
                        {RulePropertyConstants.RuleIdPropertyKey, ruleId}
                    }
                };

                // With PreserveActiveInstances the query is narrowed to inactive instances. Any
                // other option reaching here collects active and inactive instances alike.
                if (deletionOption == DeletionOption.PreserveActiveInstances)
                {
                    filter.Active = false;
                    filter.Filters |= Filters.Active;
                }

                var instanceSearchResult = QueryAlarmInstances(filter, apiKey);
                if (instanceSearchResult.HasError)
                {
                    return new ResultTuple<List<string>>(instanceSearchResult.Error);
                }

                // IDs from all rules go into one list for a single delete request, and duplicates
                // are not removed.
                instanceIds.AddRange(instanceSearchResult.Result.Select(t => t.InstanceId));
            }


            return new ResultTuple<List<string>>(instanceIds);
        }

        /// <summary>
        /// Queries alarm instances using the given filter.
        /// </summary>
        /// <param name="filter">The filter definition.</param>
        /// <param name="apiKey">The user's API key.</param>
        /// <returns>If successful, a collection of alarm instances.</returns>
        private ResultTuple<IEnumerable<AlarmInstance>> QueryAlarmInstances(
            FilterDefinition filter,
            string apiKey)
        {
            // Pages are read by moving skip forward by each page's match count until it reaches
            // the TotalCount of the latest response. For example, with TotalCount 250 and pages of
            // 100, 100 and 50, skip goes to 100, 200 and 250, and the loop stops.
            var instances = new List<AlarmInstance>();

            var skip = 0;
            int totalCount;

            do
            {
                var query = new AlarmInstanceQueryRequest(filter, null, 0, false, skip)
                {
                    Header =
                {
                    ApiKey = apiKey
                }
                };

                var responseAsGeneric = MessageService.PublishSynchronousMessage(query);
                var response = responseAsGeneric?.ToAlarmInstanceQueryResponse();

                // A failed page discards everything gathered so far and returns only the error.
                if (response == null)
                {
                    return new ResultTuple<IEnumerable<AlarmInstance>>(
                        new Error(SkylineErrorCodes.InternalServiceError));
                }

                if (response.HasError)
                {
                    return new ResultTuple<IEnumerable<AlarmInstance>>(response.Error);
                }

                instances.AddRange(response.FilterMatches);
                totalCount = response.TotalCount;
                skip += response.FilterMatches.Count;
            }
            while (skip < totalCount);

            return new ResultTuple<IEnumerable<AlarmInstance>>(instances);
        }

        /// <summary>
        /// For rule ID "r1" at version 3 and tag path "m1.cpu", this gives "r1.3.m1.cpu".
        /// </summary>
        private static string GetAlarmId(RuleRecord rule, string tagPath)
        {
            return $"{rule.Id}.{rule.Version}.{tagPath}";
        }

        /// <summary>
        /// The caller passes the template substitution dictionary here. A new session key is
        /// fetched on every call.
        /// </summary>
        private void AddSystemProperty(string minionId, Dictionary<string, string> instanceProperties)
        {
            var sessionKey = _authenticationFacade.GetSystemsReadMetadataAndReadGrainsSessionKey();
            if (!_systemAliasResolver.TryResolveSystemAlias(minionId, sessionKey, out var system))
            {
                // If the alias cannot be resolved, the raw minion ID is used as the system name.
                system = minionId;
            }

            instanceProperties["system"] = system;
        }
    }
}
