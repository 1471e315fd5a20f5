// Stand-in for the Skyline utilities library's policy evaluation (not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;

namespace NationalInstruments.Skyline.SkylineUtilities.Auth
{
    /// <summary>A resource in a workspace; an empty id stands for the workspace as a whole.</summary>
    public class ResourceId
    {
        public ResourceId(string workspace, string id = "")
        {
            Workspace = workspace;
            Id = id ?? string.Empty;
        }

        public string Workspace { get; }

        public string Id { get; }
    }

    public interface IResourceChecker
    {
        bool IsAllowed(string resourceId, string workspaceId);
    }

    /// <summary>Answers whether one action is allowed, over the policies of an authenticated caller.</summary>
    public class ResourceChecker : IResourceChecker
    {
        private readonly string _action;
        private readonly IEnumerable<AuthPolicy> _policies;

        private ResourceChecker(string action, IEnumerable<AuthPolicy> policies)
        {
            _action = action;
            _policies = policies;
        }

        public static ResultTuple<ResourceChecker> FromAuthResult(AuthResult authResult, string action)
        {
            return authResult == null || authResult.Status != AuthResult.AuthStatus.OK
                ? new ResultTuple<ResourceChecker>(new Error(WebServicesErrorCodes.Unauthorized))
                : new ResultTuple<ResourceChecker>(new ResourceChecker(action, authResult.Policies));
        }

        public bool IsAllowed(string resourceId, string workspaceId)
        {
            return PolicyEvaluator.IsAllowed(new ResourceId(workspaceId, resourceId), _action, _policies);
        }
    }

    /// <summary>
    /// A statement allows an action when one of its actions matches it ("*" and "tagrule:*" are
    /// wildcards), its workspace is "*" or the resource's, and its resources hold "*" or the id.
    /// </summary>
    public static class PolicyEvaluator
    {
        public static bool IsAllowed(ResourceId resource, string action, IEnumerable<AuthPolicy> policies)
        {
            return Allowing(action, policies).Any(s =>
                (s.Workspace == "*" || s.Workspace == resource.Workspace)
                && (resource.Id.Length == 0 || s.Resources.Contains("*") || s.Resources.Contains(resource.Id)));
        }

        /// <summary>The workspaces (possibly "*") in which the action is allowed.</summary>
        public static IEnumerable<ResourceId> GetResourcePattern(string action, IEnumerable<AuthPolicy> policies)
        {
            return Allowing(action, policies).Select(s => s.Workspace).Distinct().Select(w => new ResourceId(w)).ToList();
        }

        /// <summary>A predicate, which MongoDB can translate, that the selected workspace is allowed.</summary>
        public static Expression<Func<T, bool>> ToLambda<T>(Expression<Func<T, string>> workspaceSelector, IEnumerable<ResourceId> allowed)
        {
            var workspaces = allowed.Select(r => r.Workspace).Distinct().ToList();
            Expression body = workspaces.Contains("*")
                ? Expression.Constant(true)
                : Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { typeof(string) },
                    Expression.Constant(workspaces, typeof(IEnumerable<string>)), workspaceSelector.Body);
            return Expression.Lambda<Func<T, bool>>(body, workspaceSelector.Parameters);
        }

        private static IEnumerable<AuthStatement> Allowing(string action, IEnumerable<AuthPolicy> policies)
        {
            return (policies ?? Enumerable.Empty<AuthPolicy>()).SelectMany(p => p.Statements)
                .Where(s => s.Actions.Any(a => a == "*" || string.Equals(a, action, StringComparison.OrdinalIgnoreCase)
                    || (a.EndsWith(":*", StringComparison.Ordinal) && action.StartsWith(a[..^1], StringComparison.OrdinalIgnoreCase))));
        }
    }
}
