using System.ComponentModel.DataAnnotations;

namespace drarenix.PCList.Classes
{
    /// <summary>
    /// StartIP and EndIP hold address text; an empty string is the default when unset.
    /// </summary>
    public class GroupNetworkRange
    {
        [Key]
        public int DBID { get; set; }

        public int GroupId { get; set; }

        public string StartIP { get; set; } = "";

        public string EndIP { get; set; } = "";
    }
}
