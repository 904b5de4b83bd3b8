/*
 * One device's value for one property, always stored as a string.
 */
using System.ComponentModel.DataAnnotations;

namespace drarenix.PCList.Classes;

public class CustomPropertyValue
{
    [Key]
    public int DBID { get; set; }
    public int DeviceId { get; set; }
    public int PropertyId { get; set; }
    public string Value { get; set; } = string.Empty;
}
