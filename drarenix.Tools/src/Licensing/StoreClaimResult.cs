namespace drarenix.Tools.Licensing;

/// <summary>
/// Outcome of a Store ownership check + key conversion.
/// </summary>
public sealed record StoreClaimResult(
    StoreClaimOutcome Outcome,
    string? LicenseKey = null);
