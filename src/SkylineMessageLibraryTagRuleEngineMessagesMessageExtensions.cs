/*
 * Adds GenericMessage extension methods that turn a raw bus message into the matching typed
 * tag-rule-engine wrapper. Each method compares MessageName with the target class's Name constant
 * and, on a match, wraps that same GenericMessage; otherwise it returns null, so callers can try
 * conversions in turn and test for null. CODE_ANALYSIS is defined because SuppressMessageAttribute
 * is conditional on that symbol and would otherwise be dropped from the compiled class.
 */
#define CODE_ANALYSIS

using System.Diagnostics.CodeAnalysis;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

/// <summary>
/// The class sits in the global namespace, so its extensions are usable without a using directive;
/// the attribute silences the analyzer rule against types outside a namespace.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1050:DeclareTypesInNamespaces")]
public static class SkylineMessageLibraryTagRuleEngineMessagesMessageExtensions
{
    /// <summary>
    /// String == is ordinal and case-sensitive, so "tagruleenginecreaterulerequest" does not match.
    /// Calling this on a null GenericMessage throws NullReferenceException when MessageName is
    /// read, because an extension call does not check its receiver.
    /// </summary>
    public static TagRuleEngineCreateRuleRequest ToTagRuleEngineCreateRuleRequest(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineCreateRuleRequest.Name ? new TagRuleEngineCreateRuleRequest(generic) : null;
    }

    public static TagRuleEngineCreateRuleResponse ToTagRuleEngineCreateRuleResponse(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineCreateRuleResponse.Name ? new TagRuleEngineCreateRuleResponse(generic) : null;
    }

    public static TagRuleEngineUpdateRuleRequest ToTagRuleEngineUpdateRuleRequest(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineUpdateRuleRequest.Name ? new TagRuleEngineUpdateRuleRequest(generic) : null;
    }

    public static TagRuleEngineUpdateRuleResponse ToTagRuleEngineUpdateRuleResponse(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineUpdateRuleResponse.Name ? new TagRuleEngineUpdateRuleResponse(generic) : null;
    }

    /// <summary>
    /// Same pattern for toggle requests: an exact name match yields a wrapper around this message,
    /// and any other name gives null.
    /// </summary>
    public static TagRuleEngineToggleRulesRequest ToTagRuleEngineToggleRulesRequest(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineToggleRulesRequest.Name ? new TagRuleEngineToggleRulesRequest(generic) : null;
    }

    public static TagRuleEngineToggleRulesResponse ToTagRuleEngineToggleRulesResponse(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineToggleRulesResponse.Name ? new TagRuleEngineToggleRulesResponse(generic) : null;
    }

    public static TagRuleEngineGetRuleRequest ToTagRuleEngineGetRuleRequest(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineGetRuleRequest.Name ? new TagRuleEngineGetRuleRequest(generic) : null;
    }

    public static TagRuleEngineGetRuleResponse ToTagRuleEngineGetRuleResponse(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineGetRuleResponse.Name ? new TagRuleEngineGetRuleResponse(generic) : null;
    }

    public static TagRuleEngineQueryRulesRequest ToTagRuleEngineQueryRulesRequest(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineQueryRulesRequest.Name ? new TagRuleEngineQueryRulesRequest(generic) : null;
    }

    public static TagRuleEngineQueryRulesResponse ToTagRuleEngineQueryRulesResponse(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineQueryRulesResponse.Name ? new TagRuleEngineQueryRulesResponse(generic) : null;
    }

    public static TagRuleEngineDeleteRulesRequest ToTagRuleEngineDeleteRulesRequest(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineDeleteRulesRequest.Name ? new TagRuleEngineDeleteRulesRequest(generic) : null;
    }

    /// <summary>
    /// Only the exact delete-response name is wrapped; any other name, including another
    /// tag-rule-engine message, returns null.
    /// </summary>
    public static TagRuleEngineDeleteRulesResponse ToTagRuleEngineDeleteRulesResponse(this GenericMessage generic)
    {
        return generic.MessageName == TagRuleEngineDeleteRulesResponse.Name ? new TagRuleEngineDeleteRulesResponse(generic) : null;
    }
}
