#pragma warning disable 1591

namespace drarenix.PCList.UI
{
    public sealed partial class SettingsPage : 
        global::Microsoft.UI.Xaml.Controls.Page, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class SettingsPage_obj1_Bindings: global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::drarenix.PCList.UI.SettingsPage.ISettingsPage_Bindings
        {
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 2:
                        this.obj2 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsRepeater>(target);
                        break;
                    case 4:
                        this.obj4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 5:
                        this.obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                        break;
                    case 17:
                        this.obj17 = global::WinRT.CastExtensions.As<global::drarenix.Tools.WinUI.Licensing.LicenseStatusPanel>(target);
                        break;
                    case 20:
                        this.obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 21:
                        this.obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 22:
                        this.obj22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (!UnloadedElementsToUpdate.Contains(25))
                        {
                            UnloadedElementsToUpdate.Enqueue(25);
                        }

                        if (!UnloadedElementsToUpdate.Contains(26))
                        {
                            UnloadedElementsToUpdate.Enqueue(26);
                        }

                        break;
                    case 23:
                        this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj23 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj23, this.obj23IsOpenDeferredValue);
                        }

                        if (obj23 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj23, this.obj23MessageDeferredValue, null);
                        }

                        break;
                    case 24:
                        this.obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj24 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj24, this.obj24IsOpenDeferredValue);
                        }

                        if (obj24 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj24, this.obj24MessageDeferredValue, null);
                        }

                        break;
                    case 25:
                        this.obj25 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 26:
                        this.obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 27:
                        this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj27 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj27, this.obj27CommandDeferredValue, null);
                        }

                        break;
                    case 28:
                        this.obj28 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj28 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj28, this.obj28CommandDeferredValue, null);
                        }

                        break;
                    case 29:
                        this.obj29 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                        if (obj29 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj29, this.obj29PasswordDeferredValue, null);
                        }

                        this.bindingsTracking.RegisterTwoWayListener_29(obj29);
                        break;
                    case 30:
                        this.obj30 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj30 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj30, this.obj30CommandDeferredValue, null);
                        }

                        break;
                    case 31:
                        this.obj31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj31 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj31, this.obj31CommandDeferredValue, null);
                        }

                        if (obj31 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj31, this.obj31IsEnabledDeferredValue);
                        }

                        break;
                    case 32:
                        this.obj32 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        if (obj32 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj32, this.obj32IsActiveDeferredValue);
                        }

                        break;
                    case 33:
                        this.obj33 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        if (obj33 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj33, this.obj33TextDeferredValue, null);
                        }

                        break;
                    case 34:
                        this.obj34 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj34 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj34, this.obj34VisibilityDeferredValue);
                        }

                        break;
                    case 35:
                        this.obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj35 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj35, this.obj35VisibilityDeferredValue);
                        }

                        break;
                    case 36:
                        this.obj36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj36 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj36, this.obj36VisibilityDeferredValue);
                        }

                        break;
                    case 37:
                        this.obj37 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                        if (obj37 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj37, this.obj37ItemsSourceDeferredValue, null);
                        }

                        break;
                    case 38:
                        this.obj38 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj38 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj38, this.obj38CommandDeferredValue, null);
                        }

                        if (obj38 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj38, this.obj38IsEnabledDeferredValue);
                        }

                        break;
                    case 51:
                        this.obj51 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        if (obj51 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj51, this.obj51TextDeferredValue, null);
                        }

                        break;
                    case 52:
                        this.obj52 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj52 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj52, this.obj52CommandDeferredValue, null);
                        }

                        break;
                    case 53:
                        this.obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj53 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj53, this.obj53MessageDeferredValue, null);
                        }

                        break;
                    case 54:
                        this.obj54 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        if (obj54 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj54, this.obj54TextDeferredValue, null);
                        }

                        this.bindingsTracking.RegisterTwoWayListener_54(obj54);
                        break;
                    case 55:
                        this.obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj55 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj55, this.obj55CommandDeferredValue, null);
                        }

                        break;
                    case 56:
                        this.obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj56 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj56, this.obj56CommandDeferredValue, null);
                        }

                        break;
                    case 57:
                        this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj57 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj57, this.obj57CommandDeferredValue, null);
                        }

                        break;
                    case 58:
                        this.obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        if (obj58 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj58, this.obj58TextDeferredValue, null);
                        }

                        this.bindingsTracking.RegisterTwoWayListener_58(obj58);
                        break;
                    case 59:
                        this.obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj59 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj59, this.obj59CommandDeferredValue, null);
                        }

                        break;
                    case 60:
                        this.obj60 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        if (obj60 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj60, this.obj60VisibilityDeferredValue);
                        }

                        break;
                    case 61:
                        this.obj61 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        if (obj61 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj61, this.obj61TextDeferredValue, null);
                        }

                        break;
                    case 62:
                        this.obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj62 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj62, this.obj62CommandDeferredValue, null);
                        }

                        break;
                    case 63:
                        this.obj63 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj63 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj63, this.obj63TagDeferredValue, null);
                        }

                        if (obj63 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj63, this.obj63VisibilityDeferredValue);
                        }

                        break;
                    case 64:
                        this.obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj64 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj64, this.obj64TagDeferredValue, null);
                        }

                        if (obj64 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj64, this.obj64VisibilityDeferredValue);
                        }

                        break;
                    case 65:
                        this.obj65 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj65 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj65, this.obj65IsOpenDeferredValue);
                        }

                        if (obj65 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj65, this.obj65MessageDeferredValue, null);
                        }

                        break;
                    case 66:
                        this.obj66 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj66 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj66, this.obj66IsOpenDeferredValue);
                        }

                        if (obj66 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj66, this.obj66MessageDeferredValue, null);
                        }

                        break;
                    case 67:
                        this.obj67 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj67 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj67, this.obj67VisibilityDeferredValue);
                        }

                        break;
                    case 68:
                        this.obj68 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj68 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj68, this.obj68VisibilityDeferredValue);
                        }

                        break;
                    case 69:
                        this.obj69 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        if (obj69 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj69, this.obj69VisibilityDeferredValue);
                        }

                        break;
                    case 70:
                        this.obj70 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj70 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj70, this.obj70CommandDeferredValue, null);
                        }

                        break;
                    case 71:
                        this.obj71 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj71 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj71, this.obj71CommandDeferredValue, null);
                        }

                        break;
                    case 72:
                        this.obj72 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        if (obj72 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj72, this.obj72TextDeferredValue, null);
                        }

                        break;
                    case 73:
                        this.obj73 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj73 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj73, this.obj73CommandDeferredValue, null);
                        }

                        if (obj73 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj73, this.obj73VisibilityDeferredValue);
                        }

                        break;
                    case 74:
                        this.obj74 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                        if (obj74 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj74, this.obj74PasswordDeferredValue, null);
                        }

                        this.bindingsTracking.RegisterTwoWayListener_74(obj74);
                        break;
                    case 75:
                        this.obj75 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj75 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj75, this.obj75CommandDeferredValue, null);
                        }

                        break;
                    case 76:
                        this.obj76 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        if (obj76 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj76, this.obj76VisibilityDeferredValue);
                        }

                        break;
                    case 77:
                        this.obj77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj77 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj77, this.obj77VisibilityDeferredValue);
                        }

                        break;
                    case 78:
                        this.obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj78 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj78, this.obj78VisibilityDeferredValue);
                        }

                        break;
                    case 79:
                        this.obj79 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        if (obj79 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj79, this.obj79TextDeferredValue, null);
                        }

                        this.bindingsTracking.RegisterTwoWayListener_79(obj79);
                        break;
                    case 80:
                        this.obj80 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj80 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj80, this.obj80CommandDeferredValue, null);
                        }

                        break;
                    case 81:
                        this.obj81 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj81 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj81, this.obj81CommandDeferredValue, null);
                        }

                        break;
                    case 82:
                        this.obj82 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        if (obj82 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj82, this.obj82TextDeferredValue, null);
                        }

                        this.bindingsTracking.RegisterTwoWayListener_82(obj82);
                        break;
                    case 83:
                        this.obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj83 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj83, this.obj83CommandDeferredValue, null);
                        }

                        break;
                    case 84:
                        this.obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj84 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj84, this.obj84CommandDeferredValue, null);
                        }

                        break;
                    case 85:
                        this.obj85 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj85 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj85, this.obj85IsOpenDeferredValue);
                        }

                        if (obj85 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj85, this.obj85MessageDeferredValue, null);
                        }

                        break;
                    case 86:
                        this.obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        if (obj86 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj86, this.obj86IsOpenDeferredValue);
                        }

                        break;
                    case 87:
                        this.obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        if (obj87 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj87, this.obj87VisibilityDeferredValue);
                        }

                        break;
                    case 88:
                        this.obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        if (obj88 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj88, this.obj88VisibilityDeferredValue);
                        }

                        break;
                    case 89:
                        this.obj89 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj89 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj89, this.obj89CommandDeferredValue, null);
                        }

                        break;
                    case 90:
                        this.obj90 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj90 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj90, this.obj90TagDeferredValue, null);
                        }

                        break;
                    case 91:
                        this.obj91 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj91 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj91, this.obj91TagDeferredValue, null);
                        }

                        break;
                    case 92:
                        this.obj92 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (obj92 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj92, this.obj92CommandDeferredValue, null);
                        }

                        break;
                    case 93:
                        this.obj93 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 94:
                        this.obj94 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_94(obj94);
                        break;
                    case 95:
                        this.obj95 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_95(obj95);
                        break;
                    case 96:
                        this.obj96 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 97:
                        this.obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsRepeater>(target);
                        break;
                    case 98:
                        this.obj98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 99:
                        this.obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsRepeater>(target);
                        break;
                    case 112:
                        this.obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_112(obj112);
                        break;
                    case 113:
                        this.obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 114:
                        this.obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_114(obj114);
                        break;
                    case 115:
                        this.obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_115(obj115);
                        break;
                    case 116:
                        this.obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_116(obj116);
                        break;
                    case 117:
                        this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_117(obj117);
                        break;
                    case 118:
                        this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        this.bindingsTracking.RegisterTwoWayListener_118(obj118);
                        break;
                    case 119:
                        this.obj119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                        this.bindingsTracking.RegisterTwoWayListener_119(obj119);
                        break;
                    case 120:
                        this.obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 121:
                        this.obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 122:
                        this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsRepeater>(target);
                        break;
                    case 127:
                        this.obj127 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                        if (obj127 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj127, this.obj127ContentDeferredValue, null);
                        }

                        if (obj127 != null)
                        {
                            global::drarenix.PCList.UI.SettingsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_HyperlinkButton_NavigateUri(obj127, this.obj127NavigateUriDeferredValue, null);
                        }

                        break;
                    case 128:
                        this.obj128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 129:
                        this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 130:
                        this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 131:
                        this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

#pragma warning restore 1591
