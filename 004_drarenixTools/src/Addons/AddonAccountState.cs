namespace drarenix.Tools.Addons;

/// <summary>
/// The add-on account this installation uses (saved as JSON by the add-on store).
/// </summary>
public sealed class AddonAccountState {
	public string AccountKey { get; set; } = "";
}
