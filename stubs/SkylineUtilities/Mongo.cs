// Stand-in for the Skyline utilities library's MongoDB helpers (not available here).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Options;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>
    /// The connection string and database of a service's configuration section: Mongo.ConnectionString
    /// as given, or one built from Mongo.Host, Mongo.Port, Mongo.User and Mongo.Password.
    /// </summary>
    public class MongoConnectionSettings
    {
        public MongoConnectionSettings(Dictionary<string, string> section, string defaultUser, string defaultPassword, string defaultDatabase, ITraceLogger traceLogger)
        {
            Database = Get(section, "Mongo.Database") ?? defaultDatabase;
            ConnectionString = Get(section, "Mongo.ConnectionString");
            var host = Get(section, "Mongo.Host");
            if (ConnectionString == null && host != null)
            {
                var user = Uri.EscapeDataString(Get(section, "Mongo.User") ?? defaultUser);
                var password = Uri.EscapeDataString(Get(section, "Mongo.Password") ?? defaultPassword);
                ConnectionString = $"mongodb://{user}:{password}@{host}:{Get(section, "Mongo.Port") ?? "27017"}/{Database}";
            }

            if (ConnectionString == null)
            {
                traceLogger.Error("The configuration has neither Mongo.ConnectionString nor Mongo.Host.");
            }
        }

        public string ConnectionString { get; }

        public string Database { get; }

        private static string Get(Dictionary<string, string> section, string key)
        {
            return section != null && section.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value) ? value : null;
        }
    }

    public static class MongoDatabaseExtensions
    {
        /// <summary>Reads from the collection; throws TimeoutException when the server cannot be reached.</summary>
        public static void TestConnection(this IMongoDatabase database, string collectionName)
        {
            database.GetCollection<BsonDocument>(collectionName).Find(FilterDefinition<BsonDocument>.Empty).Limit(1).FirstOrDefault();
        }
    }

    /// <summary>
    /// Stores a dictionary as a document with one field per key; '%', '.' and '$', which field names
    /// cannot hold, are written as %25, %2E and %24.
    /// </summary>
    public class KeyEncodingDictionarySerializer<TValue> : DictionaryInterfaceImplementerSerializer<Dictionary<string, TValue>, string, TValue>
    {
        public KeyEncodingDictionarySerializer()
            : base(DictionaryRepresentation.Document, new EncodedKeySerializer(), BsonSerializer.LookupSerializer<TValue>())
        {
        }

        private sealed class EncodedKeySerializer : SerializerBase<string>
        {
            private static readonly Regex Encoded = new Regex("%(25|2E|24)");

            public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, string value)
            {
                context.Writer.WriteString(value.Replace("%", "%25").Replace(".", "%2E").Replace("$", "%24"));
            }

            public override string Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
            {
                return Encoded.Replace(context.Reader.ReadString(), m => m.Value == "%25" ? "%" : m.Value == "%2E" ? "." : "$");
            }
        }
    }
}
