namespace drarenix.Tools.Licensing;

/// <summary>
/// The cache rules of <see cref="LicenseService"/>: when the stored licence can be used without asking
/// the server, and what a stored licence is worth while the server can't be reached. A local clock
/// that stands before the last validation by more than the tolerated skew was turned back: then the
/// cache is not trusted and no offline grace is given.
/// </summary>
internal static class LicensePolicy
{
    public static CacheDecision EvaluateCache(LicenseState? state, DateTime nowUtc, TimeSpan revalidationInterval, TimeSpan clockSkewTolerance)
    {
        if (state == null)
            return CacheDecision.NoState;
        // A licence with an end date (subscriptions) that has passed goes online for a renewal and
        // gets no grace when offline.
        if (state.ExpiresAtUtc is DateTime expires && expires <= nowUtc)
            return CacheDecision.ExpiredSubscription;
        if (ClockTurnedBack(state.LastValidatedUtc, nowUtc, clockSkewTolerance))
            return CacheDecision.NeedsOnlineCheck;
        return nowUtc - state.LastValidatedUtc < revalidationInterval
            ? CacheDecision.UseCachedValid
            : CacheDecision.NeedsOnlineCheck;
    }

    /// <summary>
    /// OfflineGrace while the last validation is at most <paramref name="offlineGracePeriod"/> ago;
    /// Unlicensed after it, for a licence never validated, and with the clock turned back.
    /// </summary>
    public static LicenseCheckState AfterNetworkFailure(LicenseState state, DateTime nowUtc, TimeSpan offlineGracePeriod, TimeSpan clockSkewTolerance)
        => WithinOfflineGrace(state.LastValidatedUtc, nowUtc, offlineGracePeriod, clockSkewTolerance)
            ? LicenseCheckState.OfflineGrace
            : LicenseCheckState.Unlicensed;

    public static bool WithinOfflineGrace(DateTime lastValidatedUtc, DateTime nowUtc, TimeSpan offlineGracePeriod, TimeSpan clockSkewTolerance)
        => !ClockTurnedBack(lastValidatedUtc, nowUtc, clockSkewTolerance)
            && nowUtc - lastValidatedUtc <= offlineGracePeriod;

    static bool ClockTurnedBack(DateTime lastValidatedUtc, DateTime nowUtc, TimeSpan clockSkewTolerance)
        => lastValidatedUtc - nowUtc > clockSkewTolerance;
}
