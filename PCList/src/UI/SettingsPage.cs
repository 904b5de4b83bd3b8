#pragma warning disable CS0109

#pragma warning disable 169 // Field is never used on some platform configurations
#nullable enable
namespace drarenix.PCList.UI
{
public sealed partial class SettingsPage : Microsoft.UI.Xaml.Controls.Page, Microsoft.UI.Xaml.Markup.IComponentConnector
{

private partial class SettingsPage_obj1_Bindings :
    global::Microsoft.UI.Xaml.Markup.IComponentConnector,
    ISettingsPage_Bindings
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2607")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        return null;
    }
    public void Initialize()
    {
        if (!initialized)
        {
            Update();
        }
    }

    public void Update()
    {
        this.Update_(this.dataRoot, NOT_PHASED);
        initialized = true;
    }

    public void StopTracking()
    {
        bindingsTracking.ReleaseAllListeners();
        initialized = false;
    }

    public void DisconnectUnloadedObject(int connectionId)
    {
        switch (connectionId)
        {
        case 20:
            if (this.obj20 != null)
            {
                this.obj20 = null;
            }
            DisconnectUnloadedObject(34);
            DisconnectUnloadedObject(35);
            DisconnectUnloadedObject(36);
            DisconnectUnloadedObject(60);
            DisconnectUnloadedObject(63);
            DisconnectUnloadedObject(64);
            break;
        case 21:
            if (this.obj21 != null)
            {
                this.obj21 = null;
            }
            DisconnectUnloadedObject(31);
            DisconnectUnloadedObject(32);
            DisconnectUnloadedObject(33);
            break;
        case 22:
            if (this.obj22 != null)
            {
                this.obj22 = null;
            }
            DisconnectUnloadedObject(23);
            DisconnectUnloadedObject(24);
            DisconnectUnloadedObject(25);
            DisconnectUnloadedObject(26);
            break;
        case 23:
            if (this.obj23 != null)
            {
                obj23IsOpenDeferredValue = this.obj23.IsOpen;
                obj23MessageDeferredValue = this.obj23.Message;
                this.obj23 = null;
            }
            break;
        case 24:
            if (this.obj24 != null)
            {
                obj24IsOpenDeferredValue = this.obj24.IsOpen;
                obj24MessageDeferredValue = this.obj24.Message;
                this.obj24 = null;
            }
            break;
        case 25:
            if (this.obj25 != null)
            {
                this.obj25 = null;
            }
            DisconnectUnloadedObject(29);
            DisconnectUnloadedObject(30);
            break;
        case 26:
            if (this.obj26 != null)
            {
                this.obj26 = null;
            }
            DisconnectUnloadedObject(27);
            DisconnectUnloadedObject(28);
            break;
        case 27:
            if (this.obj27 != null)
            {
                obj27CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj27).Command;
                this.obj27 = null;
            }
            break;
        case 28:
            if (this.obj28 != null)
            {
                obj28CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj28).Command;
                this.obj28 = null;
            }
            break;
        case 29:
            if (this.obj29 != null)
            {
                obj29PasswordDeferredValue = this.obj29.Password;
                this.obj29 = null;
            }
            break;
        case 30:
            if (this.obj30 != null)
            {
                obj30CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj30).Command;
                this.obj30 = null;
            }
            break;
        case 31:
            if (this.obj31 != null)
            {
                obj31CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj31).Command;
                obj31IsEnabledDeferredValue = ((Microsoft.UI.Xaml.Controls.Control)this.obj31).IsEnabled;
                this.obj31 = null;
            }
            break;
        case 32:
            if (this.obj32 != null)
            {
                obj32IsActiveDeferredValue = this.obj32.IsActive;
                this.obj32 = null;
            }
            break;
        case 33:
            if (this.obj33 != null)
            {
                obj33TextDeferredValue = this.obj33.Text;
                this.obj33 = null;
            }
            break;
        case 34:
            if (this.obj34 != null)
            {
                obj34VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj34).Visibility;
                this.obj34 = null;
            }
            DisconnectUnloadedObject(58);
            DisconnectUnloadedObject(59);
            break;
        case 35:
            if (this.obj35 != null)
            {
                obj35VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj35).Visibility;
                this.obj35 = null;
            }
            DisconnectUnloadedObject(53);
            DisconnectUnloadedObject(54);
            DisconnectUnloadedObject(55);
            DisconnectUnloadedObject(56);
            DisconnectUnloadedObject(57);
            break;
        case 36:
            if (this.obj36 != null)
            {
                obj36VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj36).Visibility;
                this.obj36 = null;
            }
            DisconnectUnloadedObject(37);
            DisconnectUnloadedObject(38);
            DisconnectUnloadedObject(51);
            DisconnectUnloadedObject(52);
            break;
        case 37:
            if (this.obj37 != null)
            {
                obj37ItemsSourceDeferredValue = ((Microsoft.UI.Xaml.Controls.ItemsControl)this.obj37).ItemsSource;
                this.obj37 = null;
            }
            break;
        case 38:
            if (this.obj38 != null)
            {
                obj38CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj38).Command;
                obj38IsEnabledDeferredValue = ((Microsoft.UI.Xaml.Controls.Control)this.obj38).IsEnabled;
                this.obj38 = null;
            }
            break;
        case 51:
            if (this.obj51 != null)
            {
                obj51TextDeferredValue = this.obj51.Text;
                this.obj51 = null;
            }
            break;
        case 52:
            if (this.obj52 != null)
            {
                obj52CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj52).Command;
                this.obj52 = null;
            }
            break;
        case 53:
            if (this.obj53 != null)
            {
                obj53MessageDeferredValue = this.obj53.Message;
                this.obj53 = null;
            }
            break;
        case 54:
            if (this.obj54 != null)
            {
                obj54TextDeferredValue = this.obj54.Text;
                this.obj54 = null;
            }
            break;
        case 55:
            if (this.obj55 != null)
            {
                obj55CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj55).Command;
                this.obj55 = null;
            }
            break;
        case 56:
            if (this.obj56 != null)
            {
                obj56CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj56).Command;
                this.obj56 = null;
            }
            break;
        case 57:
            if (this.obj57 != null)
            {
                obj57CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj57).Command;
                this.obj57 = null;
            }
            break;
        case 58:
            if (this.obj58 != null)
            {
                obj58TextDeferredValue = this.obj58.Text;
                this.obj58 = null;
            }
            break;
        case 59:
            if (this.obj59 != null)
            {
                obj59CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj59).Command;
                this.obj59 = null;
            }
            break;
        case 60:
            if (this.obj60 != null)
            {
                obj60VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj60).Visibility;
                this.obj60 = null;
            }
            DisconnectUnloadedObject(61);
            DisconnectUnloadedObject(62);
            break;
        case 61:
            if (this.obj61 != null)
            {
                obj61TextDeferredValue = this.obj61.Text;
                this.obj61 = null;
            }
            break;
        case 62:
            if (this.obj62 != null)
            {
                obj62CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj62).Command;
                this.obj62 = null;
            }
            break;
        case 63:
            if (this.obj63 != null)
            {
                obj63TagDeferredValue = ((Microsoft.UI.Xaml.FrameworkElement)this.obj63).Tag;
                obj63VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj63).Visibility;
                this.obj63 = null;
            }
            break;
        case 64:
            if (this.obj64 != null)
            {
                obj64TagDeferredValue = ((Microsoft.UI.Xaml.FrameworkElement)this.obj64).Tag;
                obj64VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj64).Visibility;
                this.obj64 = null;
            }
            break;
        case 65:
            if (this.obj65 != null)
            {
                obj65IsOpenDeferredValue = this.obj65.IsOpen;
                obj65MessageDeferredValue = this.obj65.Message;
                this.obj65 = null;
            }
            break;
        case 66:
            if (this.obj66 != null)
            {
                obj66IsOpenDeferredValue = this.obj66.IsOpen;
                obj66MessageDeferredValue = this.obj66.Message;
                this.obj66 = null;
            }
            break;
        case 67:
            if (this.obj67 != null)
            {
                obj67VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj67).Visibility;
                this.obj67 = null;
            }
            DisconnectUnloadedObject(74);
            DisconnectUnloadedObject(75);
            DisconnectUnloadedObject(76);
            DisconnectUnloadedObject(77);
            DisconnectUnloadedObject(78);
            break;
        case 68:
            if (this.obj68 != null)
            {
                obj68VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj68).Visibility;
                this.obj68 = null;
            }
            DisconnectUnloadedObject(69);
            DisconnectUnloadedObject(70);
            DisconnectUnloadedObject(71);
            break;
        case 69:
            if (this.obj69 != null)
            {
                obj69VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj69).Visibility;
                this.obj69 = null;
            }
            DisconnectUnloadedObject(72);
            DisconnectUnloadedObject(73);
            break;
        case 70:
            if (this.obj70 != null)
            {
                obj70CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj70).Command;
                this.obj70 = null;
            }
            break;
        case 71:
            if (this.obj71 != null)
            {
                obj71CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj71).Command;
                this.obj71 = null;
            }
            break;
        case 72:
            if (this.obj72 != null)
            {
                obj72TextDeferredValue = this.obj72.Text;
                this.obj72 = null;
            }
            break;
        case 73:
            if (this.obj73 != null)
            {
                obj73CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj73).Command;
                obj73VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj73).Visibility;
                this.obj73 = null;
            }
            break;
        case 74:
            if (this.obj74 != null)
            {
                obj74PasswordDeferredValue = this.obj74.Password;
                this.obj74 = null;
            }
            break;
        case 75:
            if (this.obj75 != null)
            {
                obj75CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj75).Command;
                this.obj75 = null;
            }
            break;
        case 76:
            if (this.obj76 != null)
            {
                obj76VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj76).Visibility;
                this.obj76 = null;
            }
            DisconnectUnloadedObject(84);
            break;
        case 77:
            if (this.obj77 != null)
            {
                obj77VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj77).Visibility;
                this.obj77 = null;
            }
            DisconnectUnloadedObject(82);
            DisconnectUnloadedObject(83);
            break;
        case 78:
            if (this.obj78 != null)
            {
                obj78VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj78).Visibility;
                this.obj78 = null;
            }
            DisconnectUnloadedObject(79);
            DisconnectUnloadedObject(80);
            DisconnectUnloadedObject(81);
            break;
        case 79:
            if (this.obj79 != null)
            {
                obj79TextDeferredValue = this.obj79.Text;
                this.obj79 = null;
            }
            break;
        case 80:
            if (this.obj80 != null)
            {
                obj80CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj80).Command;
                this.obj80 = null;
            }
            break;
        case 81:
            if (this.obj81 != null)
            {
                obj81CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj81).Command;
                this.obj81 = null;
            }
            break;
        case 82:
            if (this.obj82 != null)
            {
                obj82TextDeferredValue = this.obj82.Text;
                this.obj82 = null;
            }
            break;
        case 83:
            if (this.obj83 != null)
            {
                obj83CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj83).Command;
                this.obj83 = null;
            }
            break;
        case 84:
            if (this.obj84 != null)
            {
                obj84CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj84).Command;
                this.obj84 = null;
            }
            break;
        case 85:
            if (this.obj85 != null)
            {
                obj85IsOpenDeferredValue = this.obj85.IsOpen;
                obj85MessageDeferredValue = this.obj85.Message;
                this.obj85 = null;
            }
            break;
        case 86:
            if (this.obj86 != null)
            {
                obj86IsOpenDeferredValue = this.obj86.IsOpen;
                this.obj86 = null;
            }
            DisconnectUnloadedObject(92);
            break;
        case 87:
            if (this.obj87 != null)
            {
                obj87VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj87).Visibility;
                this.obj87 = null;
            }
            DisconnectUnloadedObject(90);
            DisconnectUnloadedObject(91);
            break;
        case 88:
            if (this.obj88 != null)
            {
                obj88VisibilityDeferredValue = ((Microsoft.UI.Xaml.UIElement)this.obj88).Visibility;
                this.obj88 = null;
            }
            DisconnectUnloadedObject(89);
            break;
        case 89:
            if (this.obj89 != null)
            {
                obj89CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj89).Command;
                this.obj89 = null;
            }
            break;
        case 90:
            if (this.obj90 != null)
            {
                obj90TagDeferredValue = ((Microsoft.UI.Xaml.FrameworkElement)this.obj90).Tag;
                this.obj90 = null;
            }
            break;
        case 91:
            if (this.obj91 != null)
            {
                obj91TagDeferredValue = ((Microsoft.UI.Xaml.FrameworkElement)this.obj91).Tag;
                this.obj91 = null;
            }
            break;
        case 92:
            if (this.obj92 != null)
            {
                obj92CommandDeferredValue = ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj92).Command;
                this.obj92 = null;
            }
            break;
        case 120:
            if (this.obj120 != null)
            {
                this.obj120 = null;
            }
            DisconnectUnloadedObject(127);
            break;
        case 127:
            if (this.obj127 != null)
            {
                obj127ContentDeferredValue = ((Microsoft.UI.Xaml.Controls.ContentControl)this.obj127).Content;
                obj127NavigateUriDeferredValue = this.obj127.NavigateUri;
                this.obj127 = null;
            }
            break;
        default:
            throw new global::System.ArgumentException("Invalid connectionId.");
        }
    }

    private void UpdateUnloadedElement(int connectionId) {
        switch (connectionId)
        {
        case 20:
            if (obj20LoadDeferredValue == true)
            {
                dataRoot.FindName("PortableManagementSection");
            }
            else
            {
                dataRoot.UnloadObject(obj20);
            }
            break;
        case 21:
            if (obj21LoadDeferredValue == true)
            {
                dataRoot.FindName("CreatePortableSection");
            }
            else
            {
                dataRoot.UnloadObject(obj21);
            }
            break;
        case 22:
            if (obj22LoadDeferredValue == true)
            {
                dataRoot.FindName("LicenseActivationSection");
            }
            else
            {
                dataRoot.UnloadObject(obj22);
            }
            break;
        case 25:
            if (obj25LoadDeferredValue == true)
            {
                dataRoot.FindName("ActivationInputPanel");
            }
            else
            {
                dataRoot.UnloadObject(obj25);
            }
            break;
        case 26:
            if (obj26LoadDeferredValue == true)
            {
                dataRoot.FindName("ActiveLicenseActions");
            }
            else
            {
                dataRoot.UnloadObject(obj26);
            }
            break;
        case 120:
            if (obj120LoadDeferredValue == true)
            {
                dataRoot.FindName("UpdateInfoBar");
            }
            else
            {
                dataRoot.UnloadObject(obj120);
            }
            break;
        default:
            throw new global::System.ArgumentException("Invalid connectionId.");
        }
    }

    public bool SetDataRoot(object newDataRoot)
    {
        bindingsTracking.ReleaseAllListeners();
        if (newDataRoot != null)
        {
            this.dataRoot = global::WinRT.CastExtensions.As<SettingsPage>(newDataRoot);
            return true;
        }
        return false;
    }

    public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
    {
        Initialize();
    }

    public void Loading(Microsoft.UI.Xaml.FrameworkElement src, object data)
    {
        Initialize();
    }

    public void SetConverterLookupRoot(Microsoft.UI.Xaml.FrameworkElement rootElement)
    {
        this.converterLookupRoot = new global::System.WeakReference<Microsoft.UI.Xaml.FrameworkElement>(rootElement);
    }

    public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
    {
        if (this.localResources == null)
        {
            this.converterLookupRoot.TryGetTarget(out Microsoft.UI.Xaml.FrameworkElement root);
            this.localResources = root.Resources;
            this.converterLookupRoot = null;
        }

        return this.localResources.ContainsKey(key) ? (global::Microsoft.UI.Xaml.Data.IValueConverter)this.localResources[key] : (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Microsoft.UI.Xaml.Application.Current.Resources[key];
    }

    private void CompleteUpdate(int phase)
    {
        while (UnloadedElementsToUpdate.Count > 0)
        {
            UpdateUnloadedElement(UnloadedElementsToUpdate.Dequeue());
        }
    }

    private void Update_(SettingsPage obj, int phase)
    {
        if (obj != null)
        {
            if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
            {
                this.Update_ViewModel(obj.ViewModel, phase);
            }
        }
        CompleteUpdate(phase);
    }
}
}
}
