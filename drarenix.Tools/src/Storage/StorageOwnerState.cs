namespace drarenix.Tools.Storage;

/// <summary>
/// What a storage owner's session keeps between runs (saved as JSON by the credential store): the key
/// derivation salt and iterations, a hash of the derived auth key (to check a passphrase on resume)
/// and the server's session token. The passphrase is never kept.
/// </summary>
public sealed class StorageOwnerState {
	public string OwnerId { get; set; } = "";
	public byte[] KdfSalt { get; set; } = [];
	public int KdfIterations { get; set; }
	public byte[]? AuthKeyHash { get; set; }
	public string StorageToken { get; set; } = "";
	public DateTime? StorageTokenExpiresAt { get; set; }
}
