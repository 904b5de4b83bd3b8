using Microsoft.UI.Xaml;

namespace drarenix.PCList;

/// <summary>
/// The application object; App.xaml and the start of the program extend this class.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// The running application, typed, so callers reach <see cref="MainWindow"/>.
    /// </summary>
    public static new App Current => (App)Application.Current;

    /// <summary>
    /// The main window once it is created; null before.
    /// </summary>
    public Window? MainWindow { get; set; }
}
