/*
 * Hosts the tag rule engine as a managed service that exposes one set of rule operations over two
 * channels: typed message-bus requests and HTTP requests routed through an internal router. Both
 * channels convert their input into the same rule-manager request types, call `_ruleManager`, and
 * wrap its result in a response. Every handler depends on objects that `TrySetConfiguration`
 * builds: the rule store, the cache, the alarm instance manager and the rule manager. That method
 * also starts a user-services WebSocket, whose workspace-created events feed the predefined-rule
 * loader. It also registers a periodic timer, whose callbacks trigger evaluation of relative time
 * rules. `Dispose` tears these pieces down in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Internal;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.MessageBus.Utility;
using NationalInstruments.Skyline.Shared.Service;
using NationalInstruments.Skyline.SkylineMessageLibrary;
using NationalInstruments.Skyline.SkylineMessageLibrary.AlarmsMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.SystemsManagementMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TimerMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Http;
using NationalInstruments.Skyline.SkylineUtilities.SystemsManagement;
using NationalInstruments.Skyline.SkylineUtilities.Utility;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using NationalInstruments.Skyline.TagRuleEngine.Http;
using NationalInstruments.Skyline.TagRuleEngine.Http.Models;
using NationalInstruments.Skyline.TagRuleEngine.Http.Requests;
using NationalInstruments.Skyline.TagRuleEngine.Http.Responses;
using NationalInstruments.Skyline.TagRuleEngine.Interfaces;
using NationalInstruments.Skyline.WebSocketUtilities;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    ///  Manages tag rule engine rules.
    /// </summary>
    [Export(typeof(ManagedServiceBase))]
    [ExportMetadata("ServiceName", Name)]
    [ExportMetadata("Option", "-tr")]
    public class TagRuleEngineService : ManagedServiceBase
    {
        /// <summary>
        /// Used as the export metadata service name, as the configuration section key, and as the
        /// builder and work-subscriber name.
        /// </summary>
        public const string Name = "TagRuleEngine";
        public const string PredefinedRuleId = "nitagrulePredefinedRuleId";
        public const string PredefinedNotificationId = "ninotificationPredefinedNotificationId";
        /// <summary>
        /// Combined with the data directory to form the folder path handed to
        /// `PredefinedRuleLoader`.
        /// </summary>
        public const string PredefinedRulesDirectoryName = "TagRuleEngineRules";

        public const int MaximumSeverityLevel = 4;
        /// <summary>
        /// Delay in seconds passed to `PredefinedRuleLoader`.
        /// </summary>
        private const int PredefinedRuleLoadDelaySeconds = 15;
        /// <summary>
        /// Number of work consumers requested from the service builder.
        /// </summary>
        private const int NumberOfWorkConsumers = 5;
        /// <summary>
        /// Configuration key for the timer period in minutes; when it is absent,
        /// `TrySetConfiguration` falls back to 60.
        /// </summary>
        private const string TimerIntervalConfigurationKey = "TimerIntervalMinutes";
        /// <summary>
        /// Sent with the timer registration. `HandleTimerLapped` compares incoming callbacks
        /// against it so that callbacks carrying any other token are ignored.
        /// </summary>
        private const string TimerLappedToken = "TagRuleEngine.TimerLapped";

        private readonly HttpRouter _httpRouter;
        private readonly IUserServicesFacadeFactory _userServicesFacadeFactory;
        /// <summary>
        /// Stays null until `TrySetConfiguration` succeeds; every rule handler calls through it.
        /// </summary>
        private IRuleManager _ruleManager;
        private PredefinedRuleLoader _predefinedRuleLoader;
        /// <summary>
        /// Shared with `PredefinedRuleLoader` calls. It starts from the workspaces fetched during
        /// configuration, and `OnWorkspaceCreated` appends to it.
        /// </summary>
        private List<AuthWorkspace> _workspaces;
        private UserServicesWebSocketClient _userServicesWebSocketClient;
        /// <summary>
        /// Kept so `Dispose` can wait for the connection attempt to finish after closing the
        /// socket.
        /// </summary>
        private Task _userServicesWebSocketClientConnectTask;

        /// <summary>
        /// Guards `Dispose` so the owned objects are released once even if `Dispose` runs again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Attempts to set the configuration of the service.
        /// </summary>
        /// <param name="sections">The configuration sections.</param>
        /// <returns>An error if the configuration cannot be set, otherwise null.</returns>
        protected override Error TrySetConfiguration(List<SectionKeyValues> sections)
        {
            // The API key is checked first, so a missing section or key stops configuration before
            // any store, connection or timer is created.
            var apiKeyResult = TryGetWhitelistedApiKey(sections);
            if (apiKeyResult.HasError)
            {
                return apiKeyResult.Error;
            }

            // Looked up again here; the same missing-section case returns the same error code as
            // in `TryGetWhitelistedApiKey`.
            var tagRuleEngineConfiguration =
                ConfigurationManagerService.GetSection(sections, Name);
            if (tagRuleEngineConfiguration == null)
            {
                TraceLogger.Error(
                    "TagRuleEngine Configuration missing. Please check TagRuleEngine.json in Config directory");
                return new Error(ErrorCodes.TagRuleEngineInvalidConfiguration);
            }

            // Wraps the section for typed reads with defaults, used below for the timer interval.
            var serviceSettings = new ServiceSettings(tagRuleEngineConfiguration);

            var apiKey = apiKeyResult.Result;

            var userServicesFacade = _userServicesFacadeFactory.Create();
            // A second facade with a long-wait and retry policy; both facades are given to
            // `AuthenticationFacade`.
            var userServicesFacadeLongWait = _userServicesFacadeFactory.CreateWithLongWaitAndRetryPolicy();
            var authenticationFacade =
                new AuthenticationFacade(apiKey, userServicesFacade, userServicesFacadeLongWait);

            var store = new MongoRuleStore(TraceLogger, authenticationFacade);
            // If the store rejects the configuration, its error is returned before the cache or
            // rule manager exists.
            var error = store.TrySetConfiguration(tagRuleEngineConfiguration);
            if (error != null)
            {
                return error;
            }

            // The cache is seeded with all rules the store returns at configuration time.
            var cache = new RuleCache(store.GetAllRules());
            // One communicator is shared by the liveness probe, the alias resolver and the
            // predefined-rule loader.
            var amqpCommunicator = new AmqpServiceCommunicator(WorkSubscriber, InstanceSubscriber, MessageService);
            var livenessProbe = new SystemsManagementLivenessProbe(amqpCommunicator);
            var aliasResolver = new SystemAliasResolver(TraceLogger, amqpCommunicator, livenessProbe);
            var alarmInstanceManager =
                new AlarmInstanceManager(MessageService, TraceLogger, authenticationFacade, aliasResolver);
            // The rule manager combines the store, cache and alarm instance manager; all message
            // and HTTP handlers delegate to it.
            _ruleManager = new RuleManager(store, cache, TraceLogger, authenticationFacade, alarmInstanceManager, MessageService);
            // Materialized into a mutable list so that workspace-created events can append to it
            // later.
            _workspaces = authenticationFacade.GetAllWorkspacesForMigration().ToList();

            _predefinedRuleLoader = new PredefinedRuleLoader(
                amqpCommunicator, _ruleManager, TraceLogger, authenticationFacade, new FileSystem(),
                PredefinedRuleLoadDelaySeconds, _workspaces, Path.Combine(SkylinePathConstants.DataDirectory, PredefinedRulesDirectoryName));

            // Started after `_predefinedRuleLoader` is assigned, because workspace-created events
            // from this socket call the loader.
            CreateAndConnectUserServicesWebSocket(userServicesFacade, apiKey);

            // Example: if the section lacks `TimerIntervalMinutes`, the interval is 60; a
            // configured value of 15 gives a callback period of 15.
            var timerIntervalMinutes = serviceSettings.GetSettingOrDefault(TimerIntervalConfigurationKey, 60);

            // Create a periodic register callback to evaluate relative time rules.
            PublishRoutedMessage(
                new TimerRegisterCallbackRoutedMessage(TimerCallbackType.Periodic, timerIntervalMinutes,
                    TimerLappedToken));

            // Null tells the base class that configuration succeeded.
            return null;
        }

        /// <summary>
        /// Returns either the `WhitelistedApiKey` value or an error, so the caller can stop early.
        /// </summary>
        private ResultTuple<string> TryGetWhitelistedApiKey(List<SectionKeyValues> sections)
        {
            var tagRuleEngineConfiguration =
                ConfigurationManagerService.GetSection(sections, Name);

            if (tagRuleEngineConfiguration == null)
            {
                TraceLogger.Error(
                    "TagRuleEngine Configuration missing. Please check TagRuleEngine.json in Config directory");
                return new ResultTuple<string>(new Error(ErrorCodes.TagRuleEngineInvalidConfiguration));
            }

            var apiKey = ConfigurationManagerService.GetValue(tagRuleEngineConfiguration, "WhitelistedApiKey");
            // A missing key fails with the same error code as a missing section; only the logged
            // message distinguishes the two cases.
            if (apiKey == null)
            {
                TraceLogger.Error("Service configuration is missing the required {0} configuration",
                    "WhitelistedApiKey");
                return new ResultTuple<string>(new Error(ErrorCodes.TagRuleEngineInvalidConfiguration));
            }

            return new ResultTuple<string>(apiKey);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TagRuleEngineService"/> class.
        /// </summary>
        /// <param name="shutdownEvent">The shutdown event.</param>
        [ImportingConstructor]
        public TagRuleEngineService(
            [Import] ManualResetEvent shutdownEvent)
            : base(GetServiceBuilder(), shutdownEvent)
        {
            // Created in the constructor because `TrySetConfiguration` uses it to build the
            // user-services facades.
            _userServicesFacadeFactory = new UserServicesFacadeFactory(TraceLogger);

            // Register the callbacks from the work subscriber.
            RegisterWorkSubscriberCallback(typeof(TagRuleEngineCreateRuleRequest), HandleCreateRule);
            RegisterWorkSubscriberCallback(typeof(TagRuleEngineUpdateRuleRequest), HandleUpdateRule);
            RegisterWorkSubscriberCallback(typeof(TagRuleEngineToggleRulesRequest), HandleToggleRules);
            RegisterWorkSubscriberCallback(typeof(TagRuleEngineGetRuleRequest), HandleGetRule);
            RegisterWorkSubscriberCallback(typeof(TagRuleEngineQueryRulesRequest), HandleQueryRules);
            RegisterWorkSubscriberCallback(typeof(TagRuleEngineDeleteRulesRequest), HandleDeleteRules);
            RegisterWorkSubscriberCallback(typeof(TagNewTagsIngestedBroadcast), HandleNewTagsCreatedBroadcast);
            // HTTP traffic arrives as bus messages too, and `HandleHttpRequest` dispatches it
            // through `_httpRouter`.
            RegisterWorkSubscriberCallback(typeof(HttpRequest), HandleHttpRequest);
            RegisterWorkSubscriberCallback(typeof(TimerCallbackResponseRoutedMessage), HandleTimerLapped);

            _httpRouter = new HttpRouter(TraceLogger, 1);

            // Routes added with `AddRoute` take no `AuthResult`. Routes added with `AddRouteAuth`
            // pass one to the handler, which forwards it to the rule manager.
            _httpRouter.AddRoute(HttpMethod.Get, "nitagrule", HandleHttpRootGet);
            _httpRouter.AddRoute(HttpMethod.Get, "nitagrule/v{version}", HandleHttpVersionGet);

            _httpRouter.AddRouteAuth(HttpMethod.Get, "nitagrule/v1/can-write", HandleHttpCanWrite);
            // The `{version}` segment is bound by the template. Of the handlers shown, only
            // `HandleHttpVersionGet` inspects the bound version.
            _httpRouter.AddRouteAuth(HttpMethod.Post, "nitagrule/v{version}/rules", HandleHttpCreate);
            _httpRouter.AddRouteAuth(HttpMethod.Put, "nitagrule/v{version}/rules/{id}", HandleHttpUpdate);
            _httpRouter.AddRouteAuth(HttpMethod.Get, "nitagrule/v{version}/rules/{id}", HandleHttpGetById);
            _httpRouter.AddRouteAuth(HttpMethod.Delete, "nitagrule/v{version}/rules/{id}", HandleHttpDeleteById);
            _httpRouter.AddRouteAuth(HttpMethod.Post, "nitagrule/v{version}/delete-rules", HandleHttpDeleteByIds);
            _httpRouter.AddRouteAuth(HttpMethod.Post, "nitagrule/v{version}/query-rules", HandleHttpQuery);
            _httpRouter.AddRouteAuth(HttpMethod.Post, "nitagrule/v{version}/toggle-rules", HandleHttpToggle);
            _httpRouter.AddRouteAuth(HttpMethod.Post, "nitagrule/v{version}/duplicate-rules", HandleHttpDuplicate);
            
            // Runs after every callback and route is registered, so the base class starts with the
            // full handler set.
            Initialize();
        }

        /// <summary>
        /// Requests the configuration section named `Name`, which is delivered to
        /// `TrySetConfiguration`. The work subscriber authenticates incoming messages with
        /// `ApiKeyAuthHandler`.
        /// </summary>
        private static ManagedServiceBuilder GetServiceBuilder()
        {
            return new ManagedServiceBuilder(Name)
            {
                NumberOfWorkConsumers = NumberOfWorkConsumers,
                NoConfigurationRequest = false,
                ConfigurationSections = new List<string> {Name},
                WorkSubscriberBuilder = new MessageSubscriberBuilder(Name)
                {
                    CreateAuthHandler =
                        traceLoggerProvider => new ApiKeyAuthHandler(traceLoggerProvider)
                }
            };
        }

        private void HandleCreateRule(GenericMessage generic)
        {
            var request = generic.ToTagRuleEngineCreateRuleRequest();
            // When the message cannot be converted, no response is published.
            if (request == null)
            {
                return;
            }

            // The `AuthResult` carried on the request is passed along so the rule manager can
            // apply authorization.
            var response = _ruleManager.CreateRule(request, request.AuthResult);

            PublishResponse(response);
        }

        private void HandleUpdateRule(GenericMessage generic)
        {
            var request = generic.ToTagRuleEngineUpdateRuleRequest();

            var response = _ruleManager.UpdateRule(request, request.AuthResult);
            PublishResponse(response);
        }

        private void HandleToggleRules(GenericMessage generic)
        {
            var request = generic.ToTagRuleEngineToggleRulesRequest();

            // The result is either an error or toggled and not-found lists; each case becomes a
            // different response constructor.
            var result = _ruleManager.ToggleRules(request, request.AuthResult);

            PublishResponse(result.HasError
                ? new TagRuleEngineToggleRulesResponse(request, result.Error)
                : new TagRuleEngineToggleRulesResponse(request, result.Result.Toggled, result.Result.NotFound));
        }

        private void HandleGetRule(GenericMessage generic)
        {
            var request = generic.ToTagRuleEngineGetRuleRequest();

            var response = _ruleManager.GetRule(request, request.AuthResult);
            PublishResponse(response);
        }

        private void HandleQueryRules(GenericMessage generic)
        {
            var request = generic.ToTagRuleEngineQueryRulesRequest();

            var response = _ruleManager.QueryRules(request, request.AuthResult);
            PublishResponse(response);
        }

        private void HandleDeleteRules(GenericMessage generic)
        {
            var request = generic.ToTagRuleEngineDeleteRulesRequest();

            // As with toggling, an error produces an error response; otherwise the deleted and
            // failed lists are returned.
            var result = _ruleManager.DeleteRules(request, request.AuthResult);

            PublishResponse(result.HasError
                ? new TagRuleEngineDeleteRulesResponse(request, result.Error)
                : new TagRuleEngineDeleteRulesResponse(request, result.Result.Deleted, result.Result.Failed));
        }

        private void HandleNewTagsCreatedBroadcast(GenericMessage generic)
        {
            var broadcast = generic.ToTagNewTagsIngestedBroadcast();
                // On conversion failure, the failure is logged and an internal-service-error
                // response is published instead of processing tags.
                if (broadcast == null)
                {
                    TraceLogger.Error("Received request that could not be converted to TagNewTagsIngestedBroadcast.  Message contents may be in incorrect format.");
                    PublishResponse(new TagRuleEngineCreateRuleResponse(generic, new Error(SkylineErrorCodes.InternalServiceError)));
                    return;
                }

            // Only the broadcast's updates are passed to the rule manager.
            _ruleManager.HandleNewTagsCreated(broadcast.Updates);
        }

        private void HandleTimerLapped(GenericMessage generic)
        {
            var timerLapsedResponse = generic.ToTimerCallbackResponseRoutedMessage();
            // Timer callbacks whose token differs from `TimerLappedToken` are ignored.
            if (timerLapsedResponse.Token != TimerLappedToken)
            {
                return;
            }

            // Each matching callback evaluates relative time rules once.
            _ruleManager.EvaluateRelativeTimeRules();
        }

        private void HandleHttpRequest(GenericMessage generic)
        {
            var request = generic.ToHttpRequest();
            // The router chooses the handler from method and path, and its `HttpResponse` is
            // published as the reply.
            PublishResponse(_httpRouter.ExecuteRoute(request));
        }

        private static HttpResponse HandleHttpRootGet(HttpRequest request, RouteMatch routeMatch)
        {
            // The root response reports the file version and lists `v1` as the only available
            // version.
            return HttpUtility.CreateHttpResponse(request, new RootEndpointResponse
            {
                Version = NIAssemblyInfo.FileVersion,
                VersionDictionary = new Dictionary<string, object>
                {
                    ["v1"] = new V1Operations()
                }
            });
        }

        /// <summary>
        /// Reaching this handler means the authenticated route accepted the caller, so it returns a
        /// response with no body.
        /// </summary>
        private HttpResponse HandleHttpCanWrite(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            return HttpUtility.CreateHttpResponse(request);
        }

        private HttpResponse HandleHttpVersionGet(HttpRequest request, RouteMatch routeMatch)
        {
            // Example: a request to `nitagrule/v2` binds version 2 and gets 404; `nitagrule/v1`
            // returns the v1 operations.
            if (routeMatch.Version != 1)
            {
                return HttpUtility.CreateHttpResponse(request, HttpStatusCode.NotFound);
            }

            return HttpUtility.CreateHttpResponse(request, new V1Operations());
        }

        private HttpResponse HandleHttpCreate(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            // The body is deserialized into the HTTP rule model; a failure is returned as an error
            // response before the rule manager is called.
            var apiRuleResult = HttpUtility.DeserializeRequest<Http.Models.Rule>(request);
            if (apiRuleResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRuleResult.Error);
            }

            // The HTTP model is converted into the message-bus rule type so both channels share
            // `CreateRule`.
            var createRuleRequest = new TagRuleEngineCreateRuleRequest(apiRuleResult.Result.ToAmqpRule());
            var createRuleResponse = _ruleManager.CreateRule(createRuleRequest, authResult);

            if (createRuleResponse.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, createRuleResponse.Error);
            }

            // Only the new rule's id is returned to the HTTP caller.
            var response = new HttpCreateRuleResponse
            {
                Id = createRuleResponse.Id,
            };

            return HttpUtility.CreateHttpResponse(request, response);
        }

        private HttpResponse HandleHttpUpdate(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            var apiRuleResult = HttpUtility.DeserializeRequest<HttpUpdateRuleRequest>(request);
            if (apiRuleResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRuleResult.Error);
            }

            // The rule id comes from the URL path, while the body supplies the fields to update.
            var id = routeMatch.UriTemplateMatch.BoundVariables["id"];
            var updateRuleRequest = apiRuleResult.Result.ToAmqpUpdateRuleRequest(id);
            var updateRuleResponse = _ruleManager.UpdateRule(updateRuleRequest, authResult);

            if (updateRuleResponse.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, updateRuleResponse.Error);
            }

            // A successful update returns 204 with no body.
            return HttpUtility.CreateHttpResponse(request, HttpStatusCode.NoContent);
        }

        private HttpResponse HandleHttpGetById(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            var id = routeMatch.UriTemplateMatch.BoundVariables["id"];

            var getRuleResponse =
                _ruleManager.GetRule(new TagRuleEngineGetRuleRequest(id), authResult);
            if (getRuleResponse.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, getRuleResponse.Error);
            }

            // The message-bus rule is wrapped back into the HTTP model before being serialized.
            return HttpUtility.CreateHttpResponse(request, new Http.Models.Rule(getRuleResponse.Rule));
        }

        private HttpResponse HandleHttpDeleteById(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            // A failed body parse is returned explicitly as 400 Bad Request.
            var apiRequestResult = HttpUtility.DeserializeRequest<HttpDeleteRuleRequest>(request, true);
            if (apiRequestResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRequestResult.Error, HttpStatusCode.BadRequest);
            }

            // A null result is replaced with a default request, so a delete by id without body
            // data proceeds with defaults.
            var apiRequest = apiRequestResult.Result ?? new HttpDeleteRuleRequest();

            var id = routeMatch.UriTemplateMatch.BoundVariables["id"];
            var deleteRulesResult = _ruleManager.DeleteRules(apiRequest.ToAmqpDeleteRulesRequest(id), authResult);
            if (deleteRulesResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, deleteRulesResult.Error);
            }

            // The call can succeed overall yet report an error for the single id.
            if (deleteRulesResult.Result.Error != null)
            {
                // A single error is returned in the case of this endpoint.
                var error = deleteRulesResult.Result.Error.InnerErrors?.FirstOrDefault() ??
                            deleteRulesResult.Result.Error;

                // The status code comes from the registered error code for that name; an unknown
                // name gives 500.
                var statusCode =
                    ErrorCode.Lookup(error.Name)?.HttpStatusCode ?? HttpStatusCode.InternalServerError;
                return HttpUtility.CreateHttpResponse(request, error, statusCode);
            }

            return HttpUtility.CreateHttpResponse(request, HttpStatusCode.NoContent);
        }

        private HttpResponse HandleHttpDeleteByIds(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            var apiRequestResult = HttpUtility.DeserializeRequest<HttpDeleteRulesRequest>(request);
            if (apiRequestResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRequestResult.Error);
            }

            var deleteRulesResult = _ruleManager.DeleteRules(apiRequestResult.Result.ToAmqpDeleteRulesRequest(), authResult);
            if (deleteRulesResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, deleteRulesResult.Error);
            }

            // If any id failed, the whole result, including deleted and failed lists, is returned
            // as the body; otherwise the response is 204 with no body.
            var atLeastOneIdFailedDeletion = deleteRulesResult.Result.Failed.Any();
            if (atLeastOneIdFailedDeletion)
            {
                return HttpUtility.CreateHttpResponse(request, deleteRulesResult.Result);
            }

            return HttpUtility.CreateHttpResponse(request, HttpStatusCode.NoContent);
        }

        private HttpResponse HandleHttpQuery(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            var apiRequestResult = HttpUtility.DeserializeRequest<HttpQueryRulesRequest>(request);
            if (apiRequestResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRequestResult.Error);
            }

            var queryRulesResponse =
                _ruleManager.QueryRules(apiRequestResult.Result.ToAmqpQueryRulesRequest(), authResult);
            if (queryRulesResponse.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, queryRulesResponse.Error);
            }

            // Each rule is converted to the HTTP model, and `TotalCount` is copied from the rule
            // manager's response.
            var httpQueryResponse = new HttpQueryRulesResponse
            {
                Rules = queryRulesResponse.Rules.Select(t => new Http.Models.Rule(t)).ToList(),
                TotalCount = queryRulesResponse.TotalCount
            };
            return HttpUtility.CreateHttpResponse(request, httpQueryResponse);
        }

        private HttpResponse HandleHttpToggle(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            var apiRequestResult = HttpUtility.DeserializeRequest<HttpToggleRulesRequest>(request);
            if (apiRequestResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRequestResult.Error);
            }

            var toggleRuleResult = _ruleManager.ToggleRules(apiRequestResult.Result.ToAmqpToggleRulesRequest(), authResult);
            if (toggleRuleResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, toggleRuleResult.Error);
            }

            // On success, the toggle result is serialized as the body as-is.
            return HttpUtility.CreateHttpResponse(request, toggleRuleResult.Result);
        }

        private HttpResponse HandleHttpDuplicate(HttpRequest request, RouteMatch routeMatch,
            AuthResult authResult)
        {
            var apiRequestResult = HttpUtility.DeserializeRequest<HttpDuplicateRulesRequest>(request);
            if (apiRequestResult.HasError)
            {
                return HttpUtility.CreateHttpResponse(request, apiRequestResult.Error);
            }

            // The HTTP request object goes straight to the rule manager. Whatever it returns is
            // serialized without checking for an error.
            var response = _ruleManager.DuplicateRules(apiRequestResult.Result, authResult);

            return HttpUtility.CreateHttpResponse(request, response);
        }

        private void CreateAndConnectUserServicesWebSocket(
            IUserServicesFacade userServicesFacade, string apiKey)
        {
            // The client is built with a five-minute time span, the normal user-services facade
            // and the configured API key.
            _userServicesWebSocketClient = new UserServicesWebSocketClient(
                new ClientWebSocketFactory(),
                userServicesFacade,
                TimeSpan.FromMinutes(5),
                TraceLogger,
                apiKey);

            // The handler is attached before connecting, so events received after the connection
            // starts reach `OnWorkspaceCreated`.
            _userServicesWebSocketClient.WorkspaceCreated += OnWorkspaceCreated;

            // Not awaited, so configuration returns without waiting for the connection; the task
            // is stored for `Dispose`.
            _userServicesWebSocketClientConnectTask = ConnectUserServicesWebSocketAsync();
        }

        private async Task ConnectUserServicesWebSocketAsync()
        {
            // Only `WebSocketException` is caught and logged. Any other exception faults the task
            // and resurfaces when `Dispose` waits on it.
            try
            {
                await _userServicesWebSocketClient.ConnectAsync().ConfigureAwait(false);
            }
            catch (WebSocketException ex)
            {
                TraceLogger.Error("WebSocket exception occured when connecting: " + ex.Message);
            }
        }

        private void OnWorkspaceCreated(object sender, WorkspaceCreatedEventArgs args)
        {
            // The new workspace is appended to the shared list.
            _workspaces.Add(args.Workspace);
            // Predefined rules are then loaded across the full list, not just the new workspace.
            _predefinedRuleLoader.LoadPredefinedRules(_workspaces);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The loader and rule manager are disposed first. The socket is then closed and the
            // pending connection task awaited, both synchronously, before the client is disposed.
            if (disposing && !_disposed)
            {
                _predefinedRuleLoader.Dispose();
                _ruleManager.Dispose();

                _userServicesWebSocketClient.CloseAsync().GetAwaiter().GetResult();
                _userServicesWebSocketClientConnectTask.GetAwaiter().GetResult();
                _userServicesWebSocketClient.Dispose();

                _disposed = true;
            }

            // Reached on every call, including repeated ones and the finalizer path, so the base
            // class can release its own resources.
            base.Dispose(disposing);
        }
    }
}
