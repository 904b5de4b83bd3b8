/*
 * Async store for one install token string; loading may return null.
 */
using System.Threading.Tasks;

namespace drarenix.Tools;

public interface IInstallTokenStore {
	Task<string?> LoadAsync();
	Task SaveAsync(string token);
	Task ClearAsync();
}
