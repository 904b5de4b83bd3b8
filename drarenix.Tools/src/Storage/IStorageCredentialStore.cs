/*
 * Async per-owner store for StorageOwnerState keyed by owner id, plus outcome values for storage
 * authentication attempts.
 */
using System.Threading.Tasks;

namespace drarenix.Tools.Storage;

public interface IStorageCredentialStore {
	Task StoreOwnerStateAsync(string ownerId, StorageOwnerState state);
	Task<StorageOwnerState?> LoadOwnerStateAsync(string ownerId);
	Task DeleteOwnerStateAsync(string ownerId);
}

public enum StorageAuthOutcome {
	Success,
	InvalidCredentials,
	VerificationRequired,
	Failed,
}
