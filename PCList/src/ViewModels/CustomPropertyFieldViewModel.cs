/*
 * Wraps one custom property definition for editing a single field: the label, type and option list
 * are read through from the definition on each access, while the edited text lives in Value. The
 * Is* flags let a view pick one editor, and BoolValue and NumericValue translate that single
 * string for typed controls.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using System;
using System.Collections.Generic;

namespace drarenix.PCList.ViewModels
{
    /// <summary>
    /// Represents a single custom property field rendered dynamically in the device editor.
    /// </summary>
    public partial class CustomPropertyFieldViewModel : ObservableObject, IFieldEditorViewModel
    {
        private readonly CustomPropertyDefinition _def;

        public int                  PropertyId    { get => _def.DBID;        }
        public string               DisplayName   { get => _def.DisplayName; }
        public CustomPropertyDataType DataType    { get => _def.DataType;    }
        /// <summary>
        /// Calls GetSelectOptions on every read rather than caching the list.
        /// </summary>
        public List<string>         SelectOptions { get => _def.GetSelectOptions(); }

        public bool IsText       { get => _def.DataType == CustomPropertyDataType.Text;       }
        public bool IsNumeric    { get => _def.DataType == CustomPropertyDataType.Numeric;    }
        public bool IsSelectList { get => _def.DataType == CustomPropertyDataType.SelectList; }
        public bool IsBoolean    { get => _def.DataType == CustomPropertyDataType.Boolean;    }

        [ObservableProperty]
        public partial string Value { get; set; } = string.Empty;

        // Convenience helpers for typed control bindings.
        public bool BoolValue
        {
            // Any text other than "true" in any letter case, including empty, reads as false; the
            // setter always writes lowercase "true" or "false".
            get => string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase);
            set { Value = value ? "true" : "false"; OnPropertyChanged(nameof(BoolValue)); }
        }

        public double NumericValue
        {
            // Parsing and formatting use the current culture; text that does not parse reads as 0,
            // so "abc" shows as 0 until a number is set.
            get => double.TryParse(Value, out var d) ? d : 0;
            set { Value = value.ToString(); OnPropertyChanged(nameof(NumericValue)); }
        }

        public CustomPropertyFieldViewModel(CustomPropertyDefinition def, string currentValue)
        {
            _def  = def;
            Value = currentValue;
        }
    }
}
