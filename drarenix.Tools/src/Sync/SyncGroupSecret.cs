namespace drarenix.Tools.Sync
{
    /// <summary>
    /// One device's locally-held membership in a sync group. Stored per
    /// <c>logicalGroupKey</c> so the same device can hold
    /// independent sync groups for independent data sets.
    /// </summary>
    public sealed class SyncGroupSecret
    {
        /// <summary>Opaque bearer token issued at registration/pairing. Treat as a secret.</summary>
        public required string DeviceToken { get; init; }

        /// <summary>Encryption key shared by every device in the group. Treat as a secret.</summary>
        public required byte[] GroupKey { get; init; }

        /// <summary>Device id confirmed/issued by the sync service.</summary>
        public required string DeviceId { get; init; }

        /// <summary>App id used while this membership was established.</summary>
        public required int AppId { get; init; }

        /// <summary>Highest change sequence number this device has already acknowledged. 0 = nothing acknowledged yet.</summary>
        public long LastSeenSeq { get; set; }
    }
}
