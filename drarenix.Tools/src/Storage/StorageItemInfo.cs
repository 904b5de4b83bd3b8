using System;

namespace drarenix.Tools.Storage;

/// <summary>
/// Summary information for a stored item.
/// </summary>
/// <param name="DataKey">The storage key or path.</param>
/// <param name="ContentType">The content type.</param>
/// <param name="SizeBytes">The size in bytes.</param>
/// <param name="Version">The version number.</param>
/// <param name="UpdatedAtUtc">The last update time.</param>
public sealed record StorageItemInfo(string DataKey, string ContentType, long SizeBytes, long Version, DateTime UpdatedAtUtc);
