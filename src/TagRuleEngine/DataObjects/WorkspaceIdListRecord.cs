using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    /// <summary>
    /// A record of when the workspace id list was recorded.
    /// </summary>
    public class WorkspaceIdListRecord
    {
        /// <summary>
        /// <inheritdoc cref="DataServiceMessages.WorkspaceIdList.Id" path="///node()[not(self::example)]"/>
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        /// <summary>
        /// A set, so duplicate workspace ids are stored only once.
        /// </summary>
        public HashSet<string> WorkspaceIds { get; set; }
    }
}
