using drarenix.PCList.Classes;
using System.Collections.Generic;

namespace drarenix.PCList.ViewModels
{
    /// <summary>
    /// Common interface for all custom-property field editor view models.
    /// </summary>
    public interface IFieldEditorViewModel
    {
        CustomPropertyDataType DataType { get; }
        string DisplayName { get; }
        List<string> SelectOptions { get; }

        /// <summary>
        /// Text form of the value, used alongside the typed properties below.
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Typed views used by the yes/no and numeric editors.
        /// </summary>
        bool BoolValue { get; set; }
        double NumericValue { get; set; }
    }
}
