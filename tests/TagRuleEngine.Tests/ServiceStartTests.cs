using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    [Collection("service")]
    public class ServiceStartTests
    {
        /// <summary>
        /// This environment is shared with every other test class in the collection.
        /// </summary>
        private readonly TestEnvironment _service;

        public ServiceStartTests(ServiceFixture fixture)
        {
            _service = fixture.Environment;
        }

        [Fact]
        public void The_started_service_answers_its_root_version_and_can_write_routes()
        {
            // A null key sends no API key header. The root and version documents answer without
            // one, while can-write returns Unauthorized for a missing or unknown key.
            var root = _service.Send(HttpMethod.Get, "nitagrule", key: null);
            Assert.Equal(HttpStatusCode.OK, root.Status);
            Assert.Equal("23.5.1.49187", (string)root.Body["version"]);
            Assert.True((bool)root.Body["versionDictionary"]["v1"]["operations"]["writeRules"]["available"]);

            // The v1 document reports version 2 for readRules, and there is no v2 route.
            Assert.Equal(2, (int)_service.Send(HttpMethod.Get, "nitagrule/v1", key: null).Body["operations"]["readRules"]["version"]);
            Assert.Equal(HttpStatusCode.NotFound, _service.Send(HttpMethod.Get, "nitagrule/v2", key: null).Status);
            // The default key is AdminKey.
            Assert.Equal(HttpStatusCode.OK, _service.Send(HttpMethod.Get, "nitagrule/v1/can-write").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Get, "nitagrule/v1/can-write", key: null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Send(HttpMethod.Get, "nitagrule/v1/can-write", key: "unknown").Status);
        }

        [Fact]
        public void Migrations_bring_old_rules_to_the_current_shape_in_the_default_workspace()
        {
            // A fresh environment keeps the seeded database and this host apart from the shared
            // fixture.
            using var environment = new TestEnvironment();
            var ruleId = ObjectId.GenerateNewId();
            // The rule uses the old shape: a single Condition with DeadbandOffset and no severity,
            // a workspace value of "gone", and Version 1.
            var oldRule = new BsonDocument
            {
                { "_id", ruleId }, { "SearchPath", "minion-1.old" }, { "TagDataType", 1 },
                { "Condition", new BsonDocument { { "SetPoints", new BsonArray { "5" } }, { "Comparator", 3 }, { "DeadbandOffset", "1" } } },
                { "Disabled", false }, { "DisplayName", "old" }, { "Workspace", "gone" }, { "Version", 1 }
            };
            // A data_version record of 1 marks the stored data as being at version 1.
            var version = new BsonDocument { { "_id", ObjectId.GenerateNewId() }, { "Timestamp", DateTime.UtcNow }, { "Version", 1 } };
            WriteDatabase(environment, ("nitagrule.rules", oldRule), ("nitagrule.data_version", version));

            // The host reads the seeded file when it starts. The test expects DeadbandOffset
            // carried into deadband, a default severity of 2, and the workspace set to
            // DefaultWorkspace.
            using (new HostProcess(environment))
            {
                var rule = environment.Send(HttpMethod.Get, $"nitagrule/v1/rules/{ruleId}").Body;
                Assert.Equal("1", (string)rule["condition"]["deadband"]);
                Assert.Equal(2, (int)rule["condition"]["severityLevel"]);
                Assert.Equal(TestEnvironment.DefaultWorkspace, (string)rule["workspace"]);
            }

            // The file is read after the host has stopped.
            var versions = ReadDatabase(environment, "nitagrule.data_version");
            // The newest data_version record by timestamp must be version 4.
            Assert.Equal(4, versions.OrderBy(v => v["Timestamp"].ToUniversalTime()).Last()["Version"].AsInt32);
        }

        [Fact]
        public void Rules_survive_a_restart_of_the_host()
        {
            using var environment = new TestEnvironment();
            string id;
            // The first host creates the rule and the second host, on the same environment, must
            // still return it by id.
            using (new HostProcess(environment))
            {
                id = (string)environment.Send(HttpMethod.Post, "nitagrule/v1/rules", body: new
                {
                    searchPath = "minion-1.kept",
                    tagDataType = "INT",
                    conditions = new[] { new { setPoints = new[] { "3" }, comparator = "EQUAL", deadband = "0" } }
                }).Body["id"];
            }

            using (new HostProcess(environment))
            {
                var rule = environment.Send(HttpMethod.Get, $"nitagrule/v1/rules/{id}");
                Assert.Equal(HttpStatusCode.OK, rule.Status);
                Assert.Equal("minion-1.kept", (string)rule.Body["searchPath"]);
            }
        }

        private static string DatabaseFile(TestEnvironment environment) => Path.Combine(environment.DataDirectory, "mongo-standin.bson");

        private static void WriteDatabase(TestEnvironment environment, params (string Namespace, BsonDocument Document)[] documents)
        {
            // The file layout is one document with a "collections" array of {ns, documents}
            // entries. Here each namespace gets exactly one document.
            var collections = new BsonArray(documents.Select(d => new BsonDocument { { "ns", d.Namespace }, { "documents", new BsonArray { d.Document } } }));
            File.WriteAllBytes(DatabaseFile(environment), new BsonDocument("collections", collections).ToBson());
        }

        private static BsonDocument[] ReadDatabase(TestEnvironment environment, string ns)
        {
            // Single throws if the namespace is absent or appears more than once.
            return BsonSerializer.Deserialize<BsonDocument>(File.ReadAllBytes(DatabaseFile(environment)))["collections"].AsBsonArray
                .Single(c => c["ns"] == ns)["documents"].AsBsonArray.Select(d => d.AsBsonDocument).ToArray();
        }
    }
}
