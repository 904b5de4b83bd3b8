/*
 * Async store for sync group secrets keyed by logical group key, supporting store, load, delete
 * and listing known group ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace drarenix.Tools.Sync;

public interface ISyncKeyStore {
	Task StoreGroupSecretAsync(string logicalGroupKey, SyncGroupSecret secret);
	Task<SyncGroupSecret?> LoadGroupSecretAsync(string logicalGroupKey);
	Task DeleteGroupSecretAsync(string logicalGroupKey);
	Task<IReadOnlyList<string>> ListKnownGroupIdsAsync();
}
