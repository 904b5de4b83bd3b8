namespace drarenix.PCList.PCList_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void set_61_NumberBox_PlaceholderText(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_61_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_61_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_61_0.PlaceholderText = (string)Value;
        }
        private object get_62_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_62_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_62_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_62_0.PreventKeyboardDisplayOnProgrammaticFocus;
        }
        private void set_62_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_62_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_62_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_62_0.PreventKeyboardDisplayOnProgrammaticFocus = (bool)Value;
        }
        private object get_63_NumberBox_SelectionFlyout(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_63_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_63_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_63_0.SelectionFlyout;
        }
        private void set_63_NumberBox_SelectionFlyout(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_63_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_63_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_63_0.SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }
        private object get_64_NumberBox_SelectionHighlightColor(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_64_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_64_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_64_0.SelectionHighlightColor;
        }
        private void set_64_NumberBox_SelectionHighlightColor(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_64_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_64_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_64_0.SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }
        private object get_65_NumberBox_SmallChange(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_65_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_65_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_65_0.SmallChange;
        }
        private void set_65_NumberBox_SmallChange(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_65_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_65_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_65_0.SmallChange = (double)Value;
        }
        private object get_66_NumberBox_Text(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_66_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_66_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_66_0.Text;
        }
        private void set_66_NumberBox_Text(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_66_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_66_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_66_0.Text = (string)Value;
        }
        private object get_67_NumberBox_TextReadingOrder(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_67_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_67_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_67_0.TextReadingOrder;
        }
        private void set_67_NumberBox_TextReadingOrder(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_67_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_67_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_67_0.TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder)Value;
        }
        private object get_68_NumberBox_ValidationMode(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_68_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_68_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            return nsoutput_68_0.ValidationMode;
        }
        private void set_68_NumberBox_ValidationMode(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.NumberBox nsoutput_68_0 = default(global::Microsoft.UI.Xaml.Controls.NumberBox);
            nsoutput_68_0 = (global::Microsoft.UI.Xaml.Controls.NumberBox)instance;
            nsoutput_68_0.ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)Value;
        }
        private object get_69_RadioButtons_Items(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_69_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_69_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return (global::System.Collections.Generic.IList<object>)nsoutput_69_0.Items;
        }
        private object get_70_RadioButtons_ItemsSource(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_70_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_70_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_70_0.ItemsSource;
        }
        private void set_70_RadioButtons_ItemsSource(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_70_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_70_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_70_0.ItemsSource = (object)Value;
        }
        private object get_71_RadioButtons_SelectedIndex(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_71_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_71_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_71_0.SelectedIndex;
        }
        private void set_71_RadioButtons_SelectedIndex(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_71_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_71_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_71_0.SelectedIndex = (int)Value;
        }
        private object get_72_RadioButtons_ItemTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_72_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_72_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_72_0.ItemTemplate;
        }
        private void set_72_RadioButtons_ItemTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_72_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_72_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_72_0.ItemTemplate = (object)Value;
        }
        private object get_73_RadioButtons_MaxColumns(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_73_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_73_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_73_0.MaxColumns;
        }
        private void set_73_RadioButtons_MaxColumns(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_73_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_73_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_73_0.MaxColumns = (int)Value;
        }
        private object get_74_RadioButtons_Header(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_74_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_74_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_74_0.Header;
        }
        private void set_74_RadioButtons_Header(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_74_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_74_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_74_0.Header = (object)Value;
        }
        private object get_75_RadioButtons_HeaderTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_75_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_75_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_75_0.HeaderTemplate;
        }
        private void set_75_RadioButtons_HeaderTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_75_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_75_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_75_0.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_76_RadioButtons_SelectedItem(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_76_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_76_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            return nsoutput_76_0.SelectedItem;
        }
        private void set_76_RadioButtons_SelectedItem(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioButtons nsoutput_76_0 = default(global::Microsoft.UI.Xaml.Controls.RadioButtons);
            nsoutput_76_0 = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
            nsoutput_76_0.SelectedItem = (object)Value;
        }
        private object get_77_ConnectToPanel_ViewModel(object instance)
        {
            global::drarenix.PCList.UI.ConnectToPanel nsoutput_77_0 = default(global::drarenix.PCList.UI.ConnectToPanel);
            nsoutput_77_0 = (global::drarenix.PCList.UI.ConnectToPanel)instance;
            return nsoutput_77_0.ViewModel;
        }
        private object get_78_CredentialPage_ViewModel(object instance)
        {
            global::drarenix.PCList.UI.CredentialPage nsoutput_78_0 = default(global::drarenix.PCList.UI.CredentialPage);
            nsoutput_78_0 = (global::drarenix.PCList.UI.CredentialPage)instance;
            return nsoutput_78_0.ViewModel;
        }
        private object get_79_CustomPropertyCellsControl_Values(object instance)
        {
            global::drarenix.PCList.UI.CustomPropertyCellsControl nsoutput_79_0 = default(global::drarenix.PCList.UI.CustomPropertyCellsControl);
            nsoutput_79_0 = (global::drarenix.PCList.UI.CustomPropertyCellsControl)instance;
            return nsoutput_79_0.Values;
        }
        private void set_79_CustomPropertyCellsControl_Values(object instance, object Value)
        {
            global::drarenix.PCList.UI.CustomPropertyCellsControl nsoutput_79_0 = default(global::drarenix.PCList.UI.CustomPropertyCellsControl);
            nsoutput_79_0 = (global::drarenix.PCList.UI.CustomPropertyCellsControl)instance;
            nsoutput_79_0.Values = (global::System.Collections.Generic.Dictionary<int, string>)Value;
        }
        private object get_80_CustomPropertyFieldControl_Field(object instance)
        {
            global::drarenix.PCList.UI.CustomPropertyFieldControl nsoutput_80_0 = default(global::drarenix.PCList.UI.CustomPropertyFieldControl);
            nsoutput_80_0 = (global::drarenix.PCList.UI.CustomPropertyFieldControl)instance;
            return nsoutput_80_0.Field;
        }
        private void set_80_CustomPropertyFieldControl_Field(object instance, object Value)
        {
            global::drarenix.PCList.UI.CustomPropertyFieldControl nsoutput_80_0 = default(global::drarenix.PCList.UI.CustomPropertyFieldControl);
            nsoutput_80_0 = (global::drarenix.PCList.UI.CustomPropertyFieldControl)instance;
            nsoutput_80_0.Field = (global::drarenix.PCList.ViewModels.IFieldEditorViewModel)Value;
        }
        private object get_81_InfoBar_Content(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_81_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_81_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_81_0.Content;
        }
        private void set_81_InfoBar_Content(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_81_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_81_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_81_0.Content = (object)Value;
        }
        private object get_82_InfoBar_Severity(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_82_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_82_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_82_0.Severity;
        }
        private void set_82_InfoBar_Severity(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_82_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_82_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_82_0.Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
        private object get_83_InfoBar_IsOpen(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_83_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_83_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_83_0.IsOpen;
        }
        private void set_83_InfoBar_IsOpen(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_83_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_83_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_83_0.IsOpen = (bool)Value;
        }
        private object get_84_InfoBar_IsClosable(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_84_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_84_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_84_0.IsClosable;
        }
        private void set_84_InfoBar_IsClosable(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_84_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_84_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_84_0.IsClosable = (bool)Value;
        }
        private object get_85_InfoBar_ActionButton(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_85_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_85_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_85_0.ActionButton;
        }
        private void set_85_InfoBar_ActionButton(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_85_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_85_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_85_0.ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private object get_86_InfoBar_CloseButtonCommand(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_86_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_86_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_86_0.CloseButtonCommand;
        }
        private void set_86_InfoBar_CloseButtonCommand(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_86_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_86_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_86_0.CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_87_InfoBar_CloseButtonCommandParameter(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_87_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_87_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_87_0.CloseButtonCommandParameter;
        }
        private void set_87_InfoBar_CloseButtonCommandParameter(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_87_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_87_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_87_0.CloseButtonCommandParameter = (object)Value;
        }
        private object get_88_InfoBar_CloseButtonStyle(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_88_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_88_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_88_0.CloseButtonStyle;
        }
        private void set_88_InfoBar_CloseButtonStyle(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_88_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_88_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_88_0.CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_89_InfoBar_ContentTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_89_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_89_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_89_0.ContentTemplate;
        }
        private void set_89_InfoBar_ContentTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_89_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_89_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_89_0.ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_90_InfoBar_IconSource(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_90_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_90_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_90_0.IconSource;
        }
        private void set_90_InfoBar_IconSource(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_90_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_90_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_90_0.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object get_91_InfoBar_IsIconVisible(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_91_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_91_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_91_0.IsIconVisible;
        }
        private void set_91_InfoBar_IsIconVisible(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_91_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_91_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_91_0.IsIconVisible = (bool)Value;
        }
        private object get_92_InfoBar_Message(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_92_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_92_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_92_0.Message;
        }
        private void set_92_InfoBar_Message(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_92_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_92_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_92_0.Message = (string)Value;
        }
        private object get_93_InfoBar_TemplateSettings(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_93_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_93_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_93_0.TemplateSettings;
        }
        private object get_94_InfoBar_Title(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_94_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_94_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return nsoutput_94_0.Title;
        }
        private void set_94_InfoBar_Title(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.InfoBar nsoutput_94_0 = default(global::Microsoft.UI.Xaml.Controls.InfoBar);
            nsoutput_94_0 = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            nsoutput_94_0.Title = (string)Value;
        }
        private object get_95_EditCredentialDialog_ViewModel(object instance)
        {
            global::drarenix.PCList.UI.EditCredentialDialog nsoutput_95_0 = default(global::drarenix.PCList.UI.EditCredentialDialog);
            nsoutput_95_0 = (global::drarenix.PCList.UI.EditCredentialDialog)instance;
            return nsoutput_95_0.ViewModel;
        }
        private object get_96_EditCustomPropertyDialog_ViewModel(object instance)
        {
            global::drarenix.PCList.UI.EditCustomPropertyDialog nsoutput_96_0 = default(global::drarenix.PCList.UI.EditCustomPropertyDialog);
            nsoutput_96_0 = (global::drarenix.PCList.UI.EditCustomPropertyDialog)instance;
            return nsoutput_96_0.ViewModel;
        }
        private object get_97_TabView_TabItems(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_97_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_97_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return (global::System.Collections.Generic.IList<object>)nsoutput_97_0.TabItems;
        }
        private object get_98_TabView_IsAddTabButtonVisible(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_98_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_98_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_98_0.IsAddTabButtonVisible;
        }
        private void set_98_TabView_IsAddTabButtonVisible(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_98_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_98_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_98_0.IsAddTabButtonVisible = (bool)Value;
        }
        private object get_99_TabView_CanDragTabs(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_99_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_99_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_99_0.CanDragTabs;
        }
        private void set_99_TabView_CanDragTabs(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_99_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_99_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_99_0.CanDragTabs = (bool)Value;
        }
        private object get_100_TabView_TabWidthMode(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_100_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_100_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_100_0.TabWidthMode;
        }
        private void set_100_TabView_TabWidthMode(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_100_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_100_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_100_0.TabWidthMode = (global::Microsoft.UI.Xaml.Controls.TabViewWidthMode)Value;
        }
        private object get_101_TabView_AddTabButtonCommand(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_101_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_101_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_101_0.AddTabButtonCommand;
        }
        private void set_101_TabView_AddTabButtonCommand(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_101_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_101_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_101_0.AddTabButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_102_TabView_AddTabButtonCommandParameter(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_102_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_102_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_102_0.AddTabButtonCommandParameter;
        }
        private void set_102_TabView_AddTabButtonCommandParameter(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_102_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_102_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_102_0.AddTabButtonCommandParameter = (object)Value;
        }
        private object get_103_TabView_AllowDropTabs(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_103_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_103_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_103_0.AllowDropTabs;
        }
        private void set_103_TabView_AllowDropTabs(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_103_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_103_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_103_0.AllowDropTabs = (bool)Value;
        }
        private object get_104_TabView_CanReorderTabs(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_104_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_104_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_104_0.CanReorderTabs;
        }
        private void set_104_TabView_CanReorderTabs(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_104_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_104_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_104_0.CanReorderTabs = (bool)Value;
        }
        private object get_105_TabView_CanTearOutTabs(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_105_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_105_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_105_0.CanTearOutTabs;
        }
        private void set_105_TabView_CanTearOutTabs(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_105_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_105_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_105_0.CanTearOutTabs = (bool)Value;
        }
        private object get_106_TabView_CloseButtonOverlayMode(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_106_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_106_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_106_0.CloseButtonOverlayMode;
        }
        private void set_106_TabView_CloseButtonOverlayMode(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_106_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_106_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_106_0.CloseButtonOverlayMode = (global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode)Value;
        }
        private object get_107_TabView_SelectedIndex(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_107_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_107_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_107_0.SelectedIndex;
        }
        private void set_107_TabView_SelectedIndex(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_107_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_107_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_107_0.SelectedIndex = (int)Value;
        }
        private object get_108_TabView_SelectedItem(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_108_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_108_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_108_0.SelectedItem;
        }
        private void set_108_TabView_SelectedItem(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_108_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_108_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_108_0.SelectedItem = (object)Value;
        }
        private object get_109_TabView_TabItemTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_109_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_109_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_109_0.TabItemTemplate;
        }
        private void set_109_TabView_TabItemTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_109_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_109_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_109_0.TabItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_110_TabView_TabItemTemplateSelector(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_110_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_110_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_110_0.TabItemTemplateSelector;
        }
        private void set_110_TabView_TabItemTemplateSelector(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_110_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_110_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_110_0.TabItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_111_TabView_TabItemsSource(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_111_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_111_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_111_0.TabItemsSource;
        }
        private void set_111_TabView_TabItemsSource(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_111_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_111_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_111_0.TabItemsSource = (object)Value;
        }
        private object get_112_TabView_TabStripFooter(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_112_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_112_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_112_0.TabStripFooter;
        }
        private void set_112_TabView_TabStripFooter(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_112_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_112_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_112_0.TabStripFooter = (object)Value;
        }
        private object get_113_TabView_TabStripFooterTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_113_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_113_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_113_0.TabStripFooterTemplate;
        }
        private void set_113_TabView_TabStripFooterTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_113_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_113_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_113_0.TabStripFooterTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_114_TabView_TabStripHeader(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_114_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_114_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_114_0.TabStripHeader;
        }
        private void set_114_TabView_TabStripHeader(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_114_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_114_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_114_0.TabStripHeader = (object)Value;
        }
        private object get_115_TabView_TabStripHeaderTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_115_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_115_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return nsoutput_115_0.TabStripHeaderTemplate;
        }
        private void set_115_TabView_TabStripHeaderTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView nsoutput_115_0 = default(global::Microsoft.UI.Xaml.Controls.TabView);
            nsoutput_115_0 = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            nsoutput_115_0.TabStripHeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_116_TabViewItem_Header(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_116_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_116_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return nsoutput_116_0.Header;
        }
        private void set_116_TabViewItem_Header(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_116_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_116_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            nsoutput_116_0.Header = (object)Value;
        }
        private object get_117_TabViewItem_IsClosable(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_117_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_117_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return nsoutput_117_0.IsClosable;
        }
        private void set_117_TabViewItem_IsClosable(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_117_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_117_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            nsoutput_117_0.IsClosable = (bool)Value;
        }
        private object get_118_TabViewItem_HeaderTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_118_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_118_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return nsoutput_118_0.HeaderTemplate;
        }
        private void set_118_TabViewItem_HeaderTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_118_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_118_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            nsoutput_118_0.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_119_TabViewItem_IconSource(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_119_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_119_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return nsoutput_119_0.IconSource;
        }
        private void set_119_TabViewItem_IconSource(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_119_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_119_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            nsoutput_119_0.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object get_120_TabViewItem_TabViewTemplateSettings(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem nsoutput_120_0 = default(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            nsoutput_120_0 = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return nsoutput_120_0.TabViewTemplateSettings;
        }
        private object get_121_EditDeviceDialog_ViewModel(object instance)
        {
            global::drarenix.PCList.UI.EditDeviceDialog nsoutput_121_0 = default(global::drarenix.PCList.UI.EditDeviceDialog);
            nsoutput_121_0 = (global::drarenix.PCList.UI.EditDeviceDialog)instance;
            return nsoutput_121_0.ViewModel;
        }
        private object get_122_EditGroupDialog_Result(object instance)
        {
            global::drarenix.PCList.UI.EditGroupDialog nsoutput_122_0 = default(global::drarenix.PCList.UI.EditGroupDialog);
            nsoutput_122_0 = (global::drarenix.PCList.UI.EditGroupDialog)instance;
            return nsoutput_122_0.Result;
        }
        private object get_123_EditGroupDialog_ResultRules(object instance)
        {
            global::drarenix.PCList.UI.EditGroupDialog nsoutput_123_0 = default(global::drarenix.PCList.UI.EditGroupDialog);
            nsoutput_123_0 = (global::drarenix.PCList.UI.EditGroupDialog)instance;
            return nsoutput_123_0.ResultRules;
        }
        private object get_124_GroupRule_DBID(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_124_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_124_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_124_0.DBID;
        }
        private void set_124_GroupRule_DBID(object instance, object Value)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_124_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_124_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            nsoutput_124_0.DBID = (int)Value;
        }
        private object get_125_GroupRule_GroupId(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_125_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_125_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_125_0.GroupId;
        }
        private void set_125_GroupRule_GroupId(object instance, object Value)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_125_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_125_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            nsoutput_125_0.GroupId = (int)Value;
        }
        private object get_126_GroupRule_Field(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_126_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_126_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_126_0.Field;
        }
        private void set_126_GroupRule_Field(object instance, object Value)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_126_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_126_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            nsoutput_126_0.Field = (global::drarenix.PCList.Classes.GroupRuleField)Value;
        }
        private object get_127_GroupRule_Operator(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_127_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_127_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_127_0.Operator;
        }
        private void set_127_GroupRule_Operator(object instance, object Value)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_127_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_127_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            nsoutput_127_0.Operator = (global::drarenix.PCList.Classes.GroupRuleOperator)Value;
        }
        private object get_128_GroupRule_Value(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_128_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_128_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_128_0.Value;
        }
        private void set_128_GroupRule_Value(object instance, object Value)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_128_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_128_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            nsoutput_128_0.Value = (string)Value;
        }
        private object get_129_GroupRule_CustomPropertyId(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_129_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_129_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_129_0.CustomPropertyId;
        }
        private void set_129_GroupRule_CustomPropertyId(object instance, object Value)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_129_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_129_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            nsoutput_129_0.CustomPropertyId = (global::System.Nullable<int>)Value;
        }
        private object get_130_GroupRule_Negate(object instance)
        {
            global::drarenix.PCList.Classes.GroupRule nsoutput_130_0 = default(global::drarenix.PCList.Classes.GroupRule);
            nsoutput_130_0 = (global::drarenix.PCList.Classes.GroupRule)instance;
            return nsoutput_130_0.Negate;
        }
    }
}
