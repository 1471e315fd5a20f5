/*
 * Registers a fixed table that maps eleven tag-rule-engine message names to the static functions
 * that re-encode each message's body between the default JSON form and a LabVIEW JSON form. Each
 * entry pairs the message class's Name constant with a MessageConversion built from that class's
 * ToLv and FromLv methods, in that order. The table is built once per type and handed out as-is
 * through the Conversions property.
 */
namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages.LvConversion
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using NationalInstruments.Skyline.MessageBus;
    using NationalInstruments.Skyline.MessageBus.Interfaces;

    /// <summary>
    /// The MEF export lets a composition container supply this class wherever an ILvConversion is
    /// imported, so message types enter the conversion system only by being listed in the table
    /// below.
    /// </summary>
    [Export(typeof(ILvConversion))]
    public class SkylineMessageLibraryLvConversion : ILvConversion
    {
        /// <summary>
        /// The key must equal the string the message class declares in its MessageAttribute, as
        /// TagRuleEngineDeleteRulesResponse does with its Name constant. A message missing from
        /// this list gets no LabVIEW conversion through this export. Because this is a list of
        /// pairs and not a dictionary, a duplicated name is not rejected here. Constructor order
        /// matters: the first argument is ToLv and the second is FromLv.
        /// </summary>
        private static readonly List<KeyValuePair<string, MessageConversion>> ConversionList =
            new List<KeyValuePair<string, MessageConversion>>()
            {
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineCreateRuleRequest.Name,
                    new MessageConversion(
                        TagRuleEngineCreateRuleRequest.ToLv,
                        TagRuleEngineCreateRuleRequest.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineCreateRuleResponse.Name,
                    new MessageConversion(
                        TagRuleEngineCreateRuleResponse.ToLv,
                        TagRuleEngineCreateRuleResponse.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineUpdateRuleRequest.Name,
                    new MessageConversion(
                        TagRuleEngineUpdateRuleRequest.ToLv,
                        TagRuleEngineUpdateRuleRequest.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineToggleRulesRequest.Name,
                    new MessageConversion(
                        TagRuleEngineToggleRulesRequest.ToLv,
                        TagRuleEngineToggleRulesRequest.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineToggleRulesResponse.Name,
                    new MessageConversion(
                        TagRuleEngineToggleRulesResponse.ToLv,
                        TagRuleEngineToggleRulesResponse.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineGetRuleRequest.Name,
                    new MessageConversion(
                        TagRuleEngineGetRuleRequest.ToLv,
                        TagRuleEngineGetRuleRequest.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineGetRuleResponse.Name,
                    new MessageConversion(
                        TagRuleEngineGetRuleResponse.ToLv,
                        TagRuleEngineGetRuleResponse.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineQueryRulesRequest.Name,
                    new MessageConversion(
                        TagRuleEngineQueryRulesRequest.ToLv,
                        TagRuleEngineQueryRulesRequest.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineQueryRulesResponse.Name,
                    new MessageConversion(
                        TagRuleEngineQueryRulesResponse.ToLv,
                        TagRuleEngineQueryRulesResponse.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineDeleteRulesRequest.Name,
                    new MessageConversion(
                        TagRuleEngineDeleteRulesRequest.ToLv,
                        TagRuleEngineDeleteRulesRequest.FromLv)),
                new KeyValuePair<string, MessageConversion>(
                    TagRuleEngineDeleteRulesResponse.Name,
                    new MessageConversion(
                        TagRuleEngineDeleteRulesResponse.ToLv,
                        TagRuleEngineDeleteRulesResponse.FromLv)),
            };

        /// <summary>
        /// Returns the shared static list itself without copying, so every caller and every
        /// exported instance enumerates the same eleven entries in declaration order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, MessageConversion>> Conversions => ConversionList;
    }
}
