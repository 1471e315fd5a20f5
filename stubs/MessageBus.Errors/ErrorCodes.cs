// Stand-in for the message bus library's shared error codes (not available here).
using System.Net;

namespace NationalInstruments.Skyline.MessageBus.Errors
{
    public static class SkylineErrorCodes
    {
        public static readonly ErrorCode InternalServiceError = ErrorCode.Register(
            "Skyline", "InternalServiceError", "An internal service error occurred.", HttpStatusCode.InternalServerError);

        public static readonly ErrorCode OneOrMoreErrorsOccurred = ErrorCode.Register(
            "Skyline", "OneOrMoreErrorsOccurred", "One or more errors occurred. See the contained list for details of each error.", HttpStatusCode.BadRequest);

        public static readonly ErrorCode UnknownWorkspace = ErrorCode.Register(
            "Skyline", "UnknownWorkspace", "The workspace '{0}' does not exist.", HttpStatusCode.NotFound);

        public static readonly ErrorCode WorkspaceDisabled = ErrorCode.Register(
            "Skyline", "WorkspaceDisabled", "The workspace '{0}' is disabled.", HttpStatusCode.Conflict);
    }

    public static class WebServicesErrorCodes
    {
        public static readonly ErrorCode Unauthorized = ErrorCode.Register(
            "WebServices", "Unauthorized", "Unauthorized.", HttpStatusCode.Unauthorized);

        public static readonly ErrorCode InvalidRequestBody = ErrorCode.Register(
            "WebServices", "InvalidRequestBody", "The request body is missing or not valid: {0}", HttpStatusCode.BadRequest);

        public static readonly ErrorCode NotFound = ErrorCode.Register(
            "WebServices", "NotFound", "No resource was found at '{0}'.", HttpStatusCode.NotFound);

        public static readonly ErrorCode MethodNotAllowed = ErrorCode.Register(
            "WebServices", "MethodNotAllowed", "The method {0} is not allowed at '{1}'.", HttpStatusCode.MethodNotAllowed);
    }
}
