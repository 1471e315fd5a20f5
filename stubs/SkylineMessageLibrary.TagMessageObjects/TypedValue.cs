// Stand-in for the message library of the tag services (not available here).
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects
{
    public enum DataType
    {
        [EnumMember(Value = "NONE")]
        None = 0,

        [EnumMember(Value = "DOUBLE")]
        Double = 1,

        [EnumMember(Value = "INT")]
        Int = 2,

        [EnumMember(Value = "STRING")]
        String = 3,

        [EnumMember(Value = "BOOLEAN")]
        Bool = 4,

        [EnumMember(Value = "U_INT64")]
        Uint64 = 5,

        [EnumMember(Value = "DATE_TIME")]
        DateTime = 6
    }

    /// <summary>
    /// A tag value as text with its data type. Reading <see cref="Object"/> parses the text for the
    /// type and throws InvalidOperationException when it cannot; setting it writes the canonical text.
    /// </summary>
    public class TypedValue : IComparable<TypedValue>
    {
        [JsonProperty("type")]
        public DataType Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonIgnore]
        public object Object
        {
            get => Parse(Type, Value);
            set
            {
                if (Type == DataType.None)
                {
                    Type = TypeOf(value);
                }

                Value = Format(Parse(Type, Format(value)));
            }
        }

        [JsonIgnore]
        public double Double => Convert.ToDouble(Object, CultureInfo.InvariantCulture);

        [JsonIgnore]
        public int Int => Convert.ToInt32(Object, CultureInfo.InvariantCulture);

        [JsonIgnore]
        public ulong UInt64 => Convert.ToUInt64(Object, CultureInfo.InvariantCulture);

        [JsonIgnore]
        public bool Boolean => (bool)Object;

        [JsonIgnore]
        public string String => Value;

        [JsonIgnore]
        public DateTime DateTime => (DateTime)Object;

        public static bool operator >(TypedValue a, TypedValue b) => a.CompareTo(b) > 0;

        public static bool operator <(TypedValue a, TypedValue b) => a.CompareTo(b) < 0;

        public int CompareTo(TypedValue other) => ((IComparable)Object).CompareTo(other.Object);

        public override string ToString() => Value;

        private static object Parse(DataType type, string text)
        {
            var invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case DataType.Double when double.TryParse(text, NumberStyles.Float, invariant, out var number):
                    return number;
                case DataType.Int when int.TryParse(text, NumberStyles.Integer, invariant, out var integer):
                    return integer;
                case DataType.Int when double.TryParse(text, NumberStyles.Float, invariant, out var real) && real >= int.MinValue && real <= int.MaxValue:
                    return (int)Math.Round(real);
                case DataType.Uint64 when ulong.TryParse(text, NumberStyles.Integer, invariant, out var unsigned):
                    return unsigned;
                case DataType.Uint64 when double.TryParse(text, NumberStyles.Float, invariant, out var real) && real >= 0 && real <= ulong.MaxValue:
                    return (ulong)Math.Round(real);
                case DataType.Bool when bool.TryParse(text, out var flag):
                    return flag;
                case DataType.String when text != null:
                case DataType.None when text != null:
                    return text;
                case DataType.DateTime when DateTime.TryParse(text, invariant, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date):
                    return date;
                default:
                    throw new InvalidOperationException($"'{text}' is not a valid {type} value.");
            }
        }

        private static string Format(object value)
        {
            return value switch
            {
                double number => number.ToString("R", CultureInfo.InvariantCulture),
                bool flag => flag ? "true" : "false",
                DateTime date => date.ToString("o", CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
        }

        private static DataType TypeOf(object value)
        {
            return value switch
            {
                double _ => DataType.Double,
                int _ => DataType.Int,
                ulong _ => DataType.Uint64,
                bool _ => DataType.Bool,
                DateTime _ => DataType.DateTime,
                _ => DataType.String
            };
        }
    }
}
