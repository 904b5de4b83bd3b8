using Microsoft.UI.Xaml;

namespace drarenix.PCList;

/// <summary>
/// The application object; App.xaml and the start of the program extend this class.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// The running application, typed, so callers reach <see cref="MainWindow"/>; null until it is
    /// created, so code run without it (settings loaded in tests) does not ask the Windows App Runtime.
    /// </summary>
    public static new App Current { get; private set; } = null!;

    public App()
    {
        Current = this;
    }

    /// <summary>
    /// The main window once it is created; null before.
    /// </summary>
    public Window? MainWindow { get; set; }
}
