// Stand-in for the MongoDB server: a small server on 127.0.0.1 that speaks the wire protocol the
// MongoDB driver sends (OP_QUERY handshakes, OP_MSG commands), keeps collections in memory and
// writes them to one file after each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    public sealed class MongoStandIn : IDisposable
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;

        private readonly string _dataFile;
        private readonly ITraceLogger _traceLogger;
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
        private readonly object _lock = new object();
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();
        private int _nextRequestId;
        private int _connections;

        public MongoStandIn(int port, string dataFile, ITraceLogger traceLogger)
        {
            _dataFile = dataFile;
            _traceLogger = traceLogger;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            Load();
            _listener.Start();
            _ = AcceptAsync();
        }

        public void Dispose()
        {
            _stopping.Cancel();
            _listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (!_stopping.IsCancellationRequested)
            {
                try
                {
                    var client = await _listener.AcceptTcpClientAsync(_stopping.Token).ConfigureAwait(false);
                    _ = ServeAsync(client, Interlocked.Increment(ref _connections));
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
            }
        }

        private async Task ServeAsync(TcpClient client, int connectionId)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        var header = await ReadAsync(stream, 16).ConfigureAwait(false);
                        if (header == null)
                        {
                            return;
                        }

                        var body = await ReadAsync(stream, BitConverter.ToInt32(header, 0) - 16).ConfigureAwait(false);
                        var reply = Handle(BitConverter.ToInt32(header, 12), body, connectionId);
                        if (reply == null)
                        {
                            return;
                        }

                        WriteHeader(reply.Bytes, BitConverter.ToInt32(header, 4), reply.OpCode);
                        await stream.WriteAsync(reply.Bytes, _stopping.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is OperationCanceledException || ex is ObjectDisposedException)
                {
                }
            }
        }

        private Reply Handle(int opCode, byte[] body, int connectionId)
        {
            if (opCode == OpQuery)
            {
                var position = 4;
                var collection = ReadCString(body, ref position);
                position += 8;
                var command = ReadDocument(body, ref position);
                var result = Run(collection.Split('.')[0], command, new Dictionary<string, BsonArray>(), connectionId).ToBson();
                var bytes = new byte[16 + 20 + result.Length];
                BitConverter.GetBytes(1).CopyTo(bytes, 32);
                result.CopyTo(bytes, 36);
                return new Reply(OpReply, bytes);
            }

            if (opCode == OpMsg)
            {
                var flags = BitConverter.ToInt32(body, 0);
                var end = body.Length - ((flags & 1) != 0 ? 4 : 0);
                var position = 4;
                BsonDocument command = null;
                var sequences = new Dictionary<string, BsonArray>();
                while (position < end)
                {
                    if (body[position++] == 0)
                    {
                        command = ReadDocument(body, ref position);
                    }
                    else
                    {
                        var sectionEnd = position + BitConverter.ToInt32(body, position);
                        position += 4;
                        var documents = sequences[ReadCString(body, ref position)] = new BsonArray();
                        while (position < sectionEnd)
                        {
                            documents.Add(ReadDocument(body, ref position));
                        }
                    }
                }

                var result = Run(command["$db"].AsString, command, sequences, connectionId).ToBson();
                var bytes = new byte[16 + 5 + result.Length];
                result.CopyTo(bytes, 21);
                return new Reply(OpMsg, bytes);
            }

            _traceLogger.Error($"MongoDB stand-in: unsupported op code {opCode}.");
            return null;
        }

        private BsonDocument Run(string database, BsonDocument command, Dictionary<string, BsonArray> sequences, int connectionId)
        {
            foreach (var sequence in sequences)
            {
                command[sequence.Key] = sequence.Value;
            }

            var name = command.GetElement(0).Name;
            try
            {
                lock (_lock)
                {
                    var result = Execute(name, database, command, connectionId);
                    result.Add("ok", 1.0);
                    return result;
                }
            }
            catch (MongoCommandError error)
            {
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", error.Message }, { "code", error.Code }, { "codeName", error.CodeName } };
            }
        }

        private BsonDocument Execute(string name, string database, BsonDocument command, int connectionId)
        {
            switch (name.ToLowerInvariant())
            {
                case "ismaster":
                case "hello":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true }, { "maxBsonObjectSize", 16777216 },
                        { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                        { "connectionId", connectionId }, { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false }
                    };
                case "ping":
                case "endsessions":
                case "killcursors":
                    return new BsonDocument();
                case "buildinfo":
                    return new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } } };
                case "find":
                    return Find(database, command);
                case "aggregate":
                    return Aggregate(database, command);
                case "insert":
                    return Insert(database, command);
                case "update":
                    return Update(database, command);
                case "delete":
                    return Delete(database, command);
                case "listcollections":
                    return ListCollections(database, command);
                case "renamecollection":
                    return Rename(command);
                default:
                    throw new MongoCommandError(59, "CommandNotFound", $"no such command: '{name}'");
            }
        }

        private BsonDocument Find(string database, BsonDocument command)
        {
            var collection = command["find"].AsString;
            IEnumerable<BsonDocument> found = Collection(database, collection, false)
                .Where(d => MongoQuery.Matches(d, command.GetValue("filter", new BsonDocument()).AsBsonDocument));
            found = found.Skip(command.GetValue("skip", 0).ToInt32());
            var limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
            return Cursor($"{database}.{collection}", limit > 0 ? found.Take(limit) : found);
        }

        private BsonDocument Aggregate(string database, BsonDocument command)
        {
            var collection = command["aggregate"].AsString;
            IEnumerable<BsonDocument> documents = Collection(database, collection, false);
            foreach (var stage in command["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
            {
                documents = stage.Name switch
                {
                    "$match" => documents.Where(d => MongoQuery.Matches(d, stage.Value.AsBsonDocument)).ToList(),
                    "$skip" => documents.Skip(stage.Value.ToInt32()).ToList(),
                    "$limit" => documents.Take(stage.Value.ToInt32()).ToList(),
                    "$group" => Group(documents.ToList(), stage.Value.AsBsonDocument),
                    _ => throw new MongoCommandError(40324, "Location40324", $"Unrecognized pipeline stage name: '{stage.Name}'")
                };
            }

            return Cursor($"{database}.{collection}", documents);
        }

        /// <summary>One group over all documents (a constant _id) with $sum accumulators.</summary>
        private static List<BsonDocument> Group(List<BsonDocument> documents, BsonDocument group)
        {
            if (documents.Count == 0)
            {
                return documents;
            }

            if (group["_id"].IsString && group["_id"].AsString.StartsWith("$", StringComparison.Ordinal))
            {
                throw new MongoCommandError(2, "BadValue", "Only a constant group _id is supported.");
            }

            var result = new BsonDocument("_id", group["_id"]);
            foreach (var accumulator in group.Where(e => e.Name != "_id"))
            {
                var sum = accumulator.Value.AsBsonDocument["$sum"];
                result[accumulator.Name] = sum.IsNumeric ? documents.Count * sum.ToInt32()
                    : documents.Sum(d => d.GetValue(sum.AsString.TrimStart('$'), 0).ToInt32());
            }

            return new List<BsonDocument> { result };
        }

        private BsonDocument Insert(string database, BsonDocument command)
        {
            var collection = Collection(database, command["insert"].AsString, true);
            var inserted = 0;
            var errors = new BsonArray();
            foreach (var document in command["documents"].AsBsonArray.Select(d => d.AsBsonDocument))
            {
                if (!document.Contains("_id"))
                {
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                }

                if (collection.Any(d => d["_id"].Equals(document["_id"])))
                {
                    errors.Add(new BsonDocument { { "index", inserted }, { "code", 11000 }, { "errmsg", $"E11000 duplicate key error collection: {database}.{command["insert"]} index: _id_ dup key: {{ _id: {document["_id"]} }}" } });
                    break;
                }

                collection.Add(document);
                inserted++;
            }

            Persist();
            return WriteResult(new BsonDocument("n", inserted), errors);
        }

        private BsonDocument Update(string database, BsonDocument command)
        {
            var collection = Collection(database, command["update"].AsString, true);
            int matched = 0, modified = 0, index = 0;
            var upserted = new BsonArray();
            var errors = new BsonArray();
            foreach (var statement in command["updates"].AsBsonArray.Select(u => u.AsBsonDocument))
            {
                try
                {
                    var filter = statement["q"].AsBsonDocument;
                    var update = statement["u"].AsBsonDocument;
                    var targets = collection.Where(d => MongoQuery.Matches(d, filter)).ToList();
                    targets = statement.GetValue("multi", false).ToBoolean() ? targets : targets.Take(1).ToList();
                    if (targets.Count == 0 && statement.GetValue("upsert", false).ToBoolean())
                    {
                        var document = MongoQuery.SeedForUpsert(filter);
                        MongoQuery.ApplyUpdate(document, update);
                        if (!document.Contains("_id") || document["_id"].IsBsonNull)
                        {
                            document.Remove("_id");
                            document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                        }

                        collection.Add(document);
                        upserted.Add(new BsonDocument { { "index", index }, { "_id", document["_id"] } });
                    }

                    foreach (var target in targets)
                    {
                        matched++;
                        modified += MongoQuery.ApplyUpdate(target, update) ? 1 : 0;
                    }
                }
                catch (MongoCommandError error)
                {
                    errors.Add(new BsonDocument { { "index", index }, { "code", error.Code }, { "errmsg", error.Message } });
                    break;
                }

                index++;
            }

            Persist();
            var result = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", modified } };
            if (upserted.Count > 0)
            {
                result["upserted"] = upserted;
            }

            return WriteResult(result, errors);
        }

        private BsonDocument Delete(string database, BsonDocument command)
        {
            var collection = Collection(database, command["delete"].AsString, false);
            var deleted = 0;
            foreach (var statement in command["deletes"].AsBsonArray.Select(d => d.AsBsonDocument))
            {
                var targets = collection.Where(d => MongoQuery.Matches(d, statement["q"].AsBsonDocument)).ToList();
                foreach (var target in statement.GetValue("limit", 0).ToInt32() == 1 ? targets.Take(1) : targets)
                {
                    collection.Remove(target);
                    deleted++;
                }
            }

            Persist();
            return new BsonDocument("n", deleted);
        }

        private BsonDocument ListCollections(string database, BsonDocument command)
        {
            var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
            var items = _collections.Keys
                .Where(ns => ns.StartsWith(database + ".", StringComparison.Ordinal))
                .Select(ns => new BsonDocument
                {
                    { "name", ns.Substring(database.Length + 1) }, { "type", "collection" },
                    { "options", new BsonDocument() }, { "info", new BsonDocument("readOnly", false) }
                })
                .Where(item => MongoQuery.Matches(item, filter));
            return Cursor($"{database}.$cmd.listCollections", items);
        }

        private BsonDocument Rename(BsonDocument command)
        {
            var source = command["renameCollection"].AsString;
            var target = command["to"].AsString;
            if (!_collections.TryGetValue(source, out var documents))
            {
                throw new MongoCommandError(26, "NamespaceNotFound", "source namespace does not exist");
            }

            if (_collections.ContainsKey(target) && !command.GetValue("dropTarget", false).ToBoolean())
            {
                throw new MongoCommandError(48, "NamespaceExists", "target namespace exists");
            }

            _collections.Remove(source);
            _collections[target] = documents;
            Persist();
            return new BsonDocument();
        }

        private List<BsonDocument> Collection(string database, string name, bool create)
        {
            var ns = $"{database}.{name}";
            if (!_collections.TryGetValue(ns, out var documents))
            {
                documents = new List<BsonDocument>();
                if (create)
                {
                    _collections[ns] = documents;
                }
            }

            return documents;
        }

        private static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> batch)
        {
            return new BsonDocument("cursor", new BsonDocument { { "id", 0L }, { "ns", ns }, { "firstBatch", new BsonArray(batch.Select(d => d.DeepClone())) } });
        }

        private static BsonDocument WriteResult(BsonDocument result, BsonArray errors)
        {
            if (errors.Count > 0)
            {
                result["writeErrors"] = errors;
            }

            return result;
        }

        private void Load()
        {
            if (!File.Exists(_dataFile))
            {
                return;
            }

            foreach (var collection in BsonSerializer.Deserialize<BsonDocument>(File.ReadAllBytes(_dataFile))["collections"].AsBsonArray)
            {
                _collections[collection["ns"].AsString] = collection["documents"].AsBsonArray.Select(d => d.AsBsonDocument).ToList();
            }
        }

        private void Persist()
        {
            var data = new BsonDocument("collections", new BsonArray(_collections.Select(c =>
                new BsonDocument { { "ns", c.Key }, { "documents", new BsonArray(c.Value) } })));
            Directory.CreateDirectory(Path.GetDirectoryName(_dataFile));
            var temporary = _dataFile + ".tmp";
            File.WriteAllBytes(temporary, data.ToBson());
            File.Move(temporary, _dataFile, true);
        }

        private void WriteHeader(byte[] message, int responseTo, int opCode)
        {
            BitConverter.GetBytes(message.Length).CopyTo(message, 0);
            BitConverter.GetBytes(Interlocked.Increment(ref _nextRequestId)).CopyTo(message, 4);
            BitConverter.GetBytes(responseTo).CopyTo(message, 8);
            BitConverter.GetBytes(opCode).CopyTo(message, 12);
        }

        private static async Task<byte[]> ReadAsync(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = await stream.ReadAsync(buffer.AsMemory(read, count - read)).ConfigureAwait(false);
                if (n == 0)
                {
                    return null;
                }

                read += n;
            }

            return buffer;
        }

        private static string ReadCString(byte[] data, ref int position)
        {
            var end = Array.IndexOf(data, (byte)0, position);
            var text = Encoding.UTF8.GetString(data, position, end - position);
            position = end + 1;
            return text;
        }

        private static BsonDocument ReadDocument(byte[] data, ref int position)
        {
            var length = BitConverter.ToInt32(data, position);
            var document = BsonSerializer.Deserialize<BsonDocument>(data.AsSpan(position, length).ToArray());
            position += length;
            return document;
        }

        private sealed class Reply
        {
            public Reply(int opCode, byte[] bytes)
            {
                OpCode = opCode;
                Bytes = bytes;
            }

            public int OpCode { get; }

            public byte[] Bytes { get; }
        }
    }
}
