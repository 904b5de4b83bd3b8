/*
 * Backs the dialog that creates or edits a custom property definition. Add mode derives a machine
 * name from the display name as it is typed; edit mode copies an existing definition's settings
 * and option list in and keeps that definition. The data type is held as an index into DataTypes
 * and cast to CustomPropertyDataType. TrySave either writes into the kept definition or builds a
 * new one as Result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace drarenix.PCList.ViewModels
{
    public partial class EditCustomPropertyDialogViewModel : ObservableObject
    {
        private readonly CustomPropertyDefinition? _existing;

        public string DialogTitle    { get; }
        public bool   IsSelectList   => DataTypeIndex == (int)CustomPropertyDataType.SelectList;
        public bool   IsNameEditable { get; }

        /// <summary>
        /// TrySave casts this index straight to CustomPropertyDataType, so the order of DataTypes
        /// must match the enum's numeric values; each change also raises a change notification for
        /// IsSelectList.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSelectList))]
        public partial int    DataTypeIndex    { get; set; } = 0;

        [ObservableProperty]
        public partial string DisplayName      { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Name             { get; set; } = string.Empty;

        [ObservableProperty]
        public partial bool   ShowInList       { get; set; } = false;

        [ObservableProperty]
        public partial int    ListColumnWidth  { get; set; } = 150;

        /// <summary>Populated on successful save; null on cancel.</summary>
        public CustomPropertyDefinition? Result { get; private set; }

        public string[]                       DataTypes     { get; } = ["Text", "Numeric", "Select List", "Boolean"];
        public ObservableCollection<string>   SelectOptions { get; } = [];

        /// <summary>Add mode — Name is auto-generated from DisplayName.</summary>
        public EditCustomPropertyDialogViewModel()
        {
            DialogTitle    = "New Custom Property";
            IsNameEditable = true;
        }

        /// <summary>Edit mode — populates all fields from the supplied property definition.</summary>
        public EditCustomPropertyDialogViewModel(CustomPropertyDefinition existing)
        {
            // Assigned before DisplayName below, so the DisplayName change handler already sees
            // edit mode and leaves the loaded Name alone.
            _existing      = existing;
            DialogTitle    = "Edit Custom Property";
            IsNameEditable = existing.PluginId is null; // plugin-supplied Name is locked

            DisplayName     = existing.DisplayName;
            Name            = existing.Name;
            DataTypeIndex   = (int)existing.DataType;
            ShowInList      = existing.ShowInList;
            ListColumnWidth = existing.ListColumnWidth;

            foreach (var opt in existing.GetSelectOptions())
                SelectOptions.Add(opt);
        }

        partial void OnDisplayNameChanged(string value)
        {
            // In add mode every DisplayName change overwrites Name. For example, "Serial Number
            // #2" is lowercased, each run of other characters becomes one underscore, and leading
            // or trailing underscores are dropped, giving "serial_number_2".
            if (IsNameEditable && _existing is null)
                Name = Regex.Replace(value.ToLowerInvariant(), @"[^a-z0-9]+", "_").Trim('_');
        }

        /// <summary>
        /// Validates input and builds <see cref="Result"/>.
        /// Returns <c>false</c> when DisplayName or Name is blank.
        /// </summary>
        public bool TrySave()
        {
            // Fails silently: it sets no error text and leaves Result unchanged.
            if (string.IsNullOrWhiteSpace(DisplayName) || string.IsNullOrWhiteSpace(Name))
                return false;

            var dataType = (CustomPropertyDataType)DataTypeIndex;

            if (_existing is not null)
            {
                _existing.DisplayName     = DisplayName.Trim();
                _existing.Name            = Name.Trim();
                _existing.DataType        = dataType;
                _existing.ShowInList      = ShowInList;
                _existing.ListColumnWidth = ListColumnWidth;
                // The option list is passed on whatever data type is chosen, not only for Select
                // List.
                _existing.SetSelectOptions(SelectOptions);
                Result = _existing;
            }
            else
            {
                var def = new CustomPropertyDefinition
                {
                    DisplayName     = DisplayName.Trim(),
                    Name            = Name.Trim(),
                    DataType        = dataType,
                    ShowInList      = ShowInList,
                    ListColumnWidth = ListColumnWidth
                };
                def.SetSelectOptions(SelectOptions);
                Result = def;
            }

            return true;
        }
    }
}
