using System.ComponentModel.DataAnnotations;

namespace drarenix.PCList.Classes
{
    /// <summary>
    /// Negate inverts the match of Field, Operator and Value; CustomPropertyId is null unless a
    /// custom property is used.
    /// </summary>
    public class GroupRule
    {
        [Key]
        public int DBID { get; set; }

        public int GroupId { get; set; }

        public GroupRuleField Field { get; set; }

        public GroupRuleOperator Operator { get; set; }

        public string Value { get; set; } = string.Empty;

        public int? CustomPropertyId { get; set; }

        public bool Negate { get; set; }
    }
}
