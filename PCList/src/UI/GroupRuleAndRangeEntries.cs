using Microsoft.UI.Xaml.Controls.Primitives;
using drarenix.PCList.Classes;
using Windows.UI;

namespace drarenix.PCList.UI;

/// <summary>
/// View-model wrapper for one rule row — adds a pre-formatted <see cref="DisplayText"/>
/// so the ListView's ItemTemplate only needs a plain <c>{Binding}</c> with no nested
/// expression-based bindings, which are known to throw on ListView item content.
/// </summary>
internal sealed class RuleEntryViewModel {
    /// <summary>The underlying <see cref="GroupRule"/> being displayed.</summary>
    public GroupRule Rule { get; }
    /// <summary>Pre-composed text shown in the rule list row (e.g. <c>Hostname  contains  ACME</c>).</summary>
    public string    DisplayText { get; }

    public RuleEntryViewModel(GroupRule rule, string? customPropertyDisplayName = null) {
        Rule = rule;
        // Operators without a listed label show their enum name, so a newly added operator still
        // renders.
        var opLabel = rule.Operator switch {
            GroupRuleOperator.Contains     => "contains",
            GroupRuleOperator.NotContains  => "does not contain",
            GroupRuleOperator.Equals       => "=",
            GroupRuleOperator.NotEquals    => "≠",
            GroupRuleOperator.StartsWith   => "starts with",
            GroupRuleOperator.InSubnet      => "in subnet",
            _                               => rule.Operator.ToString(),
        };
        // A custom-property rule falls back to "Property #" plus its id when no display name is
        // passed, so the row never shows a bare field name that hides which property it tests.
        var fieldLabel = rule.Field == GroupRuleField.CustomProperty
            ? customPropertyDisplayName ?? $"Property #{rule.CustomPropertyId}"
            : rule.Field.ToString();
        // Negate is shown as a separate "NOT" prefix, independent of the operator, so "NOT
        // Hostname  does not contain  X" can appear.
        var negateLabel = rule.Negate ? "NOT  " : string.Empty;
        DisplayText     = $"{negateLabel}{fieldLabel}  {opLabel}  {rule.Value}";
    }
}

internal class NetworkRangeEntry {
    #region Properties

    public GroupNetworkRange Range { get; }

    /// <summary>Pre-rendered row text — "StartIP  –  EndIP" — bound by the subnet ListView.</summary>
    public string DisplayText => Range.StartIP + "  –  " + Range.EndIP;

    #endregion

    #region Constructor

    /// <summary>
    /// The range is fixed at construction; DisplayText is recomputed from it on every read.
    /// </summary>
    public NetworkRangeEntry(GroupNetworkRange range) => Range = range;

    #endregion
}
