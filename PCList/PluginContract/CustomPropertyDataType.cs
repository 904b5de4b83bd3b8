namespace PCList.PluginContract;

/// <summary>
/// Data type of a custom property or plug-in setting. Stored as its number and picked by index in
/// the property editor, so the order stays as it is.
/// </summary>
public enum CustomPropertyDataType
{
    Text = 0,
    Numeric = 1,
    SelectList = 2,
    Boolean = 3
}
