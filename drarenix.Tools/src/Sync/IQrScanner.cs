/*
 * Async QR scanning contract returning the scanned string; scanning can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace drarenix.Tools.Sync;

public interface IQrScanner {
	Task<string> ScanAsync(CancellationToken cancellationToken = default);
}
