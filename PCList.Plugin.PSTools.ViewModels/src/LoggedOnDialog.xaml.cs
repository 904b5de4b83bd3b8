/*
 * Holds one logged-on user row and derives, from its LogonType compared case-insensitively,
 * whether the row can be ended remotely and which tooltip to show.
 */
using System;

namespace PCList.Plugin.PSTools.ViewModels
{
    public class LoggedOnEntry
    {
        public bool       IsLocalLogon  => string.Equals(LogonType, "Local", StringComparison.OrdinalIgnoreCase);
        public bool       IsResourceShare => string.Equals(LogonType, "Resource Share", StringComparison.OrdinalIgnoreCase);
        public bool       CanLogOff     => IsLocalLogon || IsResourceShare;
        /// <summary>
        /// "Local" gets the log-off text, "Resource Share" the disconnect text, and any other type,
        /// including an empty one, gets the cannot-end text.
        /// </summary>
        public string     LogOffToolTip => CanLogOff
            ? IsResourceShare
                ? "Disconnect this user's open resource-share connections on the remote computer."
                : "Log off this interactive session."
            : "This entry cannot be ended remotely.";

        public string UserName  { get; init; } = string.Empty;
        public string LogonTime { get; init; } = string.Empty;
        public string LogonType { get; init; } = string.Empty;
    }
}
