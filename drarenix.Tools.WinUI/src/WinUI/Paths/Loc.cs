namespace drarenix.Tools.WinUI.Paths;

/// <summary>
/// Locations outside the app that it hands to Windows.
/// </summary>
public static class Loc
{
    public static class Url
    {
        /// <summary>
        /// Opens an absolute URL (web page, ms-windows-store:, mailto:) with its default handler;
        /// anything else is ignored.
        /// </summary>
        public static async Task OpenUrlAsync(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                await Windows.System.Launcher.LaunchUriAsync(uri);
        }
    }
}
