using System.ComponentModel.DataAnnotations;

namespace drarenix.PCList.Classes
{
    /// <summary>
    /// A single rule that determines group membership for a device.
    /// Multiple rules within a group use AND logic — ALL must pass.
    /// </summary>
    public class GroupRule
    {
        /// <summary>
        /// Assigned by the database; SetRules always inserts fresh rows, so this changes on every
        /// save.
        /// </summary>
        [Key]
        public int DBID { get; set; }
        /// <summary>
        /// Rules are read and replaced per GroupId; they are used only when the group is RuleBased.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// The device property to evaluate.
        /// </summary>
        public GroupRuleField Field { get; set; }

        /// <summary>
        /// How to compare the property value to the rule value.
        /// </summary>
        public GroupRuleOperator Operator { get; set; }

        /// <summary>
        /// The value to compare against.
        /// e.g. "192.168.1." or "Cisco" or "InternalNetwork"
        /// </summary>
        public string Value { get; set; } = "";

        /// <summary>
        /// When Field = CustomProperty, this holds the ID of the
        /// CustomPropertyDefinition being evaluated.
        /// Null for all other field types.
        /// </summary>
        public int? CustomPropertyId { get; set; }

        /// <summary>
        /// When true, the result of this rule is inverted.
        /// </summary>
        public bool Negate { get; set; } = false;
    }
}
