/*
 * Creates predefined notification strategies and tag rules from JSON files in a configured
 * directory, either during construction or once after a one-shot timer delay. Each load first
 * lists the notification strategies, address groups and message templates that already carry a
 * predefined notification ID, and caches them so that nothing already present is created again.
 * Each rule file is then processed once for every workspace; a file that fully succeeds is
 * rewritten with its Persisted flag set. Later loads revisit persisted files only for workspaces
 * that the rule manager has not yet recorded as having received predefined rules. The in-memory
 * caches are shared by every helper method and are rebuilt at the start of each load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security;
using System.Timers;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.NotificationMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NationalInstruments.Skyline.MessageBus.Auth;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// Represents a class that handles fetching and loading Predefined Rules and their dependencies.
    /// The predefined rule load uses the Rule manager and Skyline Messaging directly to create/query rules/notification strategies.
    /// </summary>
    public class PredefinedRuleLoader : IDisposable
    {
        /// <summary>
        /// Logged with the missing directory path appended when the rule directory is absent, which
        /// ends the load without error.
        /// </summary>
        internal const string MissingRuleFolderInfo = "Skipping load predefined rules, directory does not exist";
        private readonly IAmqpServiceCommunicator _amqpServiceCommunicator;
        private readonly IRuleManager _ruleManager;
        private readonly ITraceLogger _traceLogger;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Created only when the constructor's delay is non-zero; stays null otherwise, so disposal
        /// must tolerate a null timer.
        /// </summary>
        private readonly Timer _predefinedRuleCreationTimer;
        private readonly string _predefinedRuleDirectoryPath;
        private readonly TracePoint _predefinedRulesInfoTracepoint;
        private readonly IAuthenticationFacade _authentication;
        private readonly JsonSerializerSettings _jsonSerializerSettings;
        /// <summary>
        /// Maps a predefined notification ID to the address group that carries it, so files reuse a
        /// group instead of creating a duplicate.
        /// </summary>
        private readonly Dictionary<string, AddressGroup> _existingPredefinedAddressGroups;
        private readonly Dictionary<string, MessageTemplate> _existingPredefinedMessageTemplates;
        /// <summary>
        /// Maps a predefined notification ID to the ID of the notification strategy carrying it.
        /// Its values also act as the allow-list of strategy IDs a rule may keep from its own file.
        /// </summary>
        private readonly Dictionary<string, string> _existingPredefinedNotificationStrategies;
        /// <summary>
        /// Pairs of workspace ID and predefined rule ID known to exist already; a rule is created
        /// in a workspace only when its pair is absent.
        /// </summary>
        private readonly HashSet<(string WorkspaceId, string RuleId)> _existingPredefinedRules;
        /// <summary>
        /// Guards Dispose so the timer is disposed at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Constructor to instantiate Predefined rule loader.
        /// </summary>
        /// <param name="amqpServiceCommunicator">Skyline messaging AMQP communicator.</param>
        /// <param name="ruleManager">Application's rule manager instance to perform actions.</param>
        /// <param name="traceLogger">Trace logger instance to send log messages to.</param>
        /// <param name="authentication">Authentication facade to fetch API key to process authenticated requests.</param>
        /// <param name="fileSystem">File system handle to interact with filesystem.</param>
        /// <param name="ruleLoadingDelay">Delay in seconds to load predefined rules after application initialization.</param>
        /// <param name="allWorkspaces">All workspaces in the system.</param>
        /// <param name="predefinedRuleDirectoryPath">Directory to load the predefined rules from.</param>
        public PredefinedRuleLoader(IAmqpServiceCommunicator amqpServiceCommunicator, IRuleManager ruleManager,
            ITraceLogger traceLogger, IAuthenticationFacade authentication, IFileSystem fileSystem, int ruleLoadingDelay, IEnumerable<AuthWorkspace> allWorkspaces, string predefinedRuleDirectoryPath)
        {
            _amqpServiceCommunicator = amqpServiceCommunicator;
            _ruleManager = ruleManager;
            _traceLogger = traceLogger;
            _authentication = authentication;
            _fileSystem = fileSystem;
            // Informational messages about skipped, persisted or missing rule files go to this
            // tracepoint; errors go through Error instead.
            _predefinedRulesInfoTracepoint = _traceLogger.MakeTracePoint("PredefinedRulesInfo");
            _predefinedRuleDirectoryPath = predefinedRuleDirectoryPath;

            // Used both to read each rule file and to write it back, so the rewritten file keeps
            // the same property naming and converters. Indented formatting keeps it readable, and
            // Include writes default-valued properties instead of dropping them.
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new SkylineCamelCasePropertyNamesContractResolver(),
                Converters = Serialization.DefaultConverters,
                DefaultValueHandling = DefaultValueHandling.Include,
                Formatting = Formatting.Indented
            };

            // The caches start empty and are cleared and refilled at the start of every load, so
            // they reflect only what the notification service and rule manager reported for that
            // load.
            _existingPredefinedAddressGroups = new Dictionary<string, AddressGroup>();
            _existingPredefinedMessageTemplates = new Dictionary<string, MessageTemplate>();
            _existingPredefinedNotificationStrategies = new Dictionary<string, string>();
            _existingPredefinedRules = new HashSet<(string WorkspaceId, string RuleId)>();

            // A zero delay loads synchronously inside the constructor, so any exception not caught
            // by the load reaches the caller of the constructor.
            if (ruleLoadingDelay == 0)
            {
                LoadPredefinedRules(allWorkspaces);
            }
            else
            {
                // One-shot timer: AutoReset false makes it fire once after the delay. For example,
                // 30 seconds becomes an interval of 30000 ms. A negative delay gives a
                // non-positive interval, which the Timer constructor rejects with an exception.
                _predefinedRuleCreationTimer = new Timer(TimeSpan.FromSeconds(ruleLoadingDelay).TotalMilliseconds)
                {
                    AutoReset = false
                };
                // The workspace sequence passed to the constructor is captured here and enumerated
                // only when the timer fires.
                _predefinedRuleCreationTimer.Elapsed +=
                    (s, e) => PredefinedRuleCreationTimerElapsed(allWorkspaces);
                _predefinedRuleCreationTimer.Start();
            }
        }

        /// <summary>
        /// Exposes the tracepoint that informational load messages are logged to.
        /// </summary>
        internal TracePoint InfoTracePoint => _predefinedRulesInfoTracepoint;

        /// <summary>
        /// Loads predefined rules if:
        /// 1. They are not already persisted in the system
        /// 2. New workspaces are found in the system.
        /// </summary>
        /// <param name="allWorkspaces">All workspaces in the system.</param>
        public void LoadPredefinedRules(IEnumerable<AuthWorkspace> allWorkspaces)
        {
            // Clear the existing in-memory lists which are used to track predefined rules and notification strategies which already exist.
            _existingPredefinedAddressGroups.Clear();
            _existingPredefinedMessageTemplates.Clear();
            _existingPredefinedNotificationStrategies.Clear();
            _existingPredefinedRules.Clear();

            // One session key is fetched per load and reused for every notification service
            // request made during that load.
            var apiKey = _authentication.GetNotificationSessionKey();
            // The three notification caches must be filled before any file is processed. If any
            // listing fails, the load stops and no file is read or rewritten.
            var error = PopulateExistingPredefinedNotificationDictionaries(apiKey);
            if (error is not null)
            {
                return;
            }

            // Workspaces with predefined rules that have previously been created.
            var workspacesResponse = _ruleManager.GetWorkspaceIdsWithPreviouslyCreatedPredefinedRules();
            // Without this list it is impossible to tell which workspaces are new, so the load
            // stops here.
            if (workspacesResponse.HasError)
            {
                _traceLogger.Error("Error getting workspace IDs with previously created predefined rules");
                return;
            }

            // Materialised once because the workspace sequence is enumerated again below and
            // passed to rule creation for every unpersisted file.
            var allWorkspaceIds = allWorkspaces.Select(ws => ws.Id).ToList();
            var workspaceIdsWithPredefinedRules = workspacesResponse.Result;
            // Workspaces not yet recorded as having predefined rules. For example, all [A, B, C]
            // minus recorded [A, B] gives [C], and only C receives rules from already persisted
            // files.
            var newWorkspaces = allWorkspaceIds.Except(workspaceIdsWithPredefinedRules).ToList();
            var defaultWorkspace = allWorkspaces.FirstOrDefault(ws => ws.IsDefault);

            // The caches are already filled at this point, but the set of workspaces with
            // predefined rules is not updated when the directory is missing.
            if (!_fileSystem.Directory.Exists(_predefinedRuleDirectoryPath))
            {
                _traceLogger.Log(_predefinedRulesInfoTracepoint, $"{MissingRuleFolderInfo}: {_predefinedRuleDirectoryPath}");
                return;
            }

            // Every file directly in the directory is read as a rule file, whatever its extension.
            // Subdirectories are not searched.
            var existingRuleFiles = _fileSystem.Directory.GetFiles(_predefinedRuleDirectoryPath);
            var newWorkspacesCovered = true;
            foreach (var ruleFile in existingRuleFiles)
            {
                try
                {
                    var jsonFileContent = _fileSystem.File.ReadAllText(ruleFile);
                    // Deserialization returns null for content with no JSON value, which is logged
                    // and skipped without marking the file.
                    var predefinedRuleFile = JsonConvert.DeserializeObject<PredefinedRuleFile>(jsonFileContent, _jsonSerializerSettings);
                    if (predefinedRuleFile == null)
                    {
                        _traceLogger.Error($"Empty rule file at {ruleFile}. The file was skipped.");
                        continue;
                    }

                    // A persisted file was already applied to every workspace known at that time.
                    // It needs processing again only for workspaces added since then.
                    if (predefinedRuleFile.Persisted)
                    {
                        if (newWorkspaces.Any())
                        {
                            // Any failed persisted file clears the flag for the whole load, so the
                            // new workspaces are not recorded and are tried again on the next
                            // load.
                            newWorkspacesCovered &= CreatePredefinedNotificationStrategiesAndRules(predefinedRuleFile, ruleFile, newWorkspaces, apiKey);
                        }
                        else
                        {
                            _traceLogger.Log(_predefinedRulesInfoTracepoint, $"Skipping the rule file at {ruleFile}, as it was already persisted.");
                        }

                        continue;
                    }

                    // An unpersisted file is applied to every workspace. Rules that already exist
                    // in a workspace are skipped during creation, so reapplying a partly applied
                    // file does not duplicate them.
                    if (!CreatePredefinedNotificationStrategiesAndRules(predefinedRuleFile, ruleFile, allWorkspaceIds, apiKey))
                    {
                        // The file stays unpersisted, so the next load retries it in all
                        // workspaces.
                        continue;
                    }

                    // The file is parsed again from its original text because rule creation
                    // changed the first copy. It replaced embedded address groups and templates
                    // with IDs, and it rewrote rule strategy IDs. Writing that copy back would
                    // lose the original definitions.
                    var predefinedRuleFileToPersist = JsonConvert.DeserializeObject<PredefinedRuleFile>(jsonFileContent,
                        _jsonSerializerSettings);
                    predefinedRuleFileToPersist.Persisted = true;
                    // Marking the file persisted limits later loads to new workspaces for this
                    // file.
                    _fileSystem.File.WriteAllText(ruleFile, JsonConvert.SerializeObject(predefinedRuleFileToPersist, _jsonSerializerSettings));
                    _traceLogger.Log(_predefinedRulesInfoTracepoint, $"Persisted the rule file at {ruleFile}.");
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException or JsonException)
                {
                    // Only I/O, access, security and JSON failures are caught here, so one bad
                    // file does not stop the rest. Other exceptions leave the load.
                    _traceLogger.Error($"Exception while trying to load preconfigured rules: {ex}");
                }
            }

            // This runs after every file has been tried. When a persisted file failed for the new
            // workspaces, they are not recorded as covered, so the next load tries them again.
            if (newWorkspacesCovered)
            {
                _ruleManager.AddWorkspaceIdsWithPreviouslyCreatedPredefinedRules(newWorkspaces);
            }
        }

        /// <summary>
        /// Runs on the timer's thread, where an exception has no caller to reach.
        /// </summary>
        private void PredefinedRuleCreationTimerElapsed(IEnumerable<AuthWorkspace> allWorkspaces)
        {
            // An uncaught exception can lead to process crash.
            try
            {
                LoadPredefinedRules(allWorkspaces);
            }
            catch (Exception e)
            {
                _traceLogger.Error($"Exception while trying to load preconfigured rules: {e}");
            }
        }

        /// <summary>
        /// Lists strategies, then address groups, then message templates, stopping at the first
        /// failure and returning its error. The caller abandons the load on any error, so partly
        /// filled caches are never used.
        /// </summary>
        private Error PopulateExistingPredefinedNotificationDictionaries(string apiKey)
        {
            var error = GetExistingPredefinedNotificationStrategies(apiKey);
            if (error is not null)
            {
                return error;
            }

            error = GetExistingPredefinedAddressGroups(apiKey);
            if (error is not null)
            {
                return error;
            }

            error = GetExistingPredefinedMessageTemplates(apiKey);
            return error;
        }

        /// <summary>
        /// Strategy failures are only logged, and the rules are still created with whatever
        /// strategy IDs were resolved. Only a rule failure makes the file count as failed.
        /// </summary>
        private bool CreatePredefinedNotificationStrategiesAndRules(PredefinedRuleFile ruleFile, string filePath,
            IEnumerable<string> workspaceIds, string apiKey)
        {
            // Failed strategies are left out of the returned IDs, so rules are attached only to
            // strategies that exist.
            var notificationStrategyIds = CreatePredefinedNotificationStrategies(ruleFile.NotificationStrategies, apiKey, out var notificationErrors);
            if (notificationErrors.Any())
            {
                _traceLogger.Error($"An error occurred while creating the notification strategies described in the rule file at {filePath}. The notification strategies were skipped.");
            }
            // Returning false tells the caller not to persist the file, or not to record new
            // workspaces as covered.
            if (CreateRules(ruleFile.Rules, notificationStrategyIds, workspaceIds) is not null)
            {
                _traceLogger.Error($"An error occurred while creating the rules described in the rule file at {filePath}. The file was skipped.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Processes every strategy even after a failure. Resolved IDs go to the returned list and
        /// errors to the out list, so an empty error list means every strategy was resolved.
        /// </summary>
        private List<string> CreatePredefinedNotificationStrategies(IEnumerable<NotificationStrategy> notificationStrategies, string apiKey, out List<Error> errors)
        {
            var notificationStrategyIds = new List<string>();
            errors = new List<Error>();
            foreach (var notificationStrategy in notificationStrategies)
            {
                var response = CreateNotificationStrategy(notificationStrategy, apiKey);
                if (response.HasError)
                {
                    errors.Add(response.Error);
                }
                else
                {
                    notificationStrategyIds.Add(response.Result);
                }
            }

            return notificationStrategyIds;
        }

        /// <summary>
        /// Resolves a strategy to its service ID: it reuses a cached strategy with the same
        /// predefined notification ID, or creates its address groups, message templates and then
        /// the strategy itself.
        /// </summary>
        private ResultTuple<string> CreateNotificationStrategy(NotificationStrategy notificationStrategy, string apiKey)
        {
            var predefinedNotificationId = GetPredefinedNotificationId(notificationStrategy.Properties);
            if (string.IsNullOrEmpty(predefinedNotificationId))
            {
                // A notification strategy without a predefined notification ID is not compatible with this predefined rule loader.
                // The loader uses the predefined notification IDs to track which notification strategies exist in Skyline when they are created.
                _traceLogger.Error($"The notification strategy with name {notificationStrategy.DisplayName} was missing a predefinedNotificationId.");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            // Reuse takes priority, so nested address groups and templates are not examined for a
            // strategy that already exists.
            if (_existingPredefinedNotificationStrategies.TryGetValue(predefinedNotificationId, out var existingId))
            {
                // This notification strategy already exists
                return new ResultTuple<string>(existingId);
            }

            // An error in any configuration aborts the strategy before it is created. Address
            // groups or templates created for earlier configurations stay in the service and in
            // the caches.
            foreach (var notificationConfiguration in notificationStrategy.NotificationConfigurations)
            {
                var addressGroupIdResponse = CreateAddressGroup(notificationConfiguration, apiKey);
                if (addressGroupIdResponse.HasError)
                {
                    return new ResultTuple<string>(addressGroupIdResponse.Error);
                }
                // The embedded object is replaced by its ID so the create request refers to the
                // existing or newly created address group.
                notificationConfiguration.AddressGroupId = addressGroupIdResponse.Result;
                notificationConfiguration.AddressGroup = null;

                var messageTemplateIdResponse = CreateMessageTemplate(notificationConfiguration, apiKey);
                if (messageTemplateIdResponse.HasError)
                {
                    return new ResultTuple<string>(messageTemplateIdResponse.Error);
                }
                notificationConfiguration.MessageTemplateId = messageTemplateIdResponse.Result;
                notificationConfiguration.MessageTemplate = null;
            }

            // The strategy sent here carries the IDs written into its configurations by the loop
            // above.
            var request = new NotificationCreateNotificationStrategyRequest(notificationStrategy) {Header = {ApiKey = apiKey}};
            var createResponse = _amqpServiceCommunicator.PublishRequest(request)?.ToNotificationCreateNotificationStrategyResponse();
            if (createResponse is null)
            {
                _traceLogger.Error("Error while loading preconfigured notifications: notification service did not respond.");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            if (createResponse.HasError)
            {
                _traceLogger.Error($"Error while loading preconfigured notifications: {createResponse.Error}.");
                return new ResultTuple<string>(createResponse.Error);
            }

            // Caching the new strategy lets later strategies and files with the same predefined
            // notification ID reuse it, and adds its ID to the allow-list used for rule strategy
            // IDs.
            existingId = createResponse.NotificationStrategy.Id;
            _existingPredefinedNotificationStrategies.Add(predefinedNotificationId, existingId);
            return new ResultTuple<string>(existingId);
        }

        /// <summary>
        /// An embedded address group is reused by predefined notification ID or created. A bare ID
        /// is accepted only if it matches a cached predefined address group. Having neither is an
        /// error.
        /// </summary>
        private ResultTuple<string> CreateAddressGroup(NotificationConfiguration notificationConfiguration, string apiKey)
        {
            if (notificationConfiguration.AddressGroup is null)
            {
                if (notificationConfiguration.AddressGroupId is not null)
                {
                    // Linear search by service ID over cached groups, so an ID of a group without
                    // a predefined notification ID is rejected.
                    var existingAddressGroup = _existingPredefinedAddressGroups.Values.FirstOrDefault(group => group.Id == notificationConfiguration.AddressGroupId);
                    if (existingAddressGroup == null)
                    {
                        _traceLogger.Error("Error while loading preconfigured notifications: invalid address group ID");
                        return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
                    }

                    return new ResultTuple<string>(existingAddressGroup.Id);
                }

                _traceLogger.Error("Error while loading preconfigured notifications: null address group");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            // The ID read from the embedded group's properties is the key used for both lookup and
            // caching.
            var predefinedNotificationId = GetPredefinedNotificationId(notificationConfiguration.AddressGroup.Properties);
            if (string.IsNullOrEmpty(predefinedNotificationId))
            {
                // An address group without a predefined notification ID is not compatible with this predefined rule loader.
                // The loader uses the predefined notification IDs to track which address groups exist in Skyline when they are created.
                _traceLogger.Error("Error while loading preconfigured notifications: address group missing predefinedNotificationId");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            // Returns the cached group's ID without sending a request.
            if (_existingPredefinedAddressGroups.TryGetValue(predefinedNotificationId, out var predefinedAddressGroup))
            {
                // This address group already exists
                return new ResultTuple<string>(predefinedAddressGroup.Id);
            }

            var request = new NotificationCreateAddressGroupRequest(notificationConfiguration.AddressGroup)
            {
                Header = { ApiKey = apiKey }
            };
            var createResponse = _amqpServiceCommunicator.PublishRequest(request)?.ToNotificationCreateAddressGroupResponse();

            if (createResponse is null)
            {
                _traceLogger.Error("Error while loading preconfigured notifications: notification service did not respond.");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            if (createResponse.HasError)
            {
                _traceLogger.Error($"Error while loading preconfigured notifications: {createResponse.Error}.");
                return new ResultTuple<string>(createResponse.Error);
            }

            // Cached under its predefined notification ID so later configurations reuse this
            // group.
            _existingPredefinedAddressGroups.Add(predefinedNotificationId, createResponse.AddressGroup);
            return new ResultTuple<string>(createResponse.AddressGroup.Id);
        }

        /// <summary>
        /// Mirrors CreateAddressGroup for message templates: reuse by predefined notification ID,
        /// accept a bare ID only if it matches a cached template, otherwise create one.
        /// </summary>
        private ResultTuple<string> CreateMessageTemplate(NotificationConfiguration notificationConfiguration, string apiKey)
        {
            if (notificationConfiguration.MessageTemplate is null)
            {
                if (notificationConfiguration.MessageTemplateId is not null)
                {
                    // Linear search by service ID, limited to templates that carry a predefined
                    // notification ID.
                    var existingTemplate = _existingPredefinedMessageTemplates.Values.FirstOrDefault(template => template.Id == notificationConfiguration.MessageTemplateId);
                    if (existingTemplate == null)
                    {
                        _traceLogger.Error("Error while loading preconfigured notifications: invalid message template ID");
                        return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
                    }

                    return new ResultTuple<string>(existingTemplate.Id);
                }

                _traceLogger.Error("Error while loading preconfigured rules: null message template.");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            var predefinedNotificationId = GetPredefinedNotificationId(notificationConfiguration.MessageTemplate.Properties);
            if (string.IsNullOrEmpty(predefinedNotificationId))
            {
                // A message template without a predefined notification ID is not compatible with this predefined rule loader.
                // The loader uses the predefined notification IDs to track which message templates exist in Skyline when they are created.
                _traceLogger.Error($"Error while loading preconfigured notifications: message template missing predefinedNotificationId");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            if (_existingPredefinedMessageTemplates.TryGetValue(predefinedNotificationId, out var predefinedTemplate))
            {
                // This message template already exists
                return new ResultTuple<string>(predefinedTemplate.Id);
            }

            var request = new NotificationCreateMessageTemplateRequest(notificationConfiguration.MessageTemplate)
            {
                Header = { ApiKey = apiKey }
            };
            var createResponse = _amqpServiceCommunicator.PublishRequest(request)?.ToNotificationCreateMessageTemplateResponse();
            if (createResponse is null)
            {
                _traceLogger.Error("Error while loading preconfigured notifications: notification service did not respond.");
                return new ResultTuple<string>(new Error(SkylineErrorCodes.InternalServiceError));
            }

            if (createResponse.HasError)
            {
                _traceLogger.Error($"Error while loading preconfigured notifications: {createResponse.Error}.");
                return new ResultTuple<string>(createResponse.Error);
            }

            // Cached so that later configurations in this load reuse the template instead of
            // creating another.
            _existingPredefinedMessageTemplates.Add(predefinedNotificationId, createResponse.MessageTemplate);
            return new ResultTuple<string>(createResponse.MessageTemplate.Id);
        }

        /// <summary>
        /// Fills the strategy cache from the service's strategy listing, keeping only strategies
        /// that carry a predefined notification ID.
        /// </summary>
        private Error GetExistingPredefinedNotificationStrategies(string apiKey)
        {
            var fetchRequest = new NotificationGetNotificationStrategiesRequest(null, false)
            {
                Header = { ApiKey = apiKey }
            };
            var fetchResponse = _amqpServiceCommunicator.PublishRequest(fetchRequest)?.ToNotificationGetNotificationStrategiesResponse();
            if (fetchResponse is null)
            {
                _traceLogger.Error("Error while loading predefined notification strategies: the notification service did not respond to a request to list the existing strategies");
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            if (fetchResponse.HasError)
            {
                _traceLogger.Error("Error while loading predefined notification strategies: " + fetchResponse.Error);
                // The caller only checks for a non-null error, so the service's own error is
                // logged here and a generic one returned.
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            foreach (var notificationStrategy in fetchResponse.NotificationStrategies)
            {
                var predefinedNotificationId = GetPredefinedNotificationId(notificationStrategy.Properties);
                if (!string.IsNullOrEmpty(predefinedNotificationId))
                {
                    // The indexer, rather than Add, lets a later strategy with the same predefined
                    // notification ID replace an earlier one instead of throwing.
                    _existingPredefinedNotificationStrategies[predefinedNotificationId] = notificationStrategy.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the address group cache from the service's listing, keyed by predefined
        /// notification ID.
        /// </summary>
        private Error GetExistingPredefinedAddressGroups(string apiKey)
        {
            var fetchRequest = new NotificationGetAddressGroupsRequest(new List<string>())
            {
                Header = { ApiKey = apiKey }
            };
            var fetchResponse = _amqpServiceCommunicator.PublishRequest(fetchRequest)?.ToNotificationGetAddressGroupsResponse();
            if (fetchResponse is null)
            {
                _traceLogger.Error("Error while loading predefined address groups: the notification service did not respond to a request to list the existing address groups");
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            if (fetchResponse.HasError)
            {
                _traceLogger.Error("Error while loading predefined address groups: " + fetchResponse.Error);
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            foreach (var addressGroup in fetchResponse.AddressGroups)
            {
                var predefinedNotificationId = GetPredefinedNotificationId(addressGroup.Properties);
                if (!string.IsNullOrEmpty(predefinedNotificationId))
                {
                    // Stores the whole group, since reuse needs its ID and bare-ID lookups search
                    // these values.
                    _existingPredefinedAddressGroups[predefinedNotificationId] = addressGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the message template cache from the service's listing, keyed by predefined
        /// notification ID.
        /// </summary>
        private Error GetExistingPredefinedMessageTemplates(string apiKey)
        {
            var fetchRequest = new NotificationGetMessageTemplatesRequest(new List<string>())
            {
                Header = { ApiKey = apiKey }
            };
            var fetchResponse = _amqpServiceCommunicator.PublishRequest(fetchRequest)?.ToNotificationGetMessageTemplatesResponse();
            if (fetchResponse is null)
            {
                _traceLogger.Error("Error while loading predefined message templates: the notificationservice did not respond to a request to list the existing message templates");
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            if (fetchResponse.HasError)
            {
                _traceLogger.Error("Error while loading predefined message templates: " + fetchResponse.Error);
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            foreach (var messageTemplate in fetchResponse.MessageTemplates)
            {
                var predefinedNotificationId = GetPredefinedNotificationId(messageTemplate.Properties);
                if (!string.IsNullOrEmpty(predefinedNotificationId))
                {
                    // A duplicate predefined notification ID keeps the last template listed.
                    _existingPredefinedMessageTemplates[predefinedNotificationId] = messageTemplate;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns empty when properties are null, and null when the key is absent, because
        /// TryGetValue writes the default on failure. Callers test both with IsNullOrEmpty.
        /// </summary>
        private static string GetPredefinedNotificationId(IReadOnlyDictionary<string, string> properties)
        {
            var predefinedNotificationId = string.Empty;
            properties?.TryGetValue(TagRuleEngineService.PredefinedNotificationId, out predefinedNotificationId);
            return predefinedNotificationId;
        }

        /// <summary>
        /// Loads which workspaces already hold each rule, then creates every rule in every given
        /// workspace, stopping at the first failure. Rules created before a failure remain.
        /// </summary>
        private Error CreateRules(IReadOnlyCollection<Rule> predefinedRules, List<string> predefinedNotificationStrategyIds, IEnumerable<string> workspaceIds)
        {
            // Deferred query; it is enumerated inside UpdateExistingPredefinedRules.
            var predefinedRuleIds = predefinedRules.Select(t => GetPredefinedRuleId(t.Properties));
            var updateError = UpdateExistingPredefinedRules(predefinedRuleIds, workspaceIds);
            if (updateError is not null)
            {
                return updateError;
            }

            foreach (var predefinedRule in predefinedRules)
            {
                foreach (var workspace in workspaceIds)
                {
                    // The same Rule object is reused for each workspace by changing its Workspace
                    // before each create request.
                    predefinedRule.Workspace = workspace;
                    var createError = CreatePredefinedRule(predefinedRule, predefinedNotificationStrategyIds);
                    if (createError is not null)
                    {
                        return createError;
                    }
                }

                // Reset only after all workspaces succeed; an early return leaves the last
                // workspace set on the rule.
                predefinedRule.Workspace = null;
            }

            return null;
        }

        /// <summary>
        /// Skips a rule whose workspace and predefined rule ID pair is known to exist. Otherwise it
        /// builds the rule's strategy list and creates it through the rule manager.
        /// </summary>
        private Error CreatePredefinedRule(Rule predefinedRule, IEnumerable<string> predefinedNotificationStrategyIds)
        {
            var predefinedRuleId = GetPredefinedRuleId(predefinedRule.Properties);
            if (string.IsNullOrEmpty(predefinedRuleId))
            {
                // A rule without a predefined rule ID is not compatible with this predefined rule loader.
                // The loader uses the predefined rule IDs to track which rules exist in Skyline when they are created.
                _traceLogger.Error($"The rule with name {predefinedRule.DisplayName} was missing a predefinedRuleId.");
                return new Error(SkylineErrorCodes.InternalServiceError);
            }

            // The pairs come from UpdateExistingPredefinedRules, which ran for this file's rule
            // IDs and workspaces just before.
            if (_existingPredefinedRules.Contains((predefinedRule.Workspace, predefinedRuleId)))
            {
                // This rule already exists in the workspace and is skipped.
                return null;
            }

            // Keeps only listed strategy IDs that belong to cached predefined strategies; a null
            // list becomes empty.
            predefinedRule.NotificationStrategyIds = predefinedRule.NotificationStrategyIds?
                .Where(id => _existingPredefinedNotificationStrategies.Values.Contains(id)).ToList()
                ?? new List<string>();
            // Union adds the file's resolved strategies without duplicates. For example, listed
            // [s1, x9] with cached s1 and resolved [s2] gives [s1, s2]. Every resolved ID is
            // cached, so repeating this for the next workspace gives the same list.
            predefinedRule.NotificationStrategyIds = predefinedRule.NotificationStrategyIds.Union(predefinedNotificationStrategyIds).ToList();

            var response = _ruleManager.CreateRule(new TagRuleEngineCreateRuleRequest(predefinedRule));
            if (response.HasError)
            {
                _traceLogger.Error("Error while trying to create a predefined rule: " + response.Error);
                return response.Error;
            }

            return null;
        }

        /// <summary>
        /// Checks all workspaces that might possibly contain the predefined rule IDs for that rule, adding
        /// all rule IDs found to the list of existing predefined rules.
        /// </summary>
        /// <param name="predefinedRuleIds">The predefined rule IDs of rules to check for existence</param>
        /// <param name="workspaceIds">The workspaces that need to be checked for the rules</param>
        /// <returns>An error on failure, null on success</returns>
        private Error UpdateExistingPredefinedRules(IEnumerable<string> predefinedRuleIds, IEnumerable<string> workspaceIds)
        {
            foreach (var predefinedRuleId in predefinedRuleIds)
            {
                // Only workspaces not yet known to hold this rule are queried. For example, with
                // pair (A, r1) known and workspaces [A, B], only B is queried for r1.
                var workspacesToCheck = workspaceIds.Where(id => 
                    !_existingPredefinedRules.Contains((id, predefinedRuleId))).ToList();
                if (workspacesToCheck.Any())
                {
                    var filter = new FilterDefinition
                    {
                        Filters = Filters.PropertiesMatch | Filters.Workspaces,
                        Properties = new Dictionary<string, string>
                        {
                            [TagRuleEngineService.PredefinedRuleId] = predefinedRuleId
                        },
                        Workspaces = workspacesToCheck
                    };

                    // Any query failure aborts the check, and CreateRules then creates no rules
                    // for the file.
                    var response = QueryRules(filter);
                    if (response.HasError)
                    {
                        return response.Error;
                    }

                    foreach (var rule in response.Result)
                    {
                        // Records each matching rule under the workspace reported by the rule
                        // itself.
                        _existingPredefinedRules.Add((rule.Workspace, predefinedRuleId));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every rule matching the filter by requesting pages of 100 until the number
        /// gathered reaches the total reported by the rule manager.
        /// </summary>
        private ResultTuple<List<Rule>> QueryRules(FilterDefinition filter)
        {
            const int pageSize = 100;
            var queryRequest = new TagRuleEngineQueryRulesRequest(filter, 0, pageSize);
            var queryResponse = _ruleManager.QueryRules(queryRequest);
            if (queryResponse.HasError)
            {
                return new ResultTuple<List<Rule>>(queryResponse.Error);
            }

            var totalCount = queryResponse.TotalCount;
            var allRules = queryResponse.Rules;
            var currentPageNumber = 1;
            // Each pass asks for the next offset. For example, a total of 250 reads offsets 0, 100
            // and 200, stopping once 250 rules are gathered.
            while (allRules.Count < totalCount)
            {
                queryRequest = new TagRuleEngineQueryRulesRequest(filter, currentPageNumber * pageSize, pageSize);
                queryResponse = _ruleManager.QueryRules(queryRequest);
                if (queryResponse.HasError)
                {
                    return new ResultTuple<List<Rule>>(queryResponse.Error);
                }

                allRules.AddRange(queryResponse.Rules);
                currentPageNumber++;
            }

            return new ResultTuple<List<Rule>>(allRules);
        }

        /// <summary>
        /// Like GetPredefinedNotificationId: empty for null properties and null for a missing key,
        /// both rejected by IsNullOrEmpty.
        /// </summary>
        private static string GetPredefinedRuleId(IReadOnlyDictionary<string, string> properties)
        {
            var predefinedRuleId = string.Empty;
            properties?.TryGetValue(TagRuleEngineService.PredefinedRuleId, out predefinedRuleId);
            return predefinedRuleId;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the timer is released, and only when one was created.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _predefinedRuleCreationTimer?.Dispose();

                _disposed = true;
            }
        }
    }
}
