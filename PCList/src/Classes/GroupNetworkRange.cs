using System.ComponentModel.DataAnnotations;

namespace drarenix.PCList.Classes
{
    /// <summary>
    /// Defines a contiguous IP range belonging to a group.
    /// One group can have many ranges — e.g. "192.168.1.1 – 192.168.1.50"
    /// </summary>
    public class GroupNetworkRange
    {
        /// <summary>
        /// Primary key assigned by the database on insert.
        /// </summary>
        [Key]
        public int DBID { get; set; }
        /// <summary>
        /// Ranges are replaced as a whole per group through SetNetworkRanges.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// Start of the IP range, e.g. "192.168.1.1"
        /// </summary>
        public string StartIP { get; set; } = "";

        /// <summary>
        /// End of the IP range, e.g. "192.168.1.254"
        /// </summary>
        public string EndIP { get; set; } = "";
    }
}
