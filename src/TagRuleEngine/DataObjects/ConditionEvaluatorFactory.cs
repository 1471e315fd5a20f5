/*
 * Maps a tag data type to the evaluator that handles its conditions, handing each evaluator the
 * condition record it reads set points, comparator and deadband from. DateTime and TagTime share
 * one evaluator, which receives the data type to tell the two apart.
 */
using System;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal static class ConditionEvaluatorFactory
    {
        public static ConditionEvaluator Create(ConditionRecord conditionRecord, TagDataType dataType)
        {
            switch (dataType)
            {
                case TagDataType.None:
                    return new NoneConditionEvaluator(conditionRecord);
                case TagDataType.Double:
                    return new DoubleConditionEvaluator(conditionRecord);
                case TagDataType.Int:
                    return new IntConditionEvaluator(conditionRecord);
                case TagDataType.String:
                    return new StringConditionEvaluator(conditionRecord);
                case TagDataType.Boolean:
                    return new BooleanConditionEvaluator(conditionRecord);
                case TagDataType.UInt64:
                    return new UInt64ConditionEvaluator(conditionRecord);
                case TagDataType.DateTime:
                case TagDataType.TagTime:
                    return new DateTimeConditionEvaluator(conditionRecord, dataType);
                default:
                    // Any enum value without a case here throws, so adding a TagDataType member
                    // requires a matching evaluator case before conditions of that type can be
                    // built.
                    throw new NotImplementedException("New data type added without corresponding strategy.");
            }
        }
    }
}
