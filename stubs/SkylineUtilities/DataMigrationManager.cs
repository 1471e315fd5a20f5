// Stand-in for the Skyline utilities library's data migration base (not available here).
using System;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>Runs the migrations from the stored data version up to the latest one.</summary>
    public abstract class DataMigrationManager
    {
        public abstract int LatestVersion { get; }

        public abstract int GetCurrentVersion();

        public abstract void UpdateVersion(int version);

        /// <summary>The migration from a version; it returns the version it brings the data to.</summary>
        public abstract Func<int> GetMigration(int version);

        public abstract void HandleDowngrade();

        public void Migrate(CancellationToken token)
        {
            var version = GetCurrentVersion();
            if (version > LatestVersion)
            {
                HandleDowngrade();
                return;
            }

            while (version < LatestVersion)
            {
                token.ThrowIfCancellationRequested();
                var migration = GetMigration(version)
                    ?? throw new InvalidOperationException($"No data migration from version {version}.");
                version = migration();
                UpdateVersion(version);
            }
        }
    }

    /// <summary>One record of the data version history.</summary>
    public class DataVersionModel
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public DateTime Timestamp { get; set; }

        public int Version { get; set; }
    }
}
