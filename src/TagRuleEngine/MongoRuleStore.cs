/*
 * Stores tag rules in a MongoDB database and handles configuring, creating, reading, querying,
 * updating, toggling, duplicating and deleting them. It also keeps one list of workspace ids for
 * which predefined rules were already created. TrySetConfiguration must succeed first, because it
 * creates the client, checks the connection, binds both collections and runs migrations, and every
 * other method uses those collection fields. Methods that take rule ids check them first and then
 * call the private GetRule, CreateRule and UpdateRule, which write through InsertRule or
 * ReplaceRule. Most MongoException and TimeoutException failures are logged and returned as Error
 * values; GetAllRules has no catch, so its exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Auth;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using NationalInstruments.Skyline.TagRuleEngine.Interfaces;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// The logger and the authentication facade are set in the constructor. The client, database
    /// and collection fields are set only by TrySetConfiguration.
    /// </summary>
    internal class MongoRuleStore : IRuleStore
    {
        private const string RuleRecordCollectionName = "rules";
        /// <summary>
        /// This collection is used twice: TestConnection probes it, and MigrationManager uses it
        /// for its data version records.
        /// </summary>
        private const string DataVersionCollectionName = "data_version";
        private const string WorkspaceIdsWithPreviouslyCreatedPredefinedRulesCollectionName = "workspace_ids_with_previously_created_predefined_rules";
        /// <summary>
        /// These three defaults are passed to MongoConnectionSettings together with the config
        /// section when the connection string is built.
        /// </summary>
        private const string DefaultMongoUser = "nitagrule";
        private const string DefaultMongoPassword = "<default-mongo-password>";
        private const string DefaultMongoDatabase = "nitagrule";
        /// <summary>
        /// Used only when a query's Take is zero or negative. For example, Take 0 becomes 10000,
        /// while a positive Take such as 20000 is passed through as it is.
        /// </summary>
        private const int MaxTakeCount = 10000;

        /// <summary>
        /// These four fields stay null until TrySetConfiguration reaches them. Any rule operation
        /// called before then has no collection to work on.
        /// </summary>
        private MongoClient _client;
        private IMongoDatabase _database;
        private IMongoCollection<RuleRecord> _ruleCollection;
        private IMongoCollection<WorkspaceIdListRecord> _workspaceIdsWithPreviouslyCreatedPredefinedRulesCollection;
        /// <summary>
        /// Kept for MigrationManager, which receives it during configuration.
        /// </summary>
        private IAuthenticationFacade _authentication;
        private readonly ITraceLogger _traceLogger;

        public MongoRuleStore(ITraceLogger traceLogger, IAuthenticationFacade authentication)
        {
            _traceLogger = traceLogger;
            _authentication = authentication;
            // The registration is global to the driver, so every Dictionary<string, string> it
            // serializes, including RuleRecord.Properties, goes through the key-encoding
            // serializer.
            BsonSerializer.RegisterSerializer(typeof(Dictionary<string, string>), new KeyEncodingDictionarySerializer<string>());
        }

        public Error TrySetConfiguration(Dictionary<string, string> tagRuleSection)
        {
            // Combines the config section with the default user, password and database into one
            // connection string.
            var settings = new MongoConnectionSettings(tagRuleSection, DefaultMongoUser, DefaultMongoPassword, DefaultMongoDatabase, _traceLogger);
            // An empty connection string stops configuration here, before any client is created.
            if (string.IsNullOrEmpty(settings.ConnectionString))
            {
                _traceLogger.Error("Invalid database configuration. Please check TagRuleEngine.json in Config directory");
                return new Error(ErrorCodes.TagRuleEngineInvalidConfiguration);
            }

            try
            {
                // Building a MongoClient does not contact the server. TestConnection runs a real
                // operation so that a wrong host or bad credentials show up here and not on the
                // first rule request.
                _client = new MongoClient(settings.ConnectionString);
                _database = _client.GetDatabase(settings.Database);
                Error connectionError = TestConnection();
                if (connectionError != null)
                {
                    return connectionError;
                }

                // The collections are bound only after the probe succeeds. If the probe fails,
                // these fields keep their earlier values, which are null on the first call.
                _ruleCollection = _database.GetCollection<RuleRecord>(RuleRecordCollectionName);
                _workspaceIdsWithPreviouslyCreatedPredefinedRulesCollection = _database.GetCollection<WorkspaceIdListRecord>(WorkspaceIdsWithPreviouslyCreatedPredefinedRulesCollectionName);
                // Migration runs to completion before success is reported, and it cannot be
                // cancelled. A MongoException or TimeoutException from the client, the probe or
                // the migration lands in the catch below.
                new MigrationManager(_database, DataVersionCollectionName, RuleRecordCollectionName, _authentication).Migrate(CancellationToken.None);
                return null;
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                // The driver's message is attached to the configuration error so the caller can
                // see the cause.
                return new Error(ErrorCodes.TagRuleEngineInvalidConfiguration, new[] { ex.Message });
            }
        }

        /// <summary>
        /// All ids are checked before anything is deleted, so one malformed id rejects the whole
        /// request. Well-formed ids that match no rule are ignored. An empty list matches nothing
        /// and returns null.
        /// </summary>
        public Error DeleteRules(TagRuleEngineDeleteRulesRequest request)
        {
            Error validationError = ValidateIds(request.Ids);
            if (validationError != null)
            {
                return validationError;
            }

            try
            {
                _ruleCollection.DeleteMany(Builders<RuleRecord>.Filter.In(o => o.Id, request.Ids));
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                _traceLogger.Error(string.Format("Mongo exception occurred while deleting rules: {0}", ex));
                return new Error(ErrorCodes.TagRuleEngineDatabaseError);
            }

            return null;
        }

        /// <summary>
        /// The result is a lazy stream over the driver cursor. Query errors surface while the
        /// caller enumerates it and are not turned into Error values.
        /// </summary>
        public IEnumerable<RuleRecord> GetAllRules()
        {
            return _ruleCollection.Find(Builders<RuleRecord>.Filter.Empty).ToEnumerable();
        }

        /// <summary>
        /// The rule in the request must not carry an Id; the private CreateRule rejects one.
        /// </summary>
        public ResultTuple<RuleRecord> CreateRule(TagRuleEngineCreateRuleRequest request)
        {
            return CreateRule(request.Rule);
        }

        /// <summary>
        /// The id is checked here and checked again in GetRule during the private UpdateRule.
        /// </summary>
        public ResultTuple<RuleRecord> UpdateRule(TagRuleEngineUpdateRuleRequest request)
        {
            Error validationError = ValidateId(request.Id);
            if (validationError != null)
            {
                return new ResultTuple<RuleRecord>(validationError);
            }

            // Every field is forwarded, but only the fields whose flag is set in request.Updates
            // are applied.
            return UpdateRule(
                request.Id,
                request.Updates,
                request.SearchPath,
                request.Condition,
                request.Conditions,
                request.NotificationStrategyIds,
                request.Disabled,
                request.DisplayName,
                request.Description,
                request.AlarmInstanceDisplayNameTemplate,
                request.AlarmInstanceDescriptionTemplate,
                request.Keywords,
                request.Properties);
        }

        /// <summary>
        /// The out lists are created before validation, so callers receive non-null lists even when
        /// an error is returned.
        /// </summary>
        public Error ToggleRules(TagRuleEngineToggleRulesRequest request, out List<RuleRecord> modifiedRules, out List<string> toggled, out List<string> notFound)
        {
            modifiedRules = new List<RuleRecord>();
            toggled = new List<string>();
            notFound = new List<string>();

            Error validationError = ValidateIds(request.Ids);
            if (validationError != null)
            {
                return validationError;
            }

            // Each id is read, changed and replaced on its own. If a later id hits a database
            // error, the rules toggled before it stay changed and stay listed in toggled and
            // modifiedRules.
            foreach (string id in request.Ids)
            {
                ResultTuple<RuleRecord> result = UpdateRule(
                    id,
                    Updates.Disabled,
                    searchPath: null,
                    condition: null,
                    conditions: null,
                    notificationStrategyIds: null,
                    disabled: request.Disabled,
                    displayName: null,
                    description: null,
                    alarmInstanceDisplayNameTemplate: null,
                    alarmInstanceDescriptionTemplate: null,
                    keywords: null,
                    properties: null);

                if (result.HasError)
                {
                    // A missing rule or an invalid id does not fail the request; the id is added
                    // to notFound. Any other error, such as a database failure, stops the loop and
                    // is returned.
                    if (result.Error.Code == ErrorCodes.TagRuleEngineRuleNotFound || result.Error.Code == ErrorCodes.TagRuleEngineInvalidId)
                    {
                        notFound.Add(id);
                        continue;
                    }

                    return result.Error;
                }

                modifiedRules.Add(result.Result);
                toggled.Add(id);
            }

            return null;
        }

        public ResultTuple<RuleRecord> GetRule(TagRuleEngineGetRuleRequest request)
        {
            return GetRule(request.Id);
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Seems like a false positive; the warning is generated because we're using cursor.ToEnumerable() in a foreach loop.")]
        public ResultTuple<IEnumerable<RuleRecord>> QueryRules(TagRuleEngineQueryRulesRequest request, IEnumerable<ResourceId> allowedResources, out int totalCount)
        {
            // The empty filter matches every rule, and each set flag adds one more AND condition.
            FilterDefinition<RuleRecord> filter = Builders<RuleRecord>.Filter.Empty;
            Filters filters = request.Filter.Filters;

            if (filters.HasFlag(Filters.DisplayName))
            {
                // Uppercasing both sides makes the substring match ignore case. For example,
                // "pump" matches a display name of "Main PUMP 2".
                filter &= Builders<RuleRecord>.Filter.Where(o => o.DisplayName.ToUpperInvariant().Contains(request.Filter.DisplayName.ToUpperInvariant()));
            }

            if (filters.HasFlag(Filters.Description))
            {
                filter &= Builders<RuleRecord>.Filter.Where(o => o.Description.ToUpperInvariant().Contains(request.Filter.Description.ToUpperInvariant()));
            }

            if (filters.HasFlag(Filters.KeywordsMatch))
            {
                // The rule's keywords must include every requested keyword, and extra keywords are
                // allowed. A request for [a, b] matches a rule with [a, b, c] but not one with
                // [a].
                filter &= Builders<RuleRecord>.Filter.All(o => o.Keywords, request.Filter.Keywords);
            }

            if (filters.HasFlag(Filters.PropertiesMatch))
            {
                // Each property pair adds its own condition, so a rule matches only if it has
                // every requested key with exactly that value.
                foreach (KeyValuePair<string, string> kvp in request.Filter.Properties)
                {
                    filter &= Builders<RuleRecord>.Filter.Where(o => o.Properties.ContainsKey(kvp.Key) && o.Properties[kvp.Key] == kvp.Value);
                }
            }

            if (filters.HasFlag(Filters.Workspaces))
            {
                // Keeps rules whose Workspace is one of the requested workspaces.
                filter &= Builders<RuleRecord>.Filter.Where(o => request.Filter.Workspaces.Contains(o.Workspace));
            }

            // The permission filter is applied after the user's filters, so a rule must pass both.
            filter = AddWorkspaceFilter(filter, allowedResources);

            try
            {
                // Normalizes paging values. For example, Take -1 with Skip -5 becomes take 10000
                // and skip 0.
                int take = request.Take <= 0 ? MaxTakeCount : request.Take;
                int skip = Math.Max(request.Skip, 0);

                // Search path matching cannot be written as a Mongo filter here. Every rule that
                // passes the other filters is streamed and tested in memory, and skip and take are
                // applied by counting matches.
                if (filters.HasFlag(Filters.SearchPathMatch))
                {
                    totalCount = 0;
                    var matchingRules = new List<RuleRecord>(take);
                    foreach (RuleRecord rule in _ruleCollection.Find(filter).ToEnumerable())
                    {
                        bool isMatch;
                        // The comparison depends on which side has a "*" wildcard, giving four
                        // cases.
                        if (request.Filter.TagPath.Contains("*") && rule.SearchPath.Contains("*"))
                        {
                            // When both sides are patterns, they match if the two patterns can
                            // match a common path.
                            isMatch = TagPathUtilities.Intersects(request.Filter.TagPath, rule.SearchPath);
                        }
                        else if (request.Filter.TagPath.Contains("*") && !rule.SearchPath.Contains("*"))
                        {
                            // The query pattern is tested against the rule's literal path.
                            isMatch = RegexUtility.IsWildcardQueryMatch(request.Filter.TagPath, rule.SearchPath);
                        }
                        else if (!request.Filter.TagPath.Contains("*") && rule.SearchPath.Contains("*"))
                        {
                            // The rule's pattern is tested against the literal tag path from the
                            // query.
                            isMatch = RegexUtility.IsWildcardQueryMatch(rule.SearchPath, request.Filter.TagPath);
                        }
                        else
                        {
                            // With no wildcard on either side, the paths must be equal in a
                            // case-sensitive, ordinal comparison.
                            isMatch = rule.SearchPath.Equals(request.Filter.TagPath, StringComparison.Ordinal);
                        }

                        if (isMatch)
                        {
                            // Before it is incremented, totalCount is the zero-based index of this
                            // match. With skip 2 and take 3, matches 0 and 1 are skipped, matches
                            // 2 to 4 are kept, and any later matches are only counted.
                            if (totalCount >= skip && matchingRules.Count < take)
                            {
                                matchingRules.Add(rule);
                            }

                            totalCount++;
                        }
                    }

                    // The list holds at most take rules, while totalCount holds every match.
                    return new ResultTuple<IEnumerable<RuleRecord>>(matchingRules);
                }

                // The count ignores skip and take, so it gives the total for paging. The page
                // itself comes from a second query.
                totalCount = (int)_ruleCollection.Find(filter).CountDocuments();
                return new ResultTuple<IEnumerable<RuleRecord>>(_ruleCollection.Find(filter).Skip(skip).Limit(take).ToList());
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                // totalCount is an out parameter, so it must be set on the error path as well.
                _traceLogger.Error(string.Format("Mongo exception occurred while querying rules: {0}", ex));
                totalCount = 0;
                return new ResultTuple<IEnumerable<RuleRecord>>(new Error(ErrorCodes.TagRuleEngineDatabaseError));
            }
        }

        /// <summary>
        /// Each id is handled on its own. A failure is stored under that id, and the remaining ids
        /// are still processed.
        /// </summary>
        public IDictionary<string, ResultTuple<RuleRecord>> DuplicateRules(IEnumerable<string> ruleIds, string workspace)
        {
            var results = new Dictionary<string, ResultTuple<RuleRecord>>();
            foreach (string ruleId in ruleIds)
            {
                ResultTuple<RuleRecord> existing = GetRule(ruleId);
                if (existing.HasError)
                {
                    results.Add(ruleId, new ResultTuple<RuleRecord>(existing.Error));
                    continue;
                }

                // The copy starts from the stored record with Id cleared, because CreateRule
                // rejects a rule that already has an Id.
                Rule rule = existing.Result.ToRule();
                rule.Id = null;
                string originalWorkspace = rule.Workspace;
                rule.Workspace = workspace;

                // When the copy goes to a different workspace, the notification strategy ids are
                // cleared on the rule and on every condition. A copy in the same workspace keeps
                // them.
                if (originalWorkspace != workspace)
                {
                    rule.NotificationStrategyIds = new List<string>();
                    if (rule.Conditions != null)
                    {
                        foreach (Condition condition in rule.Conditions)
                        {
                            condition.NotificationStrategyIds = new List<string>();
                        }
                    }
                }

                // A rule with a non-empty Conditions list loses its single Condition and its
                // rule-level strategy ids. UpdateRule does the same when Conditions are set.
                if (rule.Conditions?.Any() ?? false)
                {
                    rule.Condition = null;
                    rule.NotificationStrategyIds = new List<string>();
                }

                // CreateRule validates the copy and inserts it, and its result, a new record or an
                // error, is stored under the source id.
                results.Add(ruleId, CreateRule(rule));
            }

            return results;
        }

        /// <summary>
        /// Only the first document in the collection is read. If there is no document, or its list
        /// is null, the result is an empty list.
        /// </summary>
        public ResultTuple<List<string>> GetWorkspaceIdsWithPreviouslyCreatedPredefinedRules()
        {
            List<string> workspaceIds;
            try
            {
                WorkspaceIdListRecord record = _workspaceIdsWithPreviouslyCreatedPredefinedRulesCollection
                    .Find(Builders<WorkspaceIdListRecord>.Filter.Empty)
                    .FirstOrDefault();
                // ToList gives the caller its own list, separate from the record's.
                workspaceIds = record?.WorkspaceIds?.ToList() ?? new List<string>();
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                _traceLogger.Error(string.Format("Error while trying get the predefined rules created for workspace IDs from the database: {0}", ex));
                return new ResultTuple<List<string>>(new Error(ErrorCodes.TagRuleEngineDatabaseError));
            }

            return new ResultTuple<List<string>>(workspaceIds);
        }

        public Error AddWorkspaceIdsWithPreviouslyCreatedPredefinedRules(IEnumerable<string> workspaceIds)
        {
            // Empty input returns at once, without touching the database.
            if (!workspaceIds.Any())
            {
                return null;
            }

            try
            {
                // The empty filter with upsert keeps one document. The first call creates it, and
                // later calls add to it. AddToSetEach skips ids already stored, so adding [w1, w2]
                // to [w1] gives [w1, w2].
                FilterDefinition<WorkspaceIdListRecord> filter = Builders<WorkspaceIdListRecord>.Filter.Empty;
                UpdateDefinition<WorkspaceIdListRecord> update = Builders<WorkspaceIdListRecord>.Update.AddToSetEach(r => r.WorkspaceIds, workspaceIds);
                var options = new UpdateOptions { IsUpsert = true };
                _workspaceIdsWithPreviouslyCreatedPredefinedRulesCollection.UpdateOne(filter, update, options);
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                _traceLogger.Error(string.Format("Error while trying to insert a predefined rules created for workspace ID into the database: {0}", ex));
                return new Error(ErrorCodes.TagRuleEngineDatabaseError);
            }

            return null;
        }

        /// <summary>
        /// Only TimeoutException is caught here. A MongoException from the probe passes to
        /// TrySetConfiguration, which attaches its message to the error.
        /// </summary>
        private Error TestConnection()
        {
            try
            {
                _database.TestConnection(DataVersionCollectionName);
            }
            catch (TimeoutException ex)
            {
                _traceLogger.Error("Unable to authenticate connection to Mongo database. Please check TagRuleEngine.json in the Config directory: {0}.", new object[] { ex.Message });
                return new Error(ErrorCodes.TagRuleEngineInvalidConfiguration);
            }

            return null;
        }

        /// <summary>
        /// Sets UpdatedAt on the record passed in before inserting it, so the caller's record
        /// carries the stored timestamp.
        /// </summary>
        private Error InsertRule(RuleRecord rule)
        {
            try
            {
                rule.UpdatedAt = DateTime.UtcNow;
                _ruleCollection.InsertOne(rule);
                return null;
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                _traceLogger.Error(string.Format("Error while trying to insert a rule into the database: {0}", ex));
                return new Error(ErrorCodes.TagRuleEngineDatabaseError);
            }
        }

        /// <summary>
        /// Reads the stored record, applies each field whose flag is set, validates the full record
        /// and replaces it. If any check fails, nothing is written.
        /// </summary>
        private ResultTuple<RuleRecord> UpdateRule(
            string id,
            Updates updates,
            string searchPath,
            Condition condition,
            List<Condition> conditions,
            List<string> notificationStrategyIds,
            bool disabled,
            string displayName,
            string description,
            string alarmInstanceDisplayNameTemplate,
            string alarmInstanceDescriptionTemplate,
            List<string> keywords,
            Dictionary<string, string> properties)
        {
            ResultTuple<RuleRecord> existing = GetRule(id);
            if (existing.HasError)
            {
                return new ResultTuple<RuleRecord>(existing.Error);
            }

            RuleRecord rule = existing.Result;

            if (updates.HasFlag(Updates.SearchPath))
            {
                rule.SearchPath = searchPath;
                // Version goes up whenever the SearchPath flag is set, even if the new path equals
                // the old one.
                rule.Version++;
            }

            if (updates.HasFlag(Updates.Conditions))
            {
                try
                {
                    // Conditions are built with the rule's stored TagDataType. A SkylineException
                    // from building a record is caught below and returned as its error.
                    List<ConditionRecord> conditionRecords = conditions.Select(c => new ConditionRecord(c, rule.TagDataType)).ToList();
                    foreach (ConditionRecord conditionRecord in conditionRecords)
                    {
                        Error conditionError = conditionRecord.Validate();
                        if (conditionError != null)
                        {
                            return new ResultTuple<RuleRecord>(conditionError);
                        }
                    }

                    // Setting Conditions clears the single Condition and the rule-level strategy
                    // ids. The Condition and NotificationStrategyIds flags are applied after this,
                    // so a request that sets Conditions and Condition together ends with both set.
                    rule.Conditions = conditionRecords;
                    rule.Condition = null;
                    rule.NotificationStrategyIds = null;
                }
                catch (SkylineException ex)
                {
                    return new ResultTuple<RuleRecord>(ex.Error);
                }
            }

            if (updates.HasFlag(Updates.Condition))
            {
                try
                {
                    // A null condition with the Condition flag set removes the rule's single
                    // condition.
                    if (condition == null)
                    {
                        rule.Condition = null;
                    }
                    else
                    {
                        var conditionRecord = new ConditionRecord(condition, rule.TagDataType);
                        Error conditionError = conditionRecord.Validate();
                        if (conditionError != null)
                        {
                            return new ResultTuple<RuleRecord>(conditionError);
                        }

                        rule.Condition = conditionRecord;
                    }
                }
                catch (SkylineException ex)
                {
                    return new ResultTuple<RuleRecord>(ex.Error);
                }
            }

            if (updates.HasFlag(Updates.NotificationStrategyIds))
            {
                rule.NotificationStrategyIds = notificationStrategyIds;
            }

            if (updates.HasFlag(Updates.Disabled))
            {
                rule.Disabled = disabled;
            }

            if (updates.HasFlag(Updates.DisplayName))
            {
                rule.DisplayName = displayName;
            }

            if (updates.HasFlag(Updates.Description))
            {
                rule.Description = description;
            }

            if (updates.HasFlag(Updates.AlarmInstanceDisplayNameTemplate))
            {
                rule.AlarmInstanceDisplayNameTemplate = alarmInstanceDisplayNameTemplate;
            }

            if (updates.HasFlag(Updates.AlarmInstanceDescriptionTemplate))
            {
                rule.AlarmInstanceDescriptionTemplate = alarmInstanceDescriptionTemplate;
            }

            if (updates.HasFlag(Updates.Keywords))
            {
                rule.Keywords = keywords;
            }

            if (updates.HasFlag(Updates.Properties))
            {
                rule.Properties = properties;
            }

            // The whole record is validated after all edits, so rules that span several fields are
            // checked on the final state.
            Error validationError = rule.Validate();
            if (validationError != null)
            {
                return new ResultTuple<RuleRecord>(validationError);
            }

            Error replaceError = ReplaceRule(rule);
            if (replaceError != null)
            {
                return new ResultTuple<RuleRecord>(replaceError);
            }

            return new ResultTuple<RuleRecord>(rule);
        }

        /// <summary>
        /// Stamps UpdatedAt and replaces the stored document that has the same Id.
        /// </summary>
        private Error ReplaceRule(RuleRecord rule)
        {
            try
            {
                rule.UpdatedAt = DateTime.UtcNow;
                FilterDefinition<RuleRecord> filter = Builders<RuleRecord>.Filter.Eq(o => o.Id, rule.Id);
                _ruleCollection.ReplaceOne(filter, rule);
                return null;
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                _traceLogger.Error(string.Format("Error while trying to replace a rule in the database: {0}", ex));
                return new Error(ErrorCodes.TagRuleEngineDatabaseError);
            }
        }

        /// <summary>
        /// Checks the id format first. A well-formed id with no matching document returns
        /// RuleNotFound with the id attached.
        /// </summary>
        private ResultTuple<RuleRecord> GetRule(string id)
        {
            Error validationError = ValidateId(id);
            if (validationError != null)
            {
                return new ResultTuple<RuleRecord>(validationError);
            }

            try
            {
                RuleRecord rule = _ruleCollection.Find(Builders<RuleRecord>.Filter.Eq(o => o.Id, id)).FirstOrDefault();
                if (rule == null)
                {
                    return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineRuleNotFound, new[] { id }));
                }

                return new ResultTuple<RuleRecord>(rule);
            }
            catch (Exception ex) when (ex is MongoException || ex is TimeoutException)
            {
                _traceLogger.Error(string.Format("Error while trying to get a rule out of the database: {0}", ex));
                return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineDatabaseError));
            }
        }

        /// <summary>
        /// A null or empty id gives EmptyId. Any other value must parse as an ObjectId, which is 24
        /// hex characters, so "abc" gives InvalidId.
        /// </summary>
        private static Error ValidateId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return new Error(ErrorCodes.TagRuleEngineEmptyId);
            }

            ObjectId objectId;
            if (!ObjectId.TryParse(id, out objectId))
            {
                return new Error(ErrorCodes.TagRuleEngineInvalidId, new[] { id });
            }

            return null;
        }

        /// <summary>
        /// Returns the first error found and does not check the ids after it.
        /// </summary>
        private static Error ValidateIds(IEnumerable<string> ids)
        {
            foreach (string id in ids)
            {
                Error validationError = ValidateId(id);
                if (validationError != null)
                {
                    return validationError;
                }
            }

            return null;
        }

        /// <summary>
        /// A null rule gives MissingRule, and a rule with an Id gives RuleIdIsReserved. A
        /// SkylineException from building the record is returned as its error.
        /// </summary>
        private ResultTuple<RuleRecord> CreateRule(Rule rule)
        {
            if (rule == null)
            {
                return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineMissingRule));
            }

            if (!string.IsNullOrEmpty(rule.Id))
            {
                return new ResultTuple<RuleRecord>(new Error(ErrorCodes.TagRuleEngineRuleIdIsReserved));
            }

            try
            {
                var record = new RuleRecord(rule);
                Error validationError = record.Validate();
                if (validationError != null)
                {
                    return new ResultTuple<RuleRecord>(validationError);
                }

                Error insertError = InsertRule(record);
                if (insertError != null)
                {
                    return new ResultTuple<RuleRecord>(insertError);
                }

                return new ResultTuple<RuleRecord>(record);
            }
            catch (SkylineException ex)
            {
                return new ResultTuple<RuleRecord>(ex.Error);
            }
        }

        /// <summary>
        /// A null list of allowed resources means no restriction. Otherwise the filter is joined
        /// with a condition on Workspace built by PolicyEvaluator from the allowed resources.
        /// </summary>
        private static FilterDefinition<RuleRecord> AddWorkspaceFilter(FilterDefinition<RuleRecord> filter, IEnumerable<ResourceId> allowedResources)
        {
            if (allowedResources == null)
            {
                return filter;
            }

            return filter & (FilterDefinition<RuleRecord>)PolicyEvaluator.ToLambda<RuleRecord>(t => t.Workspace, allowedResources);
        }
    }
}
