/*
 * Enumerations classifying benchmark metrics and run results, and a sink contract that receives
 * each BenchmarkSample with its context asynchronously under a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace drarenix.Tools.Benchmarking;

public enum BenchmarkMetricKind { Throughput, Latency, Duration, Count, Size, Memory, Percentage, Score, Other }

public enum BenchmarkResult { Success, Failed, Cancelled, Skipped }

public interface IBenchmarkSink {
	Task WriteAsync(BenchmarkSample sample, BenchmarkSinkContext context, CancellationToken cancellationToken);
}
