/*
 * Checks that callers flagged as LabVIEW clients get a bus rule back with enums as integers and
 * with no null-valued members. It also checks that they can query with numeric filter flags. The
 * rule is created over HTTP on the shared service collection and then read and queried over the
 * bus with labview set.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    [Collection("service")]
    public class LabviewClientTests
    {
        private readonly TestEnvironment _service;

        public LabviewClientTests(ServiceFixture fixture)
        {
            _service = fixture.Environment;
        }

        [Fact]
        public void Labview_clients_send_and_receive_rules_with_enums_as_numbers_and_no_null_members()
        {
            // The origin property is not used by any other test here, so the later query finds
            // this rule alone and totalCount is 1.
            var id = (string)_service.Send(HttpMethod.Post, "nitagrule/v1/rules", body: RuleApiTests.NewRule("minion-1.labview", properties: new { origin = "lv" })).Body["id"];

            var (status, reply) = _service.Send(HttpMethod.Post, "bus/TagRuleEngineGetRuleRequest", body: new { id }, labview: true);
            Assert.Equal(HttpStatusCode.OK, status);
            var rule = reply["rule"];
            // For these clients the DOUBLE data type comes back as the number 1 and GREATER_THAN
            // as 3, where the HTTP API returns names.
            Assert.Equal(JTokenType.Integer, rule["tagDataType"].Type);
            Assert.Equal(1, (int)rule["tagDataType"]);
            Assert.Equal(3, (int)rule["conditions"][0]["comparator"]);
            Assert.DoesNotContain(((JObject)rule).Properties(), p => p.Value.Type == JTokenType.Null);

            // The filter flags are sent as the combined integer 16 | 32 = 48 instead of flag
            // names. The rules in the reply still carry numeric data types.
            var query = _service.Send(HttpMethod.Post, "bus/TagRuleEngineQueryRulesRequest", body: new { filter = new { filters = 16 | 32, properties = new { origin = "lv" }, workspaces = new[] { TestEnvironment.DefaultWorkspace } }, skip = 0, take = 10 }, labview: true).Body;
            Assert.Equal(id, (string)query["rules"].Single()["id"]);
            Assert.Equal(1, (int)query["totalCount"]);
            Assert.Equal(1, (int)query["rules"][0]["tagDataType"]);
        }
    }
}
