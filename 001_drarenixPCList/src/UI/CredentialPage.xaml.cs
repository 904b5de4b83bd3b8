using Microsoft.UI.Xaml.Controls;
using drarenix.PCList.ViewModels;

namespace drarenix.PCList.UI;

/// <summary>
/// The credentials page (navigation item "Credentials").
/// </summary>
public sealed partial class CredentialPage : Page
{
    public CredentialViewModel ViewModel { get; } = new();

    public CredentialPage()
    {
        InitializeComponent();
    }
}
