using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    [Collection("service")]
    public class RuleApiTests
    {
        private readonly TestEnvironment _service;
        private readonly ServiceFixture _fixture;

        public RuleApiTests(ServiceFixture fixture)
        {
            _fixture = fixture;
            _service = fixture.Environment;
        }

        /// <summary>
        /// The condition lists the strategy id n1, which Duplicate expects to be absent from the
        /// copy. A null workspace is how
        /// Create_puts_a_rule_without_workspace_in_the_default_workspace lets the service choose
        /// the default.
        /// </summary>
        internal static object NewRule(string searchPath, string workspace = null, string displayName = "rule", string[] keywords = null, object properties = null)
        {
            return new
            {
                searchPath,
                tagDataType = "DOUBLE",
                displayName,
                description = "Watches " + searchPath,
                keywords = keywords ?? new string[0],
                properties = properties ?? new { },
                workspace,
                conditions = new[] { new { setPoints = new[] { "50" }, comparator = "GREATER_THAN", deadband = "5", severityLevel = 3, notificationStrategyIds = new[] { "n1" } } }
            };
        }

        private string Create(object rule, string key = TestEnvironment.AdminKey)
        {
            // Asserting OK here makes a failed create show up at once rather than as a confusing
            // read later.
            var created = _service.Send(HttpMethod.Post, "nitagrule/v1/rules", key, rule);
            Assert.Equal(HttpStatusCode.OK, created.Status);
            return (string)created.Body["id"];
        }

        /// <summary>
        /// The status is not checked, so a not-found error body is returned as if it were a rule.
        /// </summary>
        private JToken Get(string id) => _service.Send(HttpMethod.Get, $"nitagrule/v1/rules/{id}").Body;

        /// <summary>
        /// The GUID in N format adds 32 hex digits, keeping search paths apart from those of other
        /// tests sharing the service.
        /// </summary>
        private static string Unique(string name) => $"{name}-{Guid.NewGuid():N}";

        [Fact]
        public void Create_puts_a_rule_without_workspace_in_the_default_workspace()
        {
            var id = Create(NewRule("minion-1.created"));
            var rule = Get(id);
            Assert.Equal(TestEnvironment.DefaultWorkspace, (string)rule["workspace"]);
            // Over HTTP the comparator comes back as its name, unlike the numbers that LabVIEW
            // clients receive.
            Assert.Equal("GREATER_THAN", (string)rule["conditions"][0]["comparator"]);

            // The bus request wraps the rule in a rule member. An explicit workspace is kept as
            // given.
            var overBus = _service.Send(HttpMethod.Post, "bus/TagRuleEngineCreateRuleRequest", body: new { rule = NewRule("minion-1.bus", TestEnvironment.LabWorkspace) });
            Assert.Equal(TestEnvironment.LabWorkspace, (string)Get((string)overBus.Body["id"])["workspace"]);
        }

        [Fact]
        public void Get_returns_the_rule_over_http_and_over_the_bus()
        {
            var id = Create(NewRule("minion-1.get", displayName: "Get me"));
            Assert.Equal("Get me", (string)Get(id)["displayName"]);
            var overBus = _service.Send(HttpMethod.Post, "bus/TagRuleEngineGetRuleRequest", body: new { id });
            Assert.Equal("minion-1.get", (string)overBus.Body["rule"]["searchPath"]);
        }

        [Fact]
        public void Update_changes_only_the_given_fields_and_a_new_search_path_raises_the_version()
        {
            var id = Create(NewRule("minion-1.update", displayName: "before"));
            // The PUT body holds only some fields, and those not sent, such as the description and
            // conditions, keep their created values.
            Assert.Equal(HttpStatusCode.NoContent, _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{id}", body: new { displayName = "after", keywords = new[] { "k" } }).Status);
            var rule = Get(id);
            Assert.Equal("after", (string)rule["displayName"]);
            Assert.Equal("Watches minion-1.update", (string)rule["description"]);
            Assert.Equal("50", (string)rule["conditions"][0]["setPoints"][0]);
            // Changing only the display name and keywords leaves the stored Version at 1. Moving
            // the search path then raises it to 2, and the bus reply reports the same 2.
            Assert.Equal(1, StoredVersion(id));

            _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{id}", body: new { searchPath = "minion-1.moved" });
            Assert.Equal("minion-1.moved", (string)Get(id)["searchPath"]);
            Assert.Equal(2, StoredVersion(id));
            Assert.Equal(2, (int)_service.Send(HttpMethod.Post, "bus/TagRuleEngineGetRuleRequest", body: new { id }).Body["rule"]["version"]);

            // Over the bus, updates names which fields to apply, here only DISABLED, and the reply
            // is OK instead of No Content.
            var overBus = _service.Send(HttpMethod.Post, "bus/TagRuleEngineUpdateRuleRequest", body: new { id, updates = "DISABLED", disabled = true });
            Assert.Equal(HttpStatusCode.OK, overBus.Status);
            Assert.True((bool)Get(id)["disabled"]);
        }

        [Fact]
        public void Query_filters_by_text_keywords_properties_workspaces_and_tag_path_and_pages()
        {
            var tag = Unique("query");
            // Rules a and b live in the default workspace and c in the lab workspace. Their search
            // paths are {tag}.a.*, {tag}.b.temperature and {tag}.*.temperature.
            var a = Create(NewRule($"{tag}.a.*", displayName: "Pump pressure", keywords: new[] { "k1", "k2" }, properties: new { site = "A" }));
            var b = Create(NewRule($"{tag}.b.temperature", displayName: "Oven TEMPERATURE", keywords: new[] { "k1" }, properties: new JObject { ["site"] = "B", ["line.$cell%"] = "7" }));
            var c = Create(NewRule($"{tag}.*.temperature", TestEnvironment.LabWorkspace, displayName: "lab temperature", properties: new { site = "A" }));

            string[] Query(object filter, string key = TestEnvironment.AdminKey) =>
                _service.Send(HttpMethod.Post, "nitagrule/v1/query-rules", key, filter).Body["rules"].Select(r => (string)r["id"]).OrderBy(i => i).ToArray();
            string[] Ids(params string[] ids) => ids.OrderBy(i => i).ToArray();

            // The display name filter matches a substring regardless of case. Oven TEMPERATURE and
            // lab temperature match, while Pump pressure does not.
            Assert.Equal(Ids(b, c), Query(new { tagPath = $"{tag}.*", displayName = "temperature" }));
            // Every listed keyword must be present, in any order, so only a, with k1 and k2,
            // matches. Rule b has k1 alone.
            Assert.Equal(Ids(a), Query(new { tagPath = $"{tag}.*", keywords = new[] { "k2", "k1" } }));
            Assert.Equal(Ids(a, c), Query(new { tagPath = $"{tag}.*", properties = new { site = "A" } }));
            // A property key containing a dot, a dollar sign and a percent sign is stored,
            // returned and matched literally.
            Assert.Equal(Ids(b), Query(new { tagPath = $"{tag}.*", properties = new JObject { ["line.$cell%"] = "7" } }));
            Assert.Equal("7", (string)Get(b)["properties"]["line.$cell%"]);
            Assert.Equal(Ids(c), Query(new { tagPath = $"{tag}.*", workspaces = new[] { TestEnvironment.LabWorkspace } }));
            // The tag path is matched against each rule's wildcard search path.
            // {tag}.a.temperature fits {tag}.a.* and {tag}.*.temperature but not
            // {tag}.b.temperature.
            Assert.Equal(Ids(a, c), Query(new { tagPath = $"{tag}.a.temperature" }));
            Assert.Equal(Ids(b, c), Query(new { tagPath = $"{tag}.b.temperature" }));
            // The reader key also sees a, so the result is narrowed to b and c. That checks only
            // that c, in the lab workspace, stays hidden from the reader.
            Assert.Equal(Ids(b), Query(new { tagPath = $"{tag}.*" }, TestEnvironment.ReaderKey).Where(i => i == b || i == c).ToArray());
            // Each description is Watches followed by the search path. The upper-cased prefix
            // matches a and b regardless of case, and the workspace filter leaves out c.
            Assert.Equal(Ids(a, b), Query(new { description = tag.ToUpperInvariant(), workspaces = new[] { TestEnvironment.DefaultWorkspace } }));

            var page = _service.Send(HttpMethod.Post, "nitagrule/v1/query-rules", body: new { tagPath = $"{tag}.*", skip = 1, take = 1 }).Body;
            // With skip 1 and take 1 the page holds one rule, while totalCount still counts all 3
            // matches.
            Assert.Equal(3, (int)page["totalCount"]);
            Assert.Single(page["rules"]);

            // The bus filter names its flags as a comma-separated string. No tag path is given, so
            // the checks use contains rather than an exact list.
            var overBus = _service.Send(HttpMethod.Post, "bus/TagRuleEngineQueryRulesRequest", body: new { filter = new { filters = "PROPERTIES_MATCH, WORKSPACES", properties = new { site = "B" }, workspaces = new[] { TestEnvironment.DefaultWorkspace } } }).Body;
            Assert.Contains(b, overBus["rules"].Select(r => (string)r["id"]));
            Assert.DoesNotContain(a, overBus["rules"].Select(r => (string)r["id"]));
        }

        [Fact]
        public void Toggle_reports_toggled_and_missing_rules()
        {
            var id = Create(NewRule("minion-1.toggle"));
            // A freshly generated ObjectId is well formed but not stored, so it is reported as not
            // found instead of failing as an invalid id.
            var missing = ObjectId.GenerateNewId().ToString();
            var toggled = _service.Send(HttpMethod.Post, "nitagrule/v1/toggle-rules", body: new { ids = new[] { id, missing }, disabled = true }).Body;
            Assert.Equal(new[] { id }, toggled["toggled"].Select(t => (string)t));
            Assert.Equal(new[] { missing }, toggled["notFound"].Select(t => (string)t));
            Assert.True((bool)Get(id)["disabled"]);

            var overBus = _service.Send(HttpMethod.Post, "bus/TagRuleEngineToggleRulesRequest", body: new { ids = new[] { id }, disabled = false }).Body;
            Assert.Equal(new[] { id }, overBus["toggled"].Select(t => (string)t));
            Assert.False((bool)Get(id)["disabled"]);
        }

        [Fact]
        public void Duplicate_copies_rules_to_a_workspace_without_their_notification_strategies()
        {
            var id = Create(NewRule("minion-1.duplicate"));
            var missing = ObjectId.GenerateNewId().ToString();
            var duplicated = _service.Send(HttpMethod.Post, "nitagrule/v1/duplicate-rules", body: new { ids = new[] { id, missing }, workspace = TestEnvironment.LabWorkspace }).Body;
            // duplicatedIds maps each source id to the id of its copy.
            var copy = Get((string)duplicated["duplicatedIds"][id]);
            Assert.Equal(TestEnvironment.LabWorkspace, (string)copy["workspace"]);
            Assert.Equal("minion-1.duplicate", (string)copy["searchPath"]);
            Assert.Empty(copy["conditions"][0]["notificationStrategyIds"]);
            Assert.Equal(new[] { missing }, duplicated["failed"].Select(t => (string)t));
            // The missing id is listed under failed and also appears as a RuleNotFound inner
            // error.
            Assert.Equal("TagRuleEngine.RuleNotFound", (string)duplicated["error"]["innerErrors"][0]["name"]);
        }

        [Fact]
        public void Delete_gives_no_content_when_all_rules_go_and_lists_those_that_failed()
        {
            var one = Create(NewRule("minion-1.delete-one"));
            Assert.Equal(HttpStatusCode.NoContent, _service.Send(HttpMethod.Delete, $"nitagrule/v1/rules/{one}").Status);
            Assert.Equal(HttpStatusCode.NotFound, _service.Send(HttpMethod.Get, $"nitagrule/v1/rules/{one}").Status);

            var two = Create(NewRule("minion-1.delete-two"));
            var missing = ObjectId.GenerateNewId().ToString();
            // A batch that removes only some rules answers OK with deleted and failed lists
            // instead of No Content.
            var partly = _service.Send(HttpMethod.Post, "nitagrule/v1/delete-rules", body: new { ids = new[] { two, missing } });
            Assert.Equal(HttpStatusCode.OK, partly.Status);
            Assert.Equal(new[] { two }, partly.Body["deleted"].Select(t => (string)t));
            Assert.Equal(new[] { missing }, partly.Body["failed"].Select(t => (string)t));

            var three = Create(NewRule("minion-1.delete-three"));
            // A batch in which every rule is deleted answers No Content.
            Assert.Equal(HttpStatusCode.NoContent, _service.Send(HttpMethod.Post, "nitagrule/v1/delete-rules", body: new { ids = new[] { three }, deletionOption = "PRESERVE_ALL_INSTANCES" }).Status);
            var four = Create(NewRule("minion-1.delete-four"));
            var overBus = _service.Send(HttpMethod.Post, "bus/TagRuleEngineDeleteRulesRequest", body: new { ids = new[] { four } }).Body;
            Assert.Equal(new[] { four }, overBus["deleted"].Select(t => (string)t));
        }

        [Fact]
        public void Bad_ids_missing_rules_invalid_conditions_and_unauthorized_callers_get_their_errors()
        {
            var (status, body) = _service.Send(HttpMethod.Get, "nitagrule/v1/rules/not-an-id");
            // A malformed id on GET gives NotFound with RuleNotFound. The same id passed to
            // toggle-rules gives BadRequest with InvalidRuleId.
            Assert.Equal((HttpStatusCode.NotFound, "TagRuleEngine.RuleNotFound"), (status, (string)body["error"]["name"]));
            (status, body) = _service.Send(HttpMethod.Post, "nitagrule/v1/toggle-rules", body: new { ids = new[] { "not-an-id" }, disabled = true });
            Assert.Equal((HttpStatusCode.BadRequest, "TagRuleEngine.InvalidRuleId"), (status, (string)body["error"]["name"]));
            Assert.Equal(HttpStatusCode.NotFound, _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{ObjectId.GenerateNewId()}", body: new { displayName = "x" }).Status);

            (status, body) = _service.Send(HttpMethod.Post, "nitagrule/v1/rules", body: new { searchPath = "a", tagDataType = "STRING", conditions = new[] { new { setPoints = new[] { "5" }, comparator = "LESS_THAN", deadband = "0" } } });
            // A STRING rule is rejected for the LESS_THAN comparator with InvalidComparator.
            Assert.Equal((HttpStatusCode.BadRequest, "TagRuleEngine.InvalidComparator"), (status, (string)body["error"]["name"]));
            // A body with no search path or conditions and a body that is not JSON both give
            // BadRequest. An unknown key is refused with Unauthorized on HTTP and on the bus
            // alike.
            Assert.Equal(HttpStatusCode.BadRequest, _service.Send(HttpMethod.Post, "nitagrule/v1/rules", body: new { tagDataType = "INT" }).Status);
            Assert.Equal(HttpStatusCode.BadRequest, _service.Send(HttpMethod.Post, "nitagrule/v1/rules", body: "{ not json").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Post, "nitagrule/v1/rules", "unknown", NewRule("a")).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Post, "bus/TagRuleEngineGetRuleRequest", "unknown", new { id = "x" }).Status);

            var lab = Create(NewRule("minion-1.lab-only", TestEnvironment.LabWorkspace));
            // The reader key cannot see the lab workspace, so the rule reads as NotFound rather
            // than Unauthorized.
            Assert.Equal(HttpStatusCode.NotFound, _service.Send(HttpMethod.Get, $"nitagrule/v1/rules/{lab}", TestEnvironment.ReaderKey).Status);
        }

        [Fact]
        public void A_read_only_user_can_read_but_not_write()
        {
            var id = Create(NewRule("minion-1.read-only"));
            var reader = TestEnvironment.ReaderKey;
            Assert.Equal(HttpStatusCode.OK, _service.Send(HttpMethod.Get, $"nitagrule/v1/rules/{id}", reader).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Post, "nitagrule/v1/rules", reader, NewRule("minion-1.nope")).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{id}", reader, new { displayName = "x" }).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Delete, $"nitagrule/v1/rules/{id}", reader).Status);

            // The reader's toggle does not fail as a whole. Each refused id comes back as an inner
            // error carrying its resourceId, and the rule stays enabled.
            var toggle = _service.Send(HttpMethod.Post, "nitagrule/v1/toggle-rules", reader, new { ids = new[] { id }, disabled = true }).Body;
            Assert.Empty(toggle["toggled"]);
            Assert.Equal(id, (string)toggle["error"]["innerErrors"][0]["resourceId"]);
            Assert.Equal("WebServices.Unauthorized", (string)toggle["error"]["innerErrors"][0]["name"]);
            Assert.False((bool)Get(id)["disabled"]);
        }

        private int StoredVersion(string id)
        {
            var client = new MongoClient($"mongodb://127.0.0.1:{_fixture.Runner.StandIns.Database.Port}");
            var rules = client.GetDatabase("nitagrule").GetCollection<BsonDocument>("rules");
            return rules.Find(new BsonDocument("_id", ObjectId.Parse(id))).First()["Version"].AsInt32;
        }
    }
}
