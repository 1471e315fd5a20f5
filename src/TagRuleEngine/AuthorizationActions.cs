/*
 * Holds the tag-rule action strings; Authorization uses Read, Update and Delete to build privilege
 * checkers, and Create is also defined here.
 */
namespace NationalInstruments.Skyline.TagRuleEngine
{
    internal class AuthorizationActions
    {
        public static readonly string Create = "tagrule:Create";

        public static readonly string Update = "tagrule:Update";

        public static readonly string Delete = "tagrule:Delete";

        public static readonly string Read = "tagrule:Read";
    }
}
