namespace drarenix.PCList.Database;

/// <summary>
/// How a settings row's Value is to be read; stored as its number.
/// </summary>
public enum DBSettingTypes
{
    String,
    Decimal,
    Boolean,
    DateTime
}
