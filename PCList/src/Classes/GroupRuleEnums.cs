namespace drarenix.PCList.Classes
{
    /// <summary>
    /// The device property to evaluate in a group rule.
    /// </summary>
    public enum GroupRuleField
    {
        /// <summary>
        /// Stored as numbers, so existing entries must keep their order; add new fields at the end.
        /// </summary>
        Name,
        IPAddress,
        MACAddress,
        Manufacturer,
        DeviceType,
        Status,
        Description,
        CustomProperty  // Evaluates against a custom property value by ID
    }

    /// <summary>
    /// How to compare the device property value to the rule value.
    /// </summary>
    public enum GroupRuleOperator
    {
        /// <summary>
        /// Stored as numbers with each rule; reordering changes what saved rules mean. Operators an
        /// evaluator does not handle make the rule false.
        /// </summary>
        Contains,       // value contains rule.Value (case-insensitive)
        NotContains,    // value does not contain rule.Value
        Equals,         // exact match (case-insensitive)
        NotEquals,      // does not exactly match
        StartsWith,     // value starts with rule.Value
        InSubnet        // IP falls within CIDR block in rule.Value e.g. "192.168.1.0/24"
    }
}
