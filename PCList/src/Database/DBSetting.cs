/*
 * Maps one named setting row; Value holds text such as the version string that DBConn.Setup stores
 * under the name Version.
 */
using System.ComponentModel.DataAnnotations;

namespace drarenix.PCList.Database;

public class DBSetting
{
    [Key]
    public int? ID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public decimal NumValue { get; set; }
    public DBSettingTypes Type { get; set; }
}
