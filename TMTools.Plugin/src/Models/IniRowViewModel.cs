/*
 * Represents one section/key row and its cells, and flags whether their values differ.
 */
using System.Collections.Generic;

namespace TMTools.Plugin.Models;

public sealed class IniRowViewModel
{
    public string Section { get; }
    public string Key { get; }
    public IReadOnlyList<IniCellViewModel> Cells { get; }
    /// <summary>
    /// Uses default equality, so rows with no cells or one cell give false, and values 1,1,2 give
    /// true.
    /// </summary>
    public bool HasDifference => Cells.Select(c => c.Value).Distinct().Count() > 1;
    public IniRowViewModel(string section, string key, IReadOnlyList<IniCellViewModel> cells)
    { Section = section; Key = key; Cells = cells; }
}
