// Stand-in for the tag services: keeps each tag and its current value from the ingestion
// broadcasts and answers tag and current-value queries.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.Shared.Service;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagCurrentValueMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineUtilities;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages
{
    public sealed class TagStandIn : BusStandIn
    {
        private readonly Dictionary<Tag, TimestampedValueWithAggregate> _tags = new Dictionary<Tag, TimestampedValueWithAggregate>();

        public TagStandIn(InProcessMessageBus bus)
            : base(TagInfoQueryTagsRequest.RoutingParam, bus)
        {
            Queue.Register(TagNewTagsIngestedBroadcast.Name, m => Ingest(m.ToTagNewTagsIngestedBroadcast()));
            Queue.Register(TagInfoQueryTagsRequest.Name, m => QueryTags(m.ToTagInfoQueryTagsRequest()));
            Queue.Register(TagCvQueryCurrentValuesByPathRequest.Name, m => QueryValues(m.ToTagCvQueryCurrentValuesByPathRequest()));
        }

        private void Ingest(TagNewTagsIngestedBroadcast broadcast)
        {
            lock (_tags)
            {
                foreach (var update in broadcast.Updates.Where(u => u.Tag?.Path != null))
                {
                    _tags.TryGetValue(update.Tag, out var current);
                    var latest = update.Updates.Prepend(current).Where(v => v != null).OrderBy(v => v.Timestamp).LastOrDefault();
                    _tags.Remove(update.Tag);
                    _tags[update.Tag] = latest;
                }
            }
        }

        private void QueryTags(TagInfoQueryTagsRequest request)
        {
            var query = request.Body;
            List<Tag> matches;
            lock (_tags)
            {
                matches = _tags.Keys.Where(t =>
                        (query.Workspaces == null || query.Workspaces.Count == 0 || query.Workspaces.Contains(t.Workspace))
                        && (query.Paths == null || query.Paths.Any(p => RegexUtility.IsWildcardQueryMatch(p, t.Path)))
                        && (query.Keywords == null || query.Keywords.All(k => t.Keywords?.Contains(k) == true))
                        && (query.Properties == null || query.Properties.All(p => t.Properties != null && t.Properties.TryGetValue(p.Key, out var v) && v == p.Value)))
                    .ToList();
            }

            var ordered = query.Descending ? matches.OrderByDescending(t => t.Path, StringComparer.Ordinal) : matches.OrderBy(t => t.Path, StringComparer.Ordinal);
            var page = ordered.Skip(Math.Max(query.Skip, 0)).Take(query.Take > 0 ? query.Take : int.MaxValue).ToList();
            Publisher.PublishResponse(new TagInfoQueryTagsResponse(request, page, matches.Count));
        }

        private void QueryValues(TagCvQueryCurrentValuesByPathRequest request)
        {
            var query = request.Body;
            var values = new List<TagCurrentValue>();
            lock (_tags)
            {
                foreach (var path in query.Paths ?? new List<string>())
                {
                    if (_tags.TryGetValue(new Tag { Path = path, Workspace = query.Workspace }, out var value) && value != null)
                    {
                        values.Add(new TagCurrentValue
                        {
                            Path = path,
                            Aggregates = query.IncludeAggregates ? value.Aggregates : null,
                            Current = new TimestampedValue { Timestamp = value.Timestamp, Value = value.Value }
                        });
                    }
                }
            }

            Publisher.PublishResponse(new TagCvQueryCurrentValuesByPathResponse(request, values));
        }
    }
}
