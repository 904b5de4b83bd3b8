namespace drarenix.PCList;

/// <summary>
/// Build-wide switches.
/// </summary>
public static class AppConfig
{
    /// <summary>
    /// Unlocks every licence axis when true; always false, so licence checks stay in force.
    /// </summary>
    public static bool DevUnlockAll => false;
}
