// Part of the MongoDB stand-in (see MongoStandIn): query matching and update operators.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>A command failure with a MongoDB error code.</summary>
    internal sealed class MongoCommandError : Exception
    {
        public MongoCommandError(int code, string codeName, string message)
            : base(message)
        {
            Code = code;
            CodeName = codeName;
        }

        public int Code { get; }

        public string CodeName { get; }
    }

    /// <summary>
    /// The query operators the service sends: equality on dotted paths (arrays match by element),
    /// $and, $or, $nor, $eq, $ne, $in, $nin, $all, $exists, $type, $regex and the comparisons; and
    /// the update operators $set, $unset, $rename, $addToSet (with $each), or a whole replacement.
    /// </summary>
    internal static class MongoQuery
    {
        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (var element in filter)
            {
                // Top-level operators other than $and, $or and $nor throw BadValue in this stub,
                // unlike MongoDB, which also accepts $expr, $text, $where and $comment.
                var matched = element.Name switch
                {
                    "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
                    "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
                    "$nor" => !element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
                    _ when element.Name.StartsWith("$", StringComparison.Ordinal) => throw BadValue($"unknown top level operator: {element.Name}"),
                    _ => MatchesField(Resolve(document, element.Name), element.Value)
                };
                if (!matched)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Applies an update; true when the document changed.</summary>
        public static bool ApplyUpdate(BsonDocument document, BsonDocument update)
        {
            var before = document.DeepClone();
            if (update.ElementCount == 0 || !update.GetElement(0).Name.StartsWith("$", StringComparison.Ordinal))
            {
                if (update.Contains("_id") && document.Contains("_id") && !update["_id"].Equals(document["_id"]))
                {
                    throw new MongoCommandError(66, "ImmutableField", "Performing an update on the path '_id' would modify the immutable field '_id'");
                }

                var id = document.GetValue("_id", BsonNull.Value);
                document.Clear();
                document.Add("_id", id);
                document.Merge(update, true);
                return !document.Equals(before);
            }

            foreach (var op in update)
            {
                foreach (var field in op.Value.AsBsonDocument)
                {
                    switch (op.Name)
                    {
                        case "$set":
                            Set(document, field.Name, field.Value);
                            break;
                        case "$unset":
                            Remove(document, field.Name);
                            break;
                        case "$rename":
                            if (TryGet(document, field.Name, out var value))
                            {
                                Remove(document, field.Name);
                                Set(document, field.Value.AsString, value);
                            }

                            break;
                        case "$addToSet":
                            var items = field.Value is BsonDocument each && each.Contains("$each") ? each["$each"].AsBsonArray : new BsonArray { field.Value };
                            if (!TryGet(document, field.Name, out var current) || current.IsBsonNull)
                            {
                                current = new BsonArray();
                                Set(document, field.Name, current);
                            }

                            foreach (var item in items.Where(i => !current.AsBsonArray.Contains(i)))
                            {
                                current.AsBsonArray.Add(item);
                            }

                            break;
                        // Only $set, $unset, $rename and $addToSet are applied. $inc, $push,
                        // $pull, $setOnInsert and the other update operators throw BadValue in
                        // this stub, while MongoDB applies them.
                        default:
                            throw BadValue($"Unknown modifier: {op.Name}");
                    }
                }
            }

            return !document.Equals(before);
        }

        /// <summary>The equality fields of a query, which an upserted document starts from.</summary>
        public static BsonDocument SeedForUpsert(BsonDocument filter)
        {
            var seed = new BsonDocument();
            foreach (var element in filter.Where(e => !e.Name.StartsWith("$", StringComparison.Ordinal) && !IsOperatorDocument(e.Value)))
            {
                Set(seed, element.Name, element.Value);
            }

            return seed;
        }

        private static bool MatchesField(List<BsonValue> values, BsonValue condition)
        {
            if (!IsOperatorDocument(condition))
            {
                return EqualsAny(values, condition);
            }

            var operators = condition.AsBsonDocument;
            // Only the operators listed here are known. $elemMatch, $size, $mod, $not and others
            // throw BadValue in this stub, while MongoDB supports them. $type takes only a numeric
            // type code here, while MongoDB also accepts alias strings such as "string".
            return operators.All(op => op.Name switch
            {
                "$eq" => EqualsAny(values, op.Value),
                "$ne" => !EqualsAny(values, op.Value),
                "$in" => op.Value.AsBsonArray.Any(v => EqualsAny(values, v)),
                "$nin" => !op.Value.AsBsonArray.Any(v => EqualsAny(values, v)),
                "$all" => op.Value.AsBsonArray.Count > 0 && op.Value.AsBsonArray.All(v => EqualsAny(values, v)),
                "$exists" => values.Count > 0 == op.Value.ToBoolean(),
                "$type" => values.Any(v => TypeNumber(v) == op.Value.ToInt32()),
                "$regex" => values.Any(v => v.IsString && ToRegex(op.Value, operators.GetValue("$options", "")).IsMatch(v.AsString)),
                "$options" => true,
                "$gt" => values.Any(v => Compare(v, op.Value) > 0),
                "$gte" => values.Any(v => Compare(v, op.Value) >= 0),
                "$lt" => values.Any(v => Compare(v, op.Value) < 0),
                "$lte" => values.Any(v => Compare(v, op.Value) <= 0),
                _ => throw BadValue($"unknown operator: {op.Name}")
            });
        }

        private static bool EqualsAny(List<BsonValue> values, BsonValue condition)
        {
            if (condition is BsonRegularExpression)
            {
                return values.Concat(values.Where(v => v.IsBsonArray).SelectMany(v => v.AsBsonArray))
                    .Any(v => v.IsString && ToRegex(condition, "").IsMatch(v.AsString));
            }

            return values.Any(v => BsonEquals(v, condition) || (v.IsBsonArray && v.AsBsonArray.Any(item => BsonEquals(item, condition))))
                || (condition.IsBsonNull && values.Count == 0);
        }

        private static bool BsonEquals(BsonValue a, BsonValue b)
        {
            return a.IsNumeric && b.IsNumeric ? a.ToDouble() == b.ToDouble() : a.Equals(b);
        }

        private static int Compare(BsonValue a, BsonValue b)
        {
            return a.IsNumeric && b.IsNumeric ? a.ToDouble().CompareTo(b.ToDouble()) : a.BsonType == b.BsonType ? a.CompareTo(b) : int.MinValue;
        }

        private static int TypeNumber(BsonValue value) => value.BsonType == BsonType.MinKey ? -1 : value.BsonType == BsonType.MaxKey ? 127 : (int)value.BsonType;

        private static Regex ToRegex(BsonValue pattern, BsonValue options)
        {
            var regex = pattern as BsonRegularExpression;
            var flags = regex?.Options ?? options.AsString;
            var dotnet = RegexOptions.None;
            dotnet |= flags.Contains('i') ? RegexOptions.IgnoreCase : RegexOptions.None;
            dotnet |= flags.Contains('s') ? RegexOptions.Singleline : RegexOptions.None;
            dotnet |= flags.Contains('m') ? RegexOptions.Multiline : RegexOptions.None;
            dotnet |= flags.Contains('x') ? RegexOptions.IgnorePatternWhitespace : RegexOptions.None;
            return new Regex(regex?.Pattern ?? pattern.AsString, dotnet);
        }

        private static bool IsOperatorDocument(BsonValue value)
        {
            return value is BsonDocument document && document.ElementCount > 0 && document.GetElement(0).Name.StartsWith("$", StringComparison.Ordinal);
        }

        /// <summary>The values at a dotted path; an array on the way is searched element by element.</summary>
        private static List<BsonValue> Resolve(BsonValue value, string path)
        {
            // A numeric path part is not treated as an array index here. "tags.0" looks for a
            // field named 0 in the documents inside tags, whereas MongoDB also matches the array's
            // first element.
            var dot = path.IndexOf('.');
            var head = dot < 0 ? path : path.Substring(0, dot);
            var results = new List<BsonValue>();
            if (value is BsonDocument document)
            {
                if (document.TryGetValue(head, out var child))
                {
                    if (dot < 0)
                    {
                        results.Add(child);
                    }
                    else
                    {
                        results.AddRange(Resolve(child, path.Substring(dot + 1)));
                    }
                }
            }
            else if (value is BsonArray array)
            {
                foreach (var item in array.Where(i => i.IsBsonDocument))
                {
                    results.AddRange(Resolve(item, path));
                }
            }

            return results;
        }

        private static bool TryGet(BsonDocument document, string path, out BsonValue value)
        {
            value = null;
            BsonValue current = document;
            foreach (var part in path.Split('.'))
            {
                if (!(current is BsonDocument parent) || !parent.TryGetValue(part, out current))
                {
                    return false;
                }
            }

            value = current;
            return true;
        }

        private static void Set(BsonDocument document, string path, BsonValue value)
        {
            var parts = path.Split('.');
            var parent = document;
            foreach (var part in parts.Take(parts.Length - 1))
            {
                if (!parent.TryGetValue(part, out var child))
                {
                    child = new BsonDocument();
                    parent[part] = child;
                }

                // Setting a path through an array, as with "items.0.name", throws PathNotViable in
                // this stub, while MongoDB sets the field inside that array element.
                parent = child as BsonDocument
                    ?? throw new MongoCommandError(28, "PathNotViable", $"Cannot create field '{parts[parts.Length - 1]}' in element {{{part}: {child}}}");
            }

            parent[parts[parts.Length - 1]] = value;
        }

        private static void Remove(BsonDocument document, string path)
        {
            var dot = path.LastIndexOf('.');
            if (dot < 0)
            {
                document.Remove(path);
            }
            else if (TryGet(document, path.Substring(0, dot), out var parent) && parent is BsonDocument parentDocument)
            {
                parentDocument.Remove(path.Substring(dot + 1));
            }
        }

        private static MongoCommandError BadValue(string message) => new MongoCommandError(2, "BadValue", message);
    }
}
