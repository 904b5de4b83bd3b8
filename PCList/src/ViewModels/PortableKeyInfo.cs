/// <summary>
/// A portable key the installed program issued from its licence pool, as the settings page lists it:
/// the server's id, the key and the user's note on it. In the global namespace, where the page's
/// generated bindings look for it.
/// </summary>
public sealed class PortableKeyInfo
{
    public int Id { get; init; }
    public string Key { get; init; } = "";
    public string Comment { get; set; } = "";
}
