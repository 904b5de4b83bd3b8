namespace drarenix.Tools.Addons;

/// <summary>
/// The add-on account state that the add-on store keeps as JSON; nothing in the build reads a field of it.
/// </summary>
public sealed class AddonAccountState {
}
