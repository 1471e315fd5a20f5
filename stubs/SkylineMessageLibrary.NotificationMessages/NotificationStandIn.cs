// Stand-in for the notification service: creates and lists notification strategies, address
// groups and message templates, giving each a new id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.Shared.Service;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.NotificationMessages
{
    public sealed class NotificationStandIn : BusStandIn
    {
        private static readonly ErrorCode InvalidObject = ErrorCode.Register(
            "Notification", "InvalidObject", "The {0} is not valid: {1}", HttpStatusCode.BadRequest);

        private readonly List<NotificationStrategy> _strategies = new List<NotificationStrategy>();
        private readonly List<AddressGroup> _addressGroups = new List<AddressGroup>();
        private readonly List<MessageTemplate> _messageTemplates = new List<MessageTemplate>();

        public NotificationStandIn(InProcessMessageBus bus)
            : base(NotificationServiceNames.RoutingParam, bus)
        {
            Queue.Register(NotificationGetNotificationStrategiesRequest.Name, m => GetStrategies(m.ToNotificationGetNotificationStrategiesRequest()));
            Queue.Register(NotificationGetAddressGroupsRequest.Name, m =>
            {
                var request = m.ToNotificationGetAddressGroupsRequest();
                Publisher.PublishResponse(new NotificationGetAddressGroupsResponse(request, Select(_addressGroups, g => g.Id, request.Body.Ids)));
            });
            Queue.Register(NotificationGetMessageTemplatesRequest.Name, m =>
            {
                var request = m.ToNotificationGetMessageTemplatesRequest();
                Publisher.PublishResponse(new NotificationGetMessageTemplatesResponse(request, Select(_messageTemplates, t => t.Id, request.Body.Ids)));
            });
            Queue.Register(NotificationCreateAddressGroupRequest.Name, m =>
            {
                var request = m.ToNotificationCreateAddressGroupRequest();
                var group = request.Body.AddressGroup;
                var error = group == null ? new Error(InvalidObject, "address group", "it is missing.") : null;
                Publisher.PublishResponse(new NotificationCreateAddressGroupResponse(request, error == null ? Add(_addressGroups, group, g => g.Id = NewId()) : null, error));
            });
            Queue.Register(NotificationCreateMessageTemplateRequest.Name, m =>
            {
                var request = m.ToNotificationCreateMessageTemplateRequest();
                var template = request.Body.MessageTemplate;
                var error = template == null ? new Error(InvalidObject, "message template", "it is missing.") : null;
                Publisher.PublishResponse(new NotificationCreateMessageTemplateResponse(request, error == null ? Add(_messageTemplates, template, t => t.Id = NewId()) : null, error));
            });
            Queue.Register(NotificationCreateNotificationStrategyRequest.Name, m => CreateStrategy(m.ToNotificationCreateNotificationStrategyRequest()));
        }

        private static string NewId() => Guid.NewGuid().ToString("N");

        private static List<T> Select<T>(List<T> items, Func<T, string> id, List<string> ids)
        {
            lock (items)
            {
                return items.Where(i => ids == null || ids.Count == 0 || ids.Contains(id(i))).ToList();
            }
        }

        private static T Find<T>(List<T> items, Func<T, string> id, string value)
            where T : class
        {
            lock (items)
            {
                return items.FirstOrDefault(i => id(i) == value);
            }
        }

        private static T Add<T>(List<T> items, T item, Action<T> assignId)
        {
            assignId(item);
            lock (items)
            {
                items.Add(item);
            }

            return item;
        }

        private void GetStrategies(NotificationGetNotificationStrategiesRequest request)
        {
            var strategies = Select(_strategies, s => s.Id, request.Body.Ids);
            if (request.Body.ExpandConfigurations)
            {
                strategies = strategies.Select(s => new NotificationStrategy
                {
                    Id = s.Id,
                    DisplayName = s.DisplayName,
                    Description = s.Description,
                    Properties = s.Properties,
                    NotificationConfigurations = s.NotificationConfigurations.Select(c => new NotificationConfiguration
                    {
                        AddressGroupId = c.AddressGroupId,
                        AddressGroup = Find(_addressGroups, g => g.Id, c.AddressGroupId),
                        MessageTemplateId = c.MessageTemplateId,
                        MessageTemplate = Find(_messageTemplates, t => t.Id, c.MessageTemplateId)
                    }).ToList()
                }).ToList();
            }

            Publisher.PublishResponse(new NotificationGetNotificationStrategiesResponse(request, strategies));
        }

        /// <summary>Each configuration must name an existing address group and message template.</summary>
        private void CreateStrategy(NotificationCreateNotificationStrategyRequest request)
        {
            var strategy = request.Body.NotificationStrategy;
            var missing = strategy == null ? "it is missing."
                : strategy.NotificationConfigurations?.Where(c =>
                        Find(_addressGroups, g => g.Id, c.AddressGroupId) == null
                        || Find(_messageTemplates, t => t.Id, c.MessageTemplateId) == null)
                    .Select(c => $"configuration ({c.AddressGroupId}, {c.MessageTemplateId}) names an unknown address group or message template.")
                    .FirstOrDefault();
            var error = missing == null ? null : new Error(InvalidObject, "notification strategy", missing);
            Publisher.PublishResponse(new NotificationCreateNotificationStrategyResponse(request, error == null ? Add(_strategies, strategy, s => s.Id = NewId()) : null, error));
        }
    }
}
