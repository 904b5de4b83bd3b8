using Microsoft.UI.Xaml;
using System;
using System.ComponentModel.Design;
using System.IO;


namespace drarenix.PCList
{
    /// <summary>
    /// Miscellaneous tools
    /// </summary>
    public static class Tools
    {
        public enum AppThemes { Default, Dark, Light }

        /// <summary>
        /// Startup flags override; null means auto-detect (packaged app vs portable).
        /// Set via <see cref="ApplyCommandLineArgs"/> before <see cref="Setup"/> is invoked.
        /// </summary>
        private static bool? _portableOverride;

        /// <summary>
        /// Cached resolved <see cref="StorageRoot"/>.
        /// </summary>
        private static string? _storageRootCache;

        /// <summary>
        /// Parses startup flags. Recognized: -portable (force portable), -localappdata (force packaged).
        /// No-op once <see cref="StorageRoot"/> has already been resolved.
        /// </summary>
        public static void ApplyCommandLineArgs(string[] args)
        {
            // After the root is cached, changing the override would make IsPortable disagree with
            // the folder already in use, so later flags are ignored.
            if (_storageRootCache is not null) return;
            // -portable is checked first, so it wins when both flags are given.
            if (args.Contains("-portable", StringComparer.OrdinalIgnoreCase)) _portableOverride = true;
            else if (args.Contains("-localappdata", StringComparer.OrdinalIgnoreCase)) _portableOverride = false;
        }


        private static bool IsPackaged()
        {
            // Package.Current throws when the process has no package identity, which is how an
            // unpackaged (portable) run is detected.
            try { _ = Windows.ApplicationModel.Package.Current; return true; }
            catch { return false; }
        }

        /// <summary>
        /// True if the app should store state next to the executable.
        /// -portable / -localappdata flags override the packaging-based detection.
        /// </summary>
        public static bool IsPortable => _portableOverride ?? !IsPackaged();

        /// <summary>
        /// Root directory for configuration, plugins, and downloads.
        /// Portable mode: {AppContext.BaseDirectory}\Config\.
        /// Packaged mode: %APPDATA%\DrareNix\PCList\.
        /// </summary>
        public static string StorageRoot
        {
            get
            {
                if (_storageRootCache is not null) return _storageRootCache;
                // The flags are parsed lazily here so a caller that never invoked
                // ApplyCommandLineArgs still honours -portable / -localappdata; once an override
                // is set, the args are not read again.
                if (_portableOverride is null) ApplyCommandLineArgs(Environment.GetCommandLineArgs());

                // Resolved once per process; every later read returns this same path even if the
                // mode inputs change.
                _storageRootCache = IsPortable
                    ? Path.Combine(AppContext.BaseDirectory, "Config")
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DrareNix", "PCList");
                return _storageRootCache;
            }
        }


        /// <summary>
        /// Creates the storage folder if needed; shared parent under %APPDATA% for non-portable installations.
        /// </summary>
        public static void Setup()
        {
            // The parent folder is created explicitly before StorageRoot, which sits one level
            // below it in non-portable mode.
            if (!IsPortable)
            {
                string shared = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DrareNix");
                if (!Directory.Exists(shared)) Directory.CreateDirectory(shared);
            }

            if (!Directory.Exists(StorageRoot)) Directory.CreateDirectory(StorageRoot);
        }


        /// <summary>
        /// Applies the user's selected theme to the root element of the main window.
        /// </summary>
        public static void ApplyTheme(AppThemes theme)
        {
            // Does nothing if the window or its content is not created yet, so the theme must be
            // reapplied once content exists.
            if (App.Current?.MainWindow?.Content is not FrameworkElement root) return;

            // Any value outside Dark and Light, including out-of-range casts, falls back to the
            // system default theme.
            root.RequestedTheme = theme switch
            {
                AppThemes.Dark => ElementTheme.Dark,
                AppThemes.Light => ElementTheme.Light,
                _ => ElementTheme.Default
            };
        }
    }


    /// <summary>
    /// single navigation menu item data for a module page
    /// </summary>
    public class NavItemData(Type pageType, bool displayHeader = true, string arguments = "")
    {
        public Type PageType { get; set; } = pageType;
        public bool DisplayHeader { get; set; } = displayHeader;
        public string Arguments { get; set; } = arguments;
    }
}
