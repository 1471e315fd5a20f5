// Stand-in for the WebSocket utilities library's user-service event client (not available here).
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.Shared.Service;
using NationalInstruments.Skyline.SkylineUtilities.Http;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Skyline.WebSocketUtilities
{
    /// <summary>
    /// ConnectAsync builds a ws address by replacing http in the gateway address (so https becomes
    /// wss) and appending niuser/v1/events. It then loops connect-and-listen with the API key
    /// header until CloseAsync cancels the shared token. Each message is assembled from 4096-byte
    /// chunks and parsed as JSON, and type WorkspaceCreated raises the event; handler exceptions
    /// are logged. A WebSocketException on the first attempt propagates; later ones are logged and
    /// retried after the reconnect interval.
    /// </summary>
    public class ClientWebSocketFactory
    {
        public ClientWebSocket Create() => new ClientWebSocket();
    }

    public class WorkspaceCreatedEventArgs : EventArgs
    {
        public WorkspaceCreatedEventArgs(AuthWorkspace workspace)
        {
            Workspace = workspace;
        }

        public AuthWorkspace Workspace { get; }
    }

    /// <summary>
    /// Listens to the user service's event stream (niuser/v1/events on the web gateway) and raises
    /// WorkspaceCreated. ConnectAsync runs until CloseAsync; a dropped connection is opened again
    /// after the reconnect interval. A failure of the first connect is thrown.
    /// </summary>
    public sealed class UserServicesWebSocketClient : IDisposable
    {
        private readonly ClientWebSocketFactory _factory;
        private readonly TimeSpan _reconnectInterval;
        private readonly ITraceLogger _traceLogger;
        private readonly string _apiKey;
        private readonly CancellationTokenSource _closing = new CancellationTokenSource();

        public UserServicesWebSocketClient(ClientWebSocketFactory factory, IUserServicesFacade userServices, TimeSpan reconnectInterval, ITraceLogger traceLogger, string apiKey)
        {
            _factory = factory;
            _reconnectInterval = reconnectInterval;
            _traceLogger = traceLogger;
            _apiKey = apiKey;
        }

        public event EventHandler<WorkspaceCreatedEventArgs> WorkspaceCreated;

        public async Task ConnectAsync()
        {
            var gateway = StandInSettings.Current?.WebGatewayUrl ?? throw new WebSocketException("The user service's address is not known.");
            var uri = new Uri(new Uri(gateway.Replace("http", "ws", StringComparison.OrdinalIgnoreCase)), "niuser/v1/events");
            for (var first = true; !_closing.IsCancellationRequested; first = false)
            {
                try
                {
                    using var socket = _factory.Create();
                    socket.Options.SetRequestHeader(HttpRouter.ApiKeyHeader, _apiKey);
                    await socket.ConnectAsync(uri, _closing.Token).ConfigureAwait(false);
                    await ListenAsync(socket).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (WebSocketException ex) when (!first)
                {
                    _traceLogger.Error($"The user service event connection failed: {ex.Message}");
                }

                try
                {
                    await Task.Delay(_reconnectInterval, _closing.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        public Task CloseAsync()
        {
            _closing.Cancel();
            return Task.CompletedTask;
        }

        public void Dispose() => _closing.Dispose();

        private async Task ListenAsync(WebSocket socket)
        {
            var buffer = new byte[4096];
            while (socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult received;
                do
                {
                    received = await socket.ReceiveAsync(buffer, _closing.Token).ConfigureAwait(false);
                    message.Write(buffer, 0, received.Count);
                }
                while (!received.EndOfMessage);

                if (received.MessageType == WebSocketMessageType.Close)
                {
                    return;
                }

                var json = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                if ((string)json["type"] == "WorkspaceCreated")
                {
                    Raise(json["workspace"].ToObject<AuthWorkspace>());
                }
            }
        }

        private void Raise(AuthWorkspace workspace)
        {
            try
            {
                WorkspaceCreated?.Invoke(this, new WorkspaceCreatedEventArgs(workspace));
            }
            catch (Exception ex)
            {
                _traceLogger.Error($"A WorkspaceCreated handler failed: {ex}");
            }
        }
    }
}
