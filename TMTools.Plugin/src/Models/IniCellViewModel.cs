namespace TMTools.Plugin.Models;

/// <summary>
/// One compared value of an INI key, shown as a cell of an <see cref="IniRowViewModel"/>.
/// </summary>
public sealed class IniCellViewModel
{
    public string Value { get; init; } = string.Empty;
}
