namespace drarenix.Tools;

/// <summary>
/// The install token that identifies this installation at App Control Center (header
/// X-ACC-Install-Token). It is loaded from the host's <see cref="Store"/>, or issued by the backend
/// and then saved there.
/// </summary>
public static class InstallTokenProvider {
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static bool _storedTokenRejected;

    /// <summary>Set by the host (each platform keeps the token its own way).</summary>
    public static IInstallTokenStore? Store { get; set; }

    public static string? Current { get; private set; }

    /// <summary>
    /// Makes sure <see cref="Current"/> holds a token; throws when the backend is not configured or
    /// can't issue one.
    /// </summary>
    public static async Task EnsureAsync() {
        if (!string.IsNullOrEmpty(Current))
            return;
        await Gate.WaitAsync();
        try {
            if (!string.IsNullOrEmpty(Current))
                return;
            if (Store != null && !_storedTokenRejected)
                Current = await Store.LoadAsync();
            if (!string.IsNullOrEmpty(Current))
                return;

            var issued = await AppControlCenterClient.SendAsync<InstallTokenResult>(HttpMethod.Post, "/install-token",
                new { app = AppControlCenterConfiguration.EventAppName, app_id = AppControlCenterConfiguration.AppId });
            if (string.IsNullOrEmpty(issued?.InstallToken))
                throw new HttpRequestException("App Control Center issued no install token.");
            Current = issued.InstallToken;
            _storedTokenRejected = false;
            if (Store != null)
                await Store.SaveAsync(Current);
        } finally {
            Gate.Release();
        }
    }

    /// <summary>
    /// Drops the token after the backend refused it; the next EnsureAsync asks for a new one
    /// instead of reloading the stored one.
    /// </summary>
    public static void Invalidate() {
        Current = null;
        _storedTokenRejected = true;
    }

    private sealed record InstallTokenResult(string? InstallToken);
}
