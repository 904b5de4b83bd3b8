/*
 * Asks the user to confirm deactivating the website license in a modal dialog, answering true only
 * for the Deactivate button. The rest keeps the SettingsPage bindings in step with its view model.
 * Each UpdateChildListeners method moves event subscriptions from the object held in its cache
 * field to the new one. The PropertyChanged and CollectionChanged handlers then call
 * CompleteUpdate(DATA_CHANGED) when TryGetBindingObject yields a binding object. The
 * RegisterTwoWayListener methods hook dependency-property callbacks on password, text, toggle,
 * number and combo box controls, so each change on a control reaches its own UpdateTwoWay method.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

public sealed partial class SettingsPage : Page
{
    /// <summary>
    /// Resolves to true only when the user picks Deactivate; every other way of closing the dialog
    /// resolves to false.
    /// </summary>
    private async Task<bool> ShowDeactivateConfirmationAsync()
    {
        // DefaultButton set to Close makes Enter choose Cancel, so a stray keypress does not
        // deactivate. XamlRoot is taken from the page content so the dialog opens in this page's
        // window, which WinUI 3 requires for a ContentDialog.
        var dialog = new ContentDialog
        {
            Title = "Deactivate website license",
            Content = "Deactivate the website license on this device? " +
                      "This frees one device slot for another computer.",
            PrimaryButtonText = "Deactivate",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = Content.XamlRoot,
        };

        // Comparing against Primary means both Cancel (Close) and a dismissal with no button, such
        // as Escape (None), count as a refusal.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// SettingsPage_obj1_Bindings
    /// </summary>
    private partial class SettingsPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ISettingsPage_Bindings
    {
        // Fields for binding tracking information
        private partial class SettingsPage_obj1_BindingsTracking
        {
            // Update/hookup methods for each binding
            // Update handler for ViewModel.GeneratedKeys
            public void UpdateChildListeners_ViewModel_GeneratedKeys(global::System.Collections.ObjectModel.ObservableCollection<global::PortableKeyInfo> obj)
            {
                // This is a reference comparison. Passing the collection that is already cached
                // does nothing, which keeps the handlers from being attached twice to the same
                // instance.
                if (obj != cache_ViewModel_GeneratedKeys)
                {
                    // Detaching from the previous collection first stops its later changes from
                    // triggering updates. It also means the replaced collection no longer holds
                    // references to these handlers.
                    if (cache_ViewModel_GeneratedKeys != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_GeneratedKeys).PropertyChanged -= PropertyChanged_ViewModel_GeneratedKeys;
                        ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_GeneratedKeys).CollectionChanged -= CollectionChanged_ViewModel_GeneratedKeys;
                        // Clearing the cache here means that, when the new value is null, the
                        // field stays null, and any later non-null collection is treated as new.
                        cache_ViewModel_GeneratedKeys = null;
                    }
                    // A null argument ends with no subscriptions; nothing is listened to until a
                    // real collection arrives.
                    if (obj != null)
                    {
                        // Caching before subscribing records which instance carries the handlers,
                        // so the next swap detaches exactly these two.
                        cache_ViewModel_GeneratedKeys = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_GeneratedKeys;
                        ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged_ViewModel_GeneratedKeys;
                    }
                }
            }
            // Event Handling Method for PropertyChanged for: ViewModel.PluginCustomProperties
            public void PropertyChanged_ViewModel_PluginCustomProperties(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Nothing happens when TryGetBindingObject yields no object. Otherwise every
                // property change on the collection, whatever its name, ends in one
                // CompleteUpdate(DATA_CHANGED).
                if (TryGetBindingObject() is { } bindingObject)
                {
                    // A null or empty name, the usual signal that all properties changed, reaches
                    // the same CompleteUpdate call as a named one.
                    string propName = e.PropertyName;
                    global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.PCList.ViewModels.CustomPropertyEntryViewModel> senderObject = sender as global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.PCList.ViewModels.CustomPropertyEntryViewModel>;
                    if(string.IsNullOrEmpty(propName))
                    {
                    }
                    else
                    {
                        switch(propName)
                        {
                            default:
                            break;
                        }
                    }
                    bindingObject.CompleteUpdate(DATA_CHANGED);
                }
            }
            // Event Handling Method for CollectionChanged for: ViewModel.PluginCustomProperties
            public void CollectionChanged_ViewModel_PluginCustomProperties(global::System.Object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Any change to the collection (add, remove, move, replace or reset) leads to the
                // same CompleteUpdate call. The action and the items in the event arguments are
                // not read.
                if (TryGetBindingObject() is { } bindingObject)
                {
                    global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.PCList.ViewModels.CustomPropertyEntryViewModel> senderObject = sender as global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.PCList.ViewModels.CustomPropertyEntryViewModel>;
                    bindingObject.CompleteUpdate(DATA_CHANGED);
                }
            }
            // Update handler for ViewModel.PluginCustomProperties
            public void UpdateChildListeners_ViewModel_PluginCustomProperties(global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.PCList.ViewModels.CustomPropertyEntryViewModel> obj)
            {
                // This is the same swap as for GeneratedKeys, applied to the custom property
                // entries. A different instance gets the old one unhooked and the new one hooked;
                // the same instance is left as is.
                if (obj != cache_ViewModel_PluginCustomProperties)
                {
                    // Both events are removed from the old collection to match the pair added
                    // below; otherwise a replaced collection would keep calling these handlers.
                    if (cache_ViewModel_PluginCustomProperties != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_PluginCustomProperties).PropertyChanged -= PropertyChanged_ViewModel_PluginCustomProperties;
                        ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_PluginCustomProperties).CollectionChanged -= CollectionChanged_ViewModel_PluginCustomProperties;
                        // The cache is reset first, so a null argument leaves no reference to the
                        // replaced collection.
                        cache_ViewModel_PluginCustomProperties = null;
                    }
                    // With null, custom properties have no listener until a collection is
                    // assigned.
                    if (obj != null)
                    {
                        cache_ViewModel_PluginCustomProperties = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_PluginCustomProperties;
                        ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged_ViewModel_PluginCustomProperties;
                    }
                }
            }
            // Event Handling Method for PropertyChanged for: ViewModel.SelectedExportGroup
            public void PropertyChanged_ViewModel_SelectedExportGroup(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A change to any property of the selected DeviceGroup reaches
                // CompleteUpdate(DATA_CHANGED), provided a binding object is available.
                if (TryGetBindingObject() is { } bindingObject)
                {
                    string propName = e.PropertyName;
                    global::drarenix.PCList.Classes.DeviceGroup senderObject = sender as global::drarenix.PCList.Classes.DeviceGroup;
                    if(string.IsNullOrEmpty(propName))
                    {
                    }
                    else
                    {
                        switch(propName)
                        {
                            default:
                            break;
                        }
                    }
                    bindingObject.CompleteUpdate(DATA_CHANGED);
                }
            }
            // Update handler for ViewModel.SelectedExportGroup
            public void UpdateChildListeners_ViewModel_SelectedExportGroup(global::drarenix.PCList.Classes.DeviceGroup obj)
            {
                // The export group is tracked through PropertyChanged only, with no
                // CollectionChanged hookup. Selecting a different group moves that single
                // subscription across.
                if (obj != cache_ViewModel_SelectedExportGroup)
                {
                    // The explicit cast requires DeviceGroup to implement INotifyPropertyChanged;
                    // if it did not, the cast would throw InvalidCastException here and below.
                    if (cache_ViewModel_SelectedExportGroup != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_SelectedExportGroup).PropertyChanged -= PropertyChanged_ViewModel_SelectedExportGroup;
                        // The field is cleared before the null check, so deselecting the group
                        // drops the old subscription entirely.
                        cache_ViewModel_SelectedExportGroup = null;
                    }
                    if (obj != null)
                    {
                        cache_ViewModel_SelectedExportGroup = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_SelectedExportGroup;
                    }
                }
            }
            // Event Handling Method for PropertyChanged for: ViewModel.Notifications
            public void PropertyChanged_ViewModel_Notifications(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                // ObservableCollection raises PropertyChanged for its own Count and Item[]. Adding
                // a notification therefore also arrives here and triggers a refresh when a binding
                // object is available.
                if (TryGetBindingObject() is { } bindingObject)
                {
                    string propName = e.PropertyName;
                    global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.Tools.AppNotificationItem> senderObject = sender as global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.Tools.AppNotificationItem>;
                    if(string.IsNullOrEmpty(propName))
                    {
                    }
                    else
                    {
                        switch(propName)
                        {
                            default:
                            break;
                        }
                    }
                    bindingObject.CompleteUpdate(DATA_CHANGED);
                }
            }
            // Event Handling Method for CollectionChanged for: ViewModel.Notifications
            public void CollectionChanged_ViewModel_Notifications(global::System.Object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // The page refreshes once per CollectionChanged event. A Clear on the collection
                // arrives as a single Reset event, not one event per removed item.
                if (TryGetBindingObject() is { } bindingObject)
                {
                    global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.Tools.AppNotificationItem> senderObject = sender as global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.Tools.AppNotificationItem>;
                    bindingObject.CompleteUpdate(DATA_CHANGED);
                }
            }
            // Update handler for ViewModel.Notifications
            public void UpdateChildListeners_ViewModel_Notifications(global::System.Collections.ObjectModel.ObservableCollection<global::drarenix.Tools.AppNotificationItem> obj)
            {
                // A view model that assigns a new notifications collection, rather than editing
                // the old one, reaches this path, and both subscriptions move to the new instance.
                if (obj != cache_ViewModel_Notifications)
                {
                    // Both handlers are removed, mirroring the two added below, so neither keeps
                    // firing for a replaced collection.
                    if (cache_ViewModel_Notifications != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_Notifications).PropertyChanged -= PropertyChanged_ViewModel_Notifications;
                        ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_Notifications).CollectionChanged -= CollectionChanged_ViewModel_Notifications;
                        cache_ViewModel_Notifications = null;
                    }
                    if (obj != null)
                    {
                        cache_ViewModel_Notifications = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_Notifications;
                        ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged_ViewModel_Notifications;
                    }
                }
            }

            /// <summary>
            /// Each change to the password text calls UpdateTwoWay_29_Password. The binding object
            /// is looked up on every change, and the change is dropped when TryGetBindingObject
            /// yields none.
            /// </summary>
            public void RegisterTwoWayListener_29(global::Microsoft.UI.Xaml.Controls.PasswordBox sourceObject)
            {
                                // A dependency-property callback fires on any change of the
                                // effective value, including one written from code, not only on
                                // user typing. A value set into the control therefore also reaches
                                // the update method.
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.PasswordBox.PasswordProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_29_Password();
                    }
                });
            }

            /// <summary>
            /// TextBox.TextProperty changes on each edit, so UpdateTwoWay_54_Text runs for every
            /// keystroke rather than only when focus leaves the box.
            /// </summary>
            public void RegisterTwoWayListener_54(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_54_Text();
                    }
                });
            }

            /// <summary>
            /// Same per-edit hookup as RegisterTwoWayListener_54, for another TextBox, routed to
            /// UpdateTwoWay_58_Text.
            /// </summary>
            public void RegisterTwoWayListener_58(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_58_Text();
                    }
                });
            }

            /// <summary>
            /// A second PasswordBox whose changes go to UpdateTwoWay_74_Password, under the same
            /// check for a binding object.
            /// </summary>
            public void RegisterTwoWayListener_74(global::Microsoft.UI.Xaml.Controls.PasswordBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.PasswordBox.PasswordProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_74_Password();
                    }
                });
            }

            /// <summary>
            /// The callback ignores its sender and property arguments, because each listener is
            /// tied to one control and one fixed update method, here UpdateTwoWay_79_Text.
            /// </summary>
            public void RegisterTwoWayListener_79(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_79_Text();
                    }
                });
            }

            /// <summary>
            /// Another per-edit TextBox hookup, routed to UpdateTwoWay_82_Text.
            /// </summary>
            public void RegisterTwoWayListener_82(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_82_Text();
                    }
                });
            }

            /// <summary>
            /// IsOnProperty changes once per flip, so UpdateTwoWay_94_IsOn runs each time the
            /// switch changes state, whether the user or code flips it.
            /// </summary>
            public void RegisterTwoWayListener_94(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_94_IsOn();
                    }
                });
            }

            /// <summary>
            /// The callback watches NumberBox.ValueProperty, the numeric value, not the box's Text.
            /// UpdateTwoWay_95_Value therefore sees only changes to Value.
            /// </summary>
            public void RegisterTwoWayListener_95(global::Microsoft.UI.Xaml.Controls.NumberBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_95_Value();
                    }
                });
            }

            /// <summary>
            /// This ComboBox is tracked by SelectedItemProperty, so UpdateTwoWay_112_SelectedItem
            /// reacts to the chosen item. The other ComboBox listeners watch SelectedIndexProperty
            /// instead.
            /// </summary>
            public void RegisterTwoWayListener_112(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_112_SelectedItem();
                    }
                });
            }

            /// <summary>
            /// Second ToggleSwitch hookup, routed to UpdateTwoWay_114_IsOn.
            /// </summary>
            public void RegisterTwoWayListener_114(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_114_IsOn();
                    }
                });
            }

            /// <summary>
            /// Value changes on this NumberBox go to UpdateTwoWay_115_Value.
            /// </summary>
            public void RegisterTwoWayListener_115(global::Microsoft.UI.Xaml.Controls.NumberBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_115_Value();
                    }
                });
            }

            /// <summary>
            /// Value changes on this NumberBox go to UpdateTwoWay_116_Value.
            /// </summary>
            public void RegisterTwoWayListener_116(global::Microsoft.UI.Xaml.Controls.NumberBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_116_Value();
                    }
                });
            }

            /// <summary>
            /// Watching SelectedIndexProperty reports the position of the chosen entry. Clearing
            /// the selection sets the index to -1, which also fires this callback.
            /// </summary>
            public void RegisterTwoWayListener_117(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_117_SelectedIndex();
                    }
                });
            }

            /// <summary>
            /// Third ToggleSwitch hookup, routed to UpdateTwoWay_118_IsOn.
            /// </summary>
            public void RegisterTwoWayListener_118(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_118_IsOn();
                    }
                });
            }

            /// <summary>
            /// Same index-based tracking as RegisterTwoWayListener_117, for another ComboBox,
            /// routed to UpdateTwoWay_119_SelectedIndex.
            /// </summary>
            public void RegisterTwoWayListener_119(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
            {
                                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (sender, prop) =>
                {

                    if (TryGetBindingObject() is { } bindingObject)
                    {
                        bindingObject.UpdateTwoWay_119_SelectedIndex();
                    }
                });
            }
        }
    }

    /// <summary>
    /// SettingsPage_obj1_Bindings implements this contract, so callers can handle its bindings
    /// through these four members alone.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2607")]
    private interface ISettingsPage_Bindings
    {
        void Initialize();
        void Update();
        void StopTracking();
        /// <summary>
        /// Elements are identified by an int connection id, the same key type the scope connector
        /// below uses.
        /// </summary>
        void DisconnectUnloadedObject(int connectionId);
    }

    private interface ISettingsPage_BindingsScopeConnector
    {
        /// <summary>
        /// A WeakReference lets the scope refer to its parent without keeping that parent from
        /// being garbage-collected.
        /// </summary>
        global::System.WeakReference Parent { get; set; }
        bool ContainsElement(int connectionId);
        void RegisterForElementConnection(int connectionId, global::Microsoft.UI.Xaml.Markup.IComponentConnector connector);
    }
}
