// Stand-in for the Skyline utilities library's HTTP router (not available here).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages;

namespace NationalInstruments.Skyline.SkylineUtilities.Http
{
    /// <summary>The variables a URL template bound, e.g. id in rules/{id}.</summary>
    public class UriTemplateMatch
    {
        public UriTemplateMatch(NameValueCollection boundVariables)
        {
            BoundVariables = boundVariables;
        }

        public NameValueCollection BoundVariables { get; }
    }

    public class RouteMatch
    {
        public RouteMatch(int version, UriTemplateMatch uriTemplateMatch)
        {
            Version = version;
            UriTemplateMatch = uriTemplateMatch;
        }

        /// <summary>The API version from {version}, or the router's default version.</summary>
        public int Version { get; }

        public UriTemplateMatch UriTemplateMatch { get; }
    }

    /// <summary>
    /// Routes HTTP requests by method and URL template. Routes added with AddRouteAuth need a known
    /// key in the x-ni-api-key header; the handler gets the caller's <see cref="AuthResult"/>.
    /// </summary>
    public class HttpRouter
    {
        public const string ApiKeyHeader = "x-ni-api-key";

        private readonly ITraceLogger _traceLogger;
        private readonly int _defaultVersion;
        private readonly List<(HttpMethod Method, Regex Template, Func<HttpRequest, RouteMatch, HttpResponse> Handler)> _routes =
            new List<(HttpMethod, Regex, Func<HttpRequest, RouteMatch, HttpResponse>)>();

        public HttpRouter(ITraceLogger traceLogger, int defaultVersion)
        {
            _traceLogger = traceLogger;
            _defaultVersion = defaultVersion;
        }

        public void AddRoute(HttpMethod method, string template, Func<HttpRequest, RouteMatch, HttpResponse> handler)
        {
            var pattern = Regex.Replace(Regex.Escape(template.Trim('/')), @"\\\{(\w+)}", "(?<$1>[^/]+)");
            _routes.Add((method, new Regex("^" + pattern + "$", RegexOptions.IgnoreCase), handler));
        }

        public void AddRouteAuth(HttpMethod method, string template, Func<HttpRequest, RouteMatch, AuthResult, HttpResponse> handler)
        {
            AddRoute(method, template, (request, match) =>
            {
                var authResult = UserServicesStandIn.Current?.Authenticate(request.GetHeader(ApiKeyHeader)) ?? AuthResult.Unauthorized;
                return authResult.Status == AuthResult.AuthStatus.OK
                    ? handler(request, match, authResult)
                    : HttpUtility.CreateHttpResponse(request, new Error(WebServicesErrorCodes.Unauthorized));
            });
        }

        /// <summary>Runs the matching route: 404 when no template matches, 405 when only the method differs.</summary>
        public HttpResponse ExecuteRoute(HttpRequest request)
        {
            var path = (request.Body.Path ?? string.Empty).Split('?')[0].Trim('/');
            var methodMatched = false;
            foreach (var route in _routes)
            {
                var match = route.Template.Match(path);
                if (!match.Success || !TryGetVersion(match, out var version))
                {
                    continue;
                }

                if (!string.Equals(route.Method.ToString(), request.Body.Method, StringComparison.OrdinalIgnoreCase))
                {
                    methodMatched = true;
                    continue;
                }

                var variables = new NameValueCollection();
                foreach (var name in route.Template.GetGroupNames().Where(n => !int.TryParse(n, out _)))
                {
                    variables[name] = Uri.UnescapeDataString(match.Groups[name].Value);
                }

                try
                {
                    return route.Handler(request, new RouteMatch(version, new UriTemplateMatch(variables)));
                }
                catch (Exception ex)
                {
                    _traceLogger.Error($"Unhandled exception in {request.Body.Method} {path}: {ex}");
                    return HttpUtility.CreateHttpResponse(request, new Error(SkylineErrorCodes.InternalServiceError));
                }
            }

            return methodMatched
                ? HttpUtility.CreateHttpResponse(request, new Error(WebServicesErrorCodes.MethodNotAllowed, request.Body.Method, path))
                : HttpUtility.CreateHttpResponse(request, new Error(WebServicesErrorCodes.NotFound, path));
        }

        private bool TryGetVersion(Match match, out int version)
        {
            var group = match.Groups["version"];
            version = _defaultVersion;
            return !group.Success || int.TryParse(group.Value, out version);
        }
    }
}
