// Stand-in for the web server in front of the services: an HttpListener on a loopback URL that
// turns /<service>/... requests into HttpRequest messages, and /bus/<MessageName> into bus messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineUtilities.Http
{
    /// <summary>
    /// POST /bus/&lt;MessageName&gt; publishes the body as that message with the x-ni-api-key header as
    /// its key: a request gets its reply's body (or {"error": ...} with the error's status), a
    /// broadcast or routed message gets 202. With x-ni-labview: true the bodies are in LabVIEW form.
    /// </summary>
    public sealed class WebGateway : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly InProcessMessageBus _bus;
        private readonly IReadOnlyDictionary<string, string> _services;
        private readonly ITraceLogger _traceLogger;

        public WebGateway(string url, IReadOnlyDictionary<string, string> services, InProcessMessageBus bus, ITraceLogger traceLogger)
        {
            Url = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
            _listener.Prefixes.Add(Url);
            _services = services;
            _bus = bus;
            _traceLogger = traceLogger;
        }

        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            _ = AcceptAsync();
        }

        public void Dispose() => _listener.Close();

        private async Task AcceptAsync()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = await _listener.GetContextAsync().ConfigureAwait(false);
                    _ = Task.Run(() => ServeAsync(context));
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
            }
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.Trim('/');
                if (path == "niuser/v1/events" && context.Request.IsWebSocketRequest)
                {
                    await ServeEventsAsync(context).ConfigureAwait(false);
                    return;
                }

                var body = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync().ConfigureAwait(false);
                if (path.StartsWith("bus/", StringComparison.Ordinal) && context.Request.HttpMethod == "POST")
                {
                    Publish(context, path.Substring(4), body);
                }
                else
                {
                    Forward(context, path, body);
                }
            }
            catch (Exception ex)
            {
                _traceLogger.Error($"Web gateway: {ex}");
                Write(context.Response, 500, null, null);
            }
        }

        private async Task ServeEventsAsync(HttpListenerContext context)
        {
            var service = UserServicesStandIn.Current;
            if (service == null || service.Authenticate(context.Request.Headers[HttpRouter.ApiKeyHeader]).Status != AuthResult.AuthStatus.OK)
            {
                Write(context.Response, 401, null, null);
                return;
            }

            var socket = await context.AcceptWebSocketAsync(null).ConfigureAwait(false);
            await service.ServeEventsAsync(socket.WebSocket).ConfigureAwait(false);
        }

        private void Forward(HttpListenerContext context, string path, string body)
        {
            if (!_services.TryGetValue(path.Split('/')[0], out var queue))
            {
                Write(context.Response, 404, null, null);
                return;
            }

            var request = new HttpRequest(queue, context.Request.HttpMethod, path + context.Request.Url.Query,
                context.Request.Headers.AllKeys.ToDictionary(k => k, k => context.Request.Headers[k]), body).ToGenericMessage();
            var reply = _bus.Request(request)?.ToHttpResponse();
            if (reply == null)
            {
                Write(context.Response, 504, null, null);
                return;
            }

            Write(context.Response, reply.Body.StatusCode, reply.Body.ContentType, reply.Body.Text);
        }

        private void Publish(HttpListenerContext context, string messageName, string body)
        {
            var queue = _bus.SubscribersOf(messageName).FirstOrDefault();
            if (queue == null)
            {
                Write(context.Response, 404, null, null);
                return;
            }

            var labview = string.Equals(context.Request.Headers["x-ni-labview"], "true", StringComparison.OrdinalIgnoreCase);
            var message = new GenericMessage
            {
                MessageName = messageName,
                Kind = messageName.EndsWith("Broadcast", StringComparison.Ordinal) ? MessageKind.Broadcast
                    : messageName.EndsWith("Request", StringComparison.Ordinal) ? MessageKind.Request : MessageKind.Routed,
                RoutingParam = queue,
                ContentType = "application/json",
                BodyBytes = Encoding.UTF8.GetBytes(string.IsNullOrWhiteSpace(body) ? "{}" : body)
            };
            message.Header.ApiKey = context.Request.Headers[HttpRouter.ApiKeyHeader];
            if (labview)
            {
                _bus.GetLvConversion(messageName)?.FromLv(message);
            }

            if (message.Kind != MessageKind.Request)
            {
                _bus.Send(message);
                Write(context.Response, 202, null, null);
                return;
            }

            message.ReplyTo = "WebGateway";
            var reply = _bus.Request(message);
            if (reply == null)
            {
                Write(context.Response, 504, null, null);
            }
            else if (reply.Error != null)
            {
                var error = JsonConvert.SerializeObject(HttpUtility.ErrorBody(new HttpError(reply.Error)), HttpUtility.JsonSettings);
                Write(context.Response, (int)(reply.Error.Code?.HttpStatusCode ?? HttpStatusCode.InternalServerError), "application/json", error);
            }
            else
            {
                if (labview)
                {
                    _bus.GetLvConversion(reply.MessageName)?.ToLv(reply);
                }

                Write(context.Response, 200, "application/json", reply.BodyString);
            }
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string body)
        {
            response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = contentType ?? "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            response.Close();
        }
    }
}
