/*
 * Async load and save contract for portable license state; loading may return null.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace drarenix.Tools.Licensing;

public interface IPortableLicenseStore {
	Task<PortableLicenseState?> LoadAsync();
	Task SaveAsync(PortableLicenseState state);
}
