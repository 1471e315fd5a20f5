// Stand-in for the Skyline utilities library's HTTP helpers (not available here).
using System.Collections.Generic;
using System.Net;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace NationalInstruments.Skyline.SkylineUtilities.Http
{
    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete
    }

    /// <summary>Builds HTTP replies and reads HTTP bodies as camelCase JSON with enums by name.</summary>
    public static class HttpUtility
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters = { new StringEnumConverter() }
        };

        public static HttpResponse CreateHttpResponse(HttpRequest request) => Create(request, HttpStatusCode.OK, null);

        public static HttpResponse CreateHttpResponse(HttpRequest request, HttpStatusCode status) => Create(request, status, null);

        public static HttpResponse CreateHttpResponse(HttpRequest request, object body) => Create(request, HttpStatusCode.OK, body);

        /// <summary>The error with the HTTP status registered for its code (500 when it has none).</summary>
        public static HttpResponse CreateHttpResponse(HttpRequest request, Error error)
        {
            return CreateHttpResponse(request, error, error.Code?.HttpStatusCode ?? HttpStatusCode.InternalServerError);
        }

        public static HttpResponse CreateHttpResponse(HttpRequest request, Error error, HttpStatusCode status)
        {
            return CreateHttpResponse(request, new HttpError(error), status);
        }

        public static HttpResponse CreateHttpResponse(HttpRequest request, HttpError error, HttpStatusCode status)
        {
            return Create(request, status, ErrorBody(error));
        }

        /// <summary>The body of an error reply: {"error": ...}.</summary>
        public static object ErrorBody(HttpError error) => new Dictionary<string, HttpError> { ["error"] = error };

        public static ResultTuple<T> DeserializeRequest<T>(HttpRequest request) => DeserializeRequest<T>(request, false);

        /// <summary>The body as T; an empty body gives null when allowed, else an error, as does invalid JSON.</summary>
        public static ResultTuple<T> DeserializeRequest<T>(HttpRequest request, bool allowEmptyBody)
        {
            try
            {
                var body = string.IsNullOrWhiteSpace(request.Body.Text)
                    ? default
                    : JsonConvert.DeserializeObject<T>(request.Body.Text, JsonSettings);
                if (body == null && !allowEmptyBody)
                {
                    return new ResultTuple<T>(new Error(WebServicesErrorCodes.InvalidRequestBody, "the body is empty."));
                }

                return new ResultTuple<T>(body);
            }
            catch (JsonException ex)
            {
                return new ResultTuple<T>(new Error(WebServicesErrorCodes.InvalidRequestBody, ex.Message));
            }
        }

        private static HttpResponse Create(HttpRequest request, HttpStatusCode status, object body)
        {
            return new HttpResponse(request, (int)status, body == null ? null : "application/json",
                body == null ? null : JsonConvert.SerializeObject(body, JsonSettings));
        }
    }

    /// <summary>The body of a service's root endpoint: its version and the operations of each API version.</summary>
    public class RootEndpointResponse
    {
        public string Version { get; set; }

        public Dictionary<string, object> VersionDictionary { get; set; }
    }

    /// <summary>The operations one API version offers.</summary>
    public abstract class OperationMap
    {
        public abstract Dictionary<string, Operation> Operations { get; set; }
    }

    public class Operation
    {
        public bool Available { get; set; }

        public int Version { get; set; }
    }
}
