/*
 * Turns an AuthResult into either an Error or a usable value for tag-rule operations. Checks run
 * in layers. First the auth status must be OK. Next a workspace must be present, and it must be
 * allowed either by the policies for a given action or by a resource checker. Last the workspace
 * must be known to the AuthResult and, unless disabled workspaces are allowed, enabled. A null
 * Error means success; the ResultTuple forms carry either the error or the value.
 */
namespace NationalInstruments.Skyline.TagRuleEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;
    using NationalInstruments.Skyline.SkylineUtilities;
    using NationalInstruments.Skyline.SkylineUtilities.Auth;
    using NationalInstruments.Skyline.MessageBus;
    using NationalInstruments.Skyline.MessageBus.Auth;
    using NationalInstruments.Skyline.MessageBus.Errors;
    using NationalInstruments.Skyline.MessageBus.Interfaces;

    internal static class Authorization
    {
        /// <summary>
        /// A null givenWorkspace falls back to the caller's default workspace Id. For example,
        /// passing null when the default workspace has Id A validates A and returns A. When
        /// requiredAction is null, only the status and workspace checks apply.
        /// </summary>
        public static ResultTuple<string> ValidateAuthAndNormalizeWorkspace([NotNull] AuthResult authResult, string givenWorkspace, string requiredAction = null, bool allowDisabled = true)
        {
            // The null-conditional access means a null authResult does not throw here; it reaches
            // ValidateAuth, which reports Unauthorized.
            var normalizedWorkspace = givenWorkspace ?? authResult?.DefaultWorkspace?.Id;
            var error = ValidateAuth(authResult, normalizedWorkspace, requiredAction, allowDisabled);
            return error != null ? new ResultTuple<string>(error) : new ResultTuple<string>(normalizedWorkspace);
        }

        public static Error ValidateAuth([NotNull] AuthResult authResult, string workspaceId, string requiredAction = null, bool allowDisabled = true)
        {
            var error = ValidateAuthStatus(authResult);
            if (error != null)
            {
                return error;
            }

            // A missing workspace is reported as Unauthorized, not UnknownWorkspace. The policy
            // check runs only when an action is given.
            if (workspaceId is null
                || (requiredAction != null && !PolicyEvaluator.IsAllowed(new ResourceId(workspaceId), requiredAction, authResult.Policies)))
            {
                return new Error(WebServicesErrorCodes.Unauthorized);
            }

            return ValidateWorkspace(authResult, workspaceId, allowDisabled);
        }

        /// <summary>
        /// This overload skips the status check and relies on the resource checker, which it calls
        /// with an empty string and the workspace Id.
        /// </summary>
        public static Error ValidateAuth(AuthResult authResult, string workspaceId, [NotNull] IResourceChecker resourceChecker, bool allowDisabled = true)
        {
            if (workspaceId is null || !resourceChecker.IsAllowed(string.Empty, workspaceId))
            {
                return new Error(WebServicesErrorCodes.Unauthorized);
            }

            return ValidateWorkspace(authResult, workspaceId, allowDisabled);
        }

        /// <summary>
        /// An unknown workspace returns UnknownWorkspace with its Id. A disabled workspace is
        /// rejected with WorkspaceDisabled only when allowDisabled is false.
        /// </summary>
        public static Error ValidateWorkspace(AuthResult authResult, string workspaceId, bool allowDisabled = true)
        {
            var workspace = authResult.GetWorkspace(workspaceId);
            if (workspace is null)
            {
                return new Error(SkylineErrorCodes.UnknownWorkspace, workspaceId);
            }

            if (!allowDisabled && !workspace.Enabled)
            {
                return new Error(SkylineErrorCodes.WorkspaceDisabled, workspaceId);
            }

            return null;
        }

        /// <summary>
        /// Returns the resource patterns for which the policies allow the action. An empty set
        /// becomes Unauthorized, so a successful result always holds at least one entry.
        /// </summary>
        public static ResultTuple<IEnumerable<ResourceId>> ValidateAuthAndFindAllowedResources([NotNull] AuthResult authResult, string requiredAction)
        {
            var error = ValidateAuthStatus(authResult);
            if (error != null)
            {
                return new ResultTuple<IEnumerable<ResourceId>>(error);
            }

            var resourceIds = PolicyEvaluator.GetResourcePattern(requiredAction, authResult.Policies);
            if (!resourceIds.Any())
            {
                return new ResultTuple<IEnumerable<ResourceId>>(new Error(WebServicesErrorCodes.Unauthorized));
            }

            return new ResultTuple<IEnumerable<ResourceId>>(resourceIds);
        }

        /// <summary>
        /// A null AuthResult and every status other than OK both map to the same Unauthorized
        /// error.
        /// </summary>
        public static Error ValidateAuthStatus(AuthResult authResult)
        {
            if (authResult is null || authResult.Status != AuthResult.AuthStatus.OK)
            {
                return new Error(WebServicesErrorCodes.Unauthorized);
            }

            return null;
        }

        public static ResultTuple<IResourceChecker> GetReadPrivilegeChecker(AuthResult authResult)
        {
            return GetPrivilegeChecker(authResult, AuthorizationActions.Read);
        }

        public static ResultTuple<IResourceChecker> GetUpdatePrivilegeChecker(AuthResult authResult)
        {
            return GetPrivilegeChecker(authResult, AuthorizationActions.Update);
        }

        public static ResultTuple<IResourceChecker> GetDeletePrivilegeChecker(AuthResult authResult)
        {
            return GetPrivilegeChecker(authResult, AuthorizationActions.Delete);
        }

        /// <summary>
        /// Passes through whichever side of ResourceChecker.FromAuthResult's result is set, the
        /// error or the checker, unchanged.
        /// </summary>
        public static ResultTuple<IResourceChecker> GetPrivilegeChecker(AuthResult authResult, string requiredAction)
        {
            var checkerResult = ResourceChecker.FromAuthResult(authResult, requiredAction);
            return checkerResult.HasError
                ? new ResultTuple<IResourceChecker>(checkerResult.Error)
                : new ResultTuple<IResourceChecker>(checkerResult.Result);
        }

        /// <summary>
        /// The Select is deferred, so each workspace is wrapped in a ResourceId only when the
        /// result is enumerated. A null sequence makes LINQ throw ArgumentNullException.
        /// </summary>
        public static IEnumerable<ResourceId> GetResourceIds(IEnumerable<string> workspaces)
        {
            return workspaces.Select(workspace => new ResourceId(workspace));
        }
    }
}
