// Stand-in for the user service: API keys, users' policies, workspaces and session keys from the
// stand-in settings, workspace creation over HTTP and workspace events over a WebSocket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.Shared.Service;
using NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages;
using NationalInstruments.Skyline.SkylineUtilities.Auth;
using NationalInstruments.Skyline.SkylineUtilities.Http;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.MessageBus.Auth
{
    public sealed class UserServicesStandIn : IDisposable
    {
        public const string QueueName = "UserServices";

        private readonly List<AuthWorkspace> _workspaces;
        private readonly List<StandInUser> _users;
        private readonly ConcurrentDictionary<string, List<AuthPolicy>> _sessions = new ConcurrentDictionary<string, List<AuthPolicy>>();
        private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> _listeners = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();
        private readonly MessageSubscriber _queue;
        private readonly MessageService _publisher;

        public UserServicesStandIn(StandInSettings settings, InProcessMessageBus bus, ITraceLogger traceLogger)
        {
            _workspaces = settings.Workspaces.ToList();
            _users = settings.Users.ToList();
            _publisher = new MessageService(bus, QueueName, traceLogger);
            _queue = new MessageSubscriber(bus, QueueName, 1, null, traceLogger);
            _queue.Register(HttpRequest.Name, HandleHttpRequest);
            _queue.Start();
            Current = this;
        }

        public static UserServicesStandIn Current { get; private set; }

        /// <summary>OK with the user's or the session's policies; Unauthorized for a missing or unknown key.</summary>
        public AuthResult Authenticate(string apiKey)
        {
            var policies = string.IsNullOrEmpty(apiKey)
                ? null
                : _users.FirstOrDefault(u => u.ApiKey == apiKey)?.Policies ?? (_sessions.TryGetValue(apiKey, out var session) ? session : null);
            if (policies == null)
            {
                return AuthResult.Unauthorized;
            }

            lock (_workspaces)
            {
                return new AuthResult(AuthResult.AuthStatus.OK, policies, _workspaces.FirstOrDefault(w => w.IsDefault), _workspaces.ToList());
            }
        }

        /// <summary>A new key that authenticates with exactly these policies; only a service key may ask.</summary>
        public string GetSessionKey(string apiKey, IEnumerable<AuthPolicy> policies)
        {
            if (!_users.Any(u => u.Service && u.ApiKey == apiKey))
            {
                throw new UnauthorizedAccessException("Only a whitelisted service key can get a session key.");
            }

            var sessionKey = "session-" + Guid.NewGuid().ToString("N");
            _sessions[sessionKey] = policies.ToList();
            return sessionKey;
        }

        public IEnumerable<AuthWorkspace> GetAllWorkspaces(string sessionKey)
        {
            if (Authenticate(sessionKey).Status != AuthResult.AuthStatus.OK)
            {
                throw new UnauthorizedAccessException("Unknown key.");
            }

            lock (_workspaces)
            {
                return _workspaces.ToList();
            }
        }

        public AuthWorkspace GetGlobalDefaultWorkspace(string apiKey) => GetAllWorkspaces(apiKey).First(w => w.IsDefault);

        /// <summary>Keeps the socket until it closes and sends it an event for each new workspace.</summary>
        public async Task ServeEventsAsync(WebSocket socket)
        {
            _listeners[socket] = new SemaphoreSlim(1);
            var buffer = new byte[1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var received = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                _listeners.TryRemove(socket, out _);
            }
        }

        public void Dispose()
        {
            _queue.Dispose();
            _publisher.Dispose();
            if (Current == this)
            {
                Current = null;
            }
        }

        private void HandleHttpRequest(GenericMessage generic)
        {
            var request = generic.ToHttpRequest();
            var path = request.Body.Path.Split('?')[0].Trim('/');
            HttpResponse response;
            if (path != "niuser/v1/workspaces" || request.Body.Method != "POST")
            {
                response = HttpUtility.CreateHttpResponse(request, new Error(WebServicesErrorCodes.NotFound, path));
            }
            else if (!PolicyEvaluator.IsAllowed(new ResourceId("*"), "workspace:Create", Authenticate(request.GetHeader(HttpRouter.ApiKeyHeader)).Policies))
            {
                response = HttpUtility.CreateHttpResponse(request, new Error(WebServicesErrorCodes.Unauthorized));
            }
            else
            {
                var name = HttpUtility.DeserializeRequest<AuthWorkspace>(request).Result?.Name;
                response = HttpUtility.CreateHttpResponse(request, CreateWorkspace(string.IsNullOrEmpty(name) ? "Workspace" : name));
            }

            _publisher.PublishResponse(response);
        }

        private AuthWorkspace CreateWorkspace(string name)
        {
            var workspace = new AuthWorkspace(Guid.NewGuid().ToString(), name, true, false);
            lock (_workspaces)
            {
                _workspaces.Add(workspace);
            }

            var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { type = "WorkspaceCreated", workspace }));
            foreach (var listener in _listeners)
            {
                SendAsync(listener.Key, listener.Value, message).GetAwaiter().GetResult();
            }

            return workspace;
        }

        private static async Task SendAsync(WebSocket socket, SemaphoreSlim sendLock, byte[] message)
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
