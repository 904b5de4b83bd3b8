/*
 * Choices offered by a store review prompt, and an async store recording whether the prompt was
 * dismissed.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace drarenix.Tools.StoreReview;

public enum StoreReviewPromptChoice {
	RateNow,
	Later,
	NeverAskAgain,
}

public interface IStoreReviewStateStore {
	Task<bool> IsDismissedAsync();
	Task SetDismissedAsync(bool dismissed);
}
