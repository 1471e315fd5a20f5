/*
 * Shapes the HTTP create-rule response body as a single Id string.
 */
namespace NationalInstruments.Skyline.TagRuleEngine.Http.Responses
{
    class HttpCreateRuleResponse
    {
        public string Id { get; set; }
    }
}
