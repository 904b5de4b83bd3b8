/*
 * Enumerations for license cache decisions, check states, and the outcomes of activation, store
 * claims and portable pool registration, plus an async store that loads, saves and clears
 * LicenseState.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace drarenix.Tools.Licensing;

internal enum CacheDecision {
	NoState,
	UseCachedValid,
	NeedsOnlineCheck,
	/// <summary>
	/// Unlike AddonCacheDecision, this adds a separate case for an expired subscription.
	/// </summary>
	ExpiredSubscription,
}

public enum LicenseCheckState {
	Unlicensed,
	Valid,
	OfflineGrace,
	Expired,
	Revoked,
}

public enum LicenseActivationOutcome {
	Activated,
	InvalidKey,
	NoSlotsAvailable,
	Expired,
	Revoked,
	Failed,
}

public enum StoreClaimOutcome {
	VerificationRequired,
	AlreadyClaimed,
	Failed,
}

public enum PortableLicensePoolRegistrationOutcome {
	Registered,
	EmailVerificationRequired,
	ReissueVerificationRequired,
	Failed,
}

public interface ILicenseStore {
	Task<LicenseState?> LoadAsync();
	Task SaveAsync(LicenseState state);
	Task ClearAsync();
}
