using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Interfaces;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// Manage all data migrations.
    /// </summary>
    public class MigrationManager : DataMigrationManager
    {
        /// <summary>
        /// Dictionary of migration functions keyed on the migration number.
        /// </summary>
        private readonly Dictionary<int, Func<int>> _migrations;

        private readonly string _ruleCollectionName;

        /// <summary>
        /// Database.
        /// </summary>
        private readonly IMongoDatabase _database;

        /// <summary>
        /// <see cref="DataVersionModel">DataVersion</see> collection.
        /// </summary>
        private readonly IMongoCollection<DataVersionModel> _dataVersionCollection;

        /// <summary>
        /// Rule collection.
        /// </summary>
        private readonly IMongoCollection<BsonDocument> _ruleCollection;

        private readonly IAuthenticationFacade _authentication;

        /// <inheritdoc />
        public override int LatestVersion => 4;

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="database">Database in which the data migrations should be completed.</param>
        /// <param name="dataVersionCollectionName">Name of the data version collection.</param>
        /// <param name="ruleCollectionName">Name of the rule collection.</param>
        /// <param name="authentication">Authentication facade to be used for Workspace ID.</param>
        public MigrationManager(
            IMongoDatabase database,
            string dataVersionCollectionName,
            string ruleCollectionName,
            IAuthenticationFacade authentication)
        {
            _database = database;
            _ruleCollectionName = ruleCollectionName;
            _authentication = authentication;    

            // Used to track version.
            _dataVersionCollection = _database.GetCollection<DataVersionModel>(dataVersionCollectionName);
            _ruleCollection = _database.GetCollection<BsonDocument>(_ruleCollectionName);

            // Populate migration functions.
            _migrations = new Dictionary<int, Func<int>>
            {
                [0] = RunMigrationZero,
                [1] = RunMigrationOne,
                [2] = RunMigrationTwo,
                [3] = RunMigrationThree
            };
        }

        /// <inheritdoc />
        public override int GetCurrentVersion()
        {
            var filter = Builders<DataVersionModel>.Filter.Empty;
            // Versions are appended, never updated, so the newest timestamp wins. Sorting happens
            // in memory after reading every version document.
            var result = _dataVersionCollection.Find(filter).ToEnumerable().OrderByDescending(t => t.Timestamp).FirstOrDefault();
            if (result == null)
            {
                // No version record means a fresh or pre-versioning database, which starts at
                // migration zero.
                return 0;
            }
            return result.Version;
        }

        /// <inheritdoc />
        public override void UpdateVersion(int version)
        {
            // Each call inserts a new record rather than changing the old one, so the collection
            // keeps a history of versions.
            var versionInfo = new DataVersionModel()
            {
                Id = ObjectId.GenerateNewId().ToString(),
                Timestamp = DateTime.UtcNow,
                Version = version
            };
            _dataVersionCollection.InsertOne(versionInfo);
        }

        /// <inheritdoc />
        public override Func<int> GetMigration(int version)
        {
            // Returns null for any version without a registered migration, such as LatestVersion
            // (4) or a higher one.
            return _migrations.TryGetValue(version, out var migration) ? migration : null;
        }

        /// <inheritdoc />
        public override void HandleDowngrade()
        {
            // If we are trying to downgrade, simply backup the rule collection to a new collection and
            // set our version to the latest.
            BackupCollection(_ruleCollectionName);
            // After the backup the rule collection no longer exists, so recording LatestVersion
            // keeps the migrations from running against it.
            UpdateVersion(LatestVersion);
        }

        private void BackupCollection(string collectionName)
        {
            // ListCollections filtered by name shows whether the collection is there, because
            // RenameCollection fails on a missing source.
            var filter = Builders<BsonDocument>.Filter.Eq("name", collectionName);
            var collectionExists = _database.ListCollections(new ListCollectionsOptions { Filter = filter }).ToEnumerable().Any();
            if (collectionExists)
            {
                // The suffix uses the current UTC time, formatted by the current culture, so
                // backups made at different times get different names. The old collection name is
                // left free for a new, empty rule collection.
                _database.RenameCollection(
                    collectionName,
                    $"{collectionName}_backup_{DateTime.UtcNow}");
            }
        }

        /// <summary>
        /// Migration to back up the rule collection since old rules will no longer
        /// be compatible.
        /// </summary>
        private int RunMigrationZero()
        {
            // Renaming takes every existing rule out of use at once, so the later migrations only
            // touch rules created after this backup.
            BackupCollection(_ruleCollectionName);
            return 1;
        }

        /// <summary>
        /// Rename DeadbandOffset to Deadband
        /// </summary>
        /// <returns>Next migration version.</returns>
        private int RunMigrationOne()
        {
            var filter = Builders<BsonDocument>.Filter.Empty;
            // Documents without Condition.DeadbandOffset are left unchanged by the rename, so the
            // migration is harmless when run on rules that are already converted.
            var update = Builders<BsonDocument>.Update.Rename(
                "Condition.DeadbandOffset",
                "Condition.Deadband");

            _ruleCollection.UpdateMany(filter, update);
            return 2;
        }

        /// <summary>
        /// Add SeverityLevel.
        /// Add datatype to rules already configured. 
        /// </summary>
        /// <returns>Next migration version.</returns>
        private int RunMigrationTwo()
        {
            var unconfiguredFilter = Builders<BsonDocument>.Filter.Empty;
            // Every rule gets severity 2, and any severity already stored is overwritten.
            var unconfiguredUpdate = Builders<BsonDocument>.Update.Set("Condition.SeverityLevel", 2);
            var unconfiguredTask = _ruleCollection.UpdateManyAsync(unconfiguredFilter, unconfiguredUpdate);

            const string tagDataTypeKey = "Condition.TagDataType";
            // The filters match a top-level TagDataType field, while the value is written under
            // Condition. Only documents whose top-level value is one of 1 to 6 get
            // Condition.TagDataType.
            const string tagDataTypePath = "TagDataType";
            var typeOneFilter = Builders<BsonDocument>.Filter.Eq(tagDataTypePath, 1);
            var typeOneUpdate = Builders<BsonDocument>.Update.Set(tagDataTypeKey, 1);
            // The seven updates run at once. They touch separate fields or disjoint sets of
            // documents, so the order they finish in does not matter.
            var typeOneTask = _ruleCollection.UpdateManyAsync(typeOneFilter, typeOneUpdate);

            var typeTwoFilter = Builders<BsonDocument>.Filter.Eq(tagDataTypePath, 2);
            var typeTwoUpdate = Builders<BsonDocument>.Update.Set(tagDataTypeKey, 2);
            var typeTwoTask = _ruleCollection.UpdateManyAsync(typeTwoFilter, typeTwoUpdate);

            var typeThreeFilter = Builders<BsonDocument>.Filter.Eq(tagDataTypePath, 3);
            var typeThreeUpdate = Builders<BsonDocument>.Update.Set(tagDataTypeKey, 3);
            var typeThreeTask = _ruleCollection.UpdateManyAsync(typeThreeFilter, typeThreeUpdate);

            var typeFourFilter = Builders<BsonDocument>.Filter.Eq(tagDataTypePath, 4);
            var typeFourUpdate = Builders<BsonDocument>.Update.Set(tagDataTypeKey, 4);
            var typeFourTask = _ruleCollection.UpdateManyAsync(typeFourFilter, typeFourUpdate);

            var typeFiveFilter = Builders<BsonDocument>.Filter.Eq(tagDataTypePath, 5);
            var typeFiveUpdate = Builders<BsonDocument>.Update.Set(tagDataTypeKey, 5);
            var typeFiveTask = _ruleCollection.UpdateManyAsync(typeFiveFilter, typeFiveUpdate);

            var typeSixFilter = Builders<BsonDocument>.Filter.Eq(tagDataTypePath, 6);
            var typeSixUpdate = Builders<BsonDocument>.Update.Set(tagDataTypeKey, 6);
            var typeSixTask = _ruleCollection.UpdateManyAsync(typeSixFilter, typeSixUpdate);

            // Waits for every update, so a failure in any of them is raised here before version 3
            // is reported.
            Task.WaitAll(new Task[] { unconfiguredTask, typeOneTask, typeTwoTask, typeThreeTask, typeFourTask, typeFiveTask, typeSixTask });
            return 3;
        }

        /// <summary>
        /// Set the workspace ID of all rules to the default workspace.
        /// </summary>
        /// <returns>Next migration</returns>
        private int RunMigrationThree()
        {
            // Workspace overwrites any existing value on every rule, not only rules that have no
            // workspace.
            var defaultWorkspaceId = _authentication.GetGlobalDefaultWorkspaceIdForMigration();
            var ruleFilter = Builders<BsonDocument>.Filter.Empty;
            var ruleUpdate = Builders<BsonDocument>.Update.Set("Workspace", defaultWorkspaceId);
            _ruleCollection.UpdateMany(ruleFilter, ruleUpdate);
            return 4;
        }
    }
}
