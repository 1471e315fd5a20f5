// Stand-in for the message library of the web server's HTTP messages (not available here).
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages
{
    public class HttpRequestBody
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>The URL path without the leading slash, e.g. nitagrule/v1/rules.</summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("headers")]
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        [JsonProperty("body")]
        public string Text { get; set; }
    }

    /// <summary>An HTTP request that the web server hands to a service over the bus.</summary>
    [Message(Name = Name)]
    public class HttpRequest : JsonRequest<HttpRequestBody>
    {
        public const string Name = "HttpRequest";

        public HttpRequest(GenericMessage message)
            : base(message)
        {
        }

        public HttpRequest(string routingParam, string method, string path, Dictionary<string, string> headers, string text)
            : base(Name, routingParam)
        {
            Body.Method = method;
            Body.Path = path;
            Body.Headers = headers;
            Body.Text = text;
        }

        /// <summary>A header's value, matched case-insensitively, or null.</summary>
        public string GetHeader(string name)
        {
            foreach (var header in Body.Headers ?? new Dictionary<string, string>())
            {
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }

            return null;
        }
    }

    public class HttpResponseBody
    {
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("body")]
        public string Text { get; set; }
    }

    /// <summary>The reply to an <see cref="HttpRequest"/> that the web server writes back.</summary>
    [Message(Name = Name)]
    public class HttpResponse : JsonResponse<HttpResponseBody>
    {
        public const string Name = "HttpResponse";

        public HttpResponse(GenericMessage message)
            : base(message)
        {
        }

        public HttpResponse(IRoutingSource request, int statusCode, string contentType, string text)
            : base(Name, request)
        {
            Body.StatusCode = statusCode;
            Body.ContentType = contentType;
            Body.Text = text;
        }
    }

    public static class MessageExtensions
    {
        public static HttpRequest ToHttpRequest(this GenericMessage generic)
        {
            return generic.MessageName == HttpRequest.Name ? new HttpRequest(generic) : null;
        }

        public static HttpResponse ToHttpResponse(this GenericMessage generic)
        {
            return generic.MessageName == HttpResponse.Name ? new HttpResponse(generic) : null;
        }
    }
}
