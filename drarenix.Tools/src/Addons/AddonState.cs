/*
 * Enumerations for add-on cache decisions, check states and spend outcomes, plus an async store
 * contract that loads, saves and clears an AddonAccountState.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace drarenix.Tools.Addons;

internal enum AddonCacheDecision {
	NoState,
	UseCachedValid,
	NeedsOnlineCheck,
}

public enum AddonCheckState {
	Unactivated,
	Valid,
	OfflineGrace,
	Stale,
}

public enum AddonSpendOutcome { Spent, InsufficientBalance, NotConsumable, Failed }

public interface IAddonStore {
	Task<AddonAccountState?> LoadAsync();
	Task SaveAsync(AddonAccountState state);
	Task ClearAsync();
}
