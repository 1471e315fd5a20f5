// Stand-in for the alarm service: keeps alarm instances by alarm id, answers queries a page at a
// time and deletes instances by id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.Shared.Service;
using NationalInstruments.Skyline.SkylineMessageLibrary.AlarmsMessages;

namespace NationalInstruments.Skyline.Alarms.AlarmInstanceMessages
{
    public sealed class AlarmStandIn : BusStandIn
    {
        private static readonly ErrorCode MissingAlarmId = ErrorCode.Register(
            "Alarms", "MissingAlarmId", "An alarm ID is required.", HttpStatusCode.BadRequest);

        private static readonly ErrorCode InstanceNotFound = ErrorCode.Register(
            "Alarms", "InstanceNotFound", "The alarm instance '{0}' was not found.", HttpStatusCode.NotFound);

        private readonly List<AlarmInstance> _instances = new List<AlarmInstance>();
        private readonly int _pageSize;

        public AlarmStandIn(InProcessMessageBus bus, int pageSize)
            : base(AlarmServiceNames.RoutingParam, bus)
        {
            _pageSize = Math.Max(1, pageSize);
            Queue.Register(AlarmInstanceCreateOrUpdateRequest.Name, m => CreateOrUpdate(m.ToAlarmInstanceCreateOrUpdateRequest()));
            Queue.Register(AlarmInstanceQueryRequest.Name, m => Query(m.ToAlarmInstanceQueryRequest()));
            Queue.Register(AlarmInstanceDeleteByInstanceIdRequest.Name, m => Delete(m.ToAlarmInstanceDeleteByInstanceIdRequest()));
        }

        /// <summary>
        /// A raising transition updates the active instance of the alarm id or makes a new one; a
        /// clearing or closing one makes the active instance inactive; None changes nothing.
        /// </summary>
        private void CreateOrUpdate(AlarmInstanceCreateOrUpdateRequest request)
        {
            var update = request.Body;
            if (string.IsNullOrEmpty(update.AlarmId) || update.Transition == null)
            {
                Publisher.PublishResponse(new AlarmInstanceCreateOrUpdateResponse(request, null, new Error(MissingAlarmId)));
                return;
            }

            AlarmInstance instance;
            lock (_instances)
            {
                instance = _instances.FirstOrDefault(i => i.Active && i.AlarmId == update.AlarmId);
                var transition = update.Transition;
                if (transition.TransitionType == AlarmTransitionType.Set)
                {
                    if (instance == null)
                    {
                        instance = new AlarmInstance { InstanceId = Guid.NewGuid().ToString("N"), AlarmId = update.AlarmId, Active = true, CreatedBy = update.CreatedBy };
                        _instances.Add(instance);
                    }

                    instance.Workspace = update.Workspace ?? instance.Workspace;
                    instance.Condition = update.Condition ?? instance.Condition;
                    instance.DisplayName = update.DisplayName ?? instance.DisplayName;
                    instance.Description = update.Description ?? instance.Description;
                    instance.Resource = update.Resource ?? instance.Resource;
                    instance.ResourceType = update.ResourceType ?? instance.ResourceType;
                    instance.Properties = update.Properties ?? instance.Properties;
                    instance.Keywords = update.Keywords ?? instance.Keywords;
                    instance.NotificationStrategyIds = update.NotificationStrategyIds ?? instance.NotificationStrategyIds;
                    instance.CurrentSeverityLevel = transition.SeverityLevel;
                    instance.HighestSeverityLevel = Math.Max(instance.HighestSeverityLevel, transition.SeverityLevel);
                }
                else if (instance != null && transition.TransitionType != AlarmTransitionType.None)
                {
                    instance.Active = false;
                    instance.CurrentSeverityLevel = -1;
                }

                if (instance != null && transition.TransitionType != AlarmTransitionType.None)
                {
                    instance.Transitions.Add(transition);
                }
            }

            Publisher.PublishResponse(new AlarmInstanceCreateOrUpdateResponse(request, instance?.InstanceId));
        }

        private void Query(AlarmInstanceQueryRequest request)
        {
            var query = request.Body;
            var filter = query.Filter ?? new FilterDefinition();
            List<AlarmInstance> matches;
            lock (_instances)
            {
                matches = _instances.Where(i =>
                        (!filter.Filters.HasFlag(Filters.Properties) || (filter.Properties ?? new Dictionary<string, string>())
                            .All(p => i.Properties != null && i.Properties.TryGetValue(p.Key, out var value) && value == p.Value))
                        && (!filter.Filters.HasFlag(Filters.Active) || i.Active == filter.Active))
                    .ToList();
            }

            var take = query.Take > 0 ? Math.Min(query.Take, _pageSize) : _pageSize;
            Publisher.PublishResponse(new AlarmInstanceQueryResponse(request, matches.Skip(Math.Max(query.Skip, 0)).Take(take).ToList(), matches.Count));
        }

        private void Delete(AlarmInstanceDeleteByInstanceIdRequest request)
        {
            var deleted = new List<string>();
            Error error = null;
            lock (_instances)
            {
                foreach (var id in request.Body.InstanceIds ?? new List<string>())
                {
                    if (_instances.RemoveAll(i => i.InstanceId == id) > 0)
                    {
                        deleted.Add(id);
                    }
                    else
                    {
                        error ??= new Error(InstanceNotFound, id);
                    }
                }
            }

            Publisher.PublishResponse(new AlarmInstanceDeleteByInstanceIdResponse(request, deleted, error));
        }
    }
}
