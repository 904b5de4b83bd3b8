using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using drarenix.Tools.Benchmarking;

namespace drarenix.PCList;

/// <summary>
/// Routes one-off workload durations to the benchmark sinks as single
/// benchmark samples, each tagged with a benchmark name and a workload name.
/// </summary>
internal static class PCListBenchmarking
{
    private const string AppName = "PCList";

    /// <summary>
    /// Created once and reused by every sample; a new BenchmarkService is built per report around
    /// this shared array.
    /// </summary>
    private static readonly IBenchmarkSink[] _sinks =
    [
        new MonitoringBenchmarkSink("Benchmark.Sample")
    ];

    /// <summary>
    /// Zero intervals plus an immediate first sample make each Tick emit right away instead of
    /// waiting for a sampling window.
    /// </summary>
    private static readonly BenchmarkOptions _options = new()
    {
        IsEnabled = true,
        SampleInterval = TimeSpan.Zero,
        TelemetryInterval = TimeSpan.Zero,
        CaptureFirstSampleImmediately = true
    };

    /// <summary>
    /// Fire one benchmark sample for a measured event. <paramref name="benchmarkName"/>
    /// is the workload family ("ping", "ssh", "rdp"); <paramref name="workloadName"/>
    /// is the specific operation ("ping-once", "open-session", "disconnect").
    ///
    /// Throws nothing: failures are caught and logged, so a misbehaving sink
    /// will not break the caller's hot path.
    /// </summary>
    internal static void ReportDuration(
        string benchmarkName,
        string workloadName,
        TimeSpan duration,
        BenchmarkResult result = BenchmarkResult.Success,
        IReadOnlyDictionary<string, string>? dimensions = null,
        IReadOnlyDictionary<string, BenchmarkMetric>? metrics = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Case-insensitive keys mean a caller metric named "DurationMS" replaces the built-in
            // duration entry.
            var metricsDict = new Dictionary<string, BenchmarkMetric>(StringComparer.OrdinalIgnoreCase)
            {
                ["durationMs"] = new BenchmarkMetric(
                    duration.TotalMilliseconds,
                    "ms",
                    BenchmarkMetricKind.Duration,
                    HigherIsBetter: false)
            };
            // Caller metrics are copied after durationMs, so a caller entry with the same key
            // overrides the measured duration.
            if (metrics is not null)
                foreach (var kv in metrics) metricsDict[kv.Key] = kv.Value;

            var sample = new BenchmarkSample(
                TimestampUtc: DateTime.UtcNow,
                AppName: AppName,
                AppVersion: "0.6.5",
                BenchmarkName: benchmarkName,
                WorkloadName: workloadName,
                Result: result,
                PrimaryMetricName: "durationMs",
                Dimensions: dimensions ?? new Dictionary<string, string>(),
                Metrics: metricsDict);

            // A fresh service per call keeps no interval state between reports, so every call
            // produces exactly one sample.
            var service = new BenchmarkService(_options, _sinks);
            service.Tick(() => true, () => sample, cancellationToken);
        }
        catch (Exception ex)
        {
            // Never break the caller. Real failures still surface via Logger.
            drarenix.Tools.Logger.Logexception(ex, "PCListBenchmarking.ReportDuration");
        }
    }

    /// <summary>
    /// Convenience: time a synchronous delegate and emit the standard
    /// benchmark sample on completion. Throws propagate to the caller after
    /// the sample has been emitted (with <see cref="BenchmarkResult.Failed"/>).
    /// </summary>
    internal static void Measure(string benchmarkName, string workloadName, Action action)
    {
        var sw = Stopwatch.StartNew();
        var result = BenchmarkResult.Success;
        try
        {
            action();
        }
        catch
        {
            // Only the result flag is set here; the rethrow preserves the original stack, and
            // finally still reports the failed run.
            result = BenchmarkResult.Failed;
            throw;
        }
        finally
        {
            sw.Stop();
            // Runs on both success and failure; ReportDuration catches its own exceptions, so
            // reporting cannot replace the action's exception.
            ReportDuration(benchmarkName, workloadName, sw.Elapsed, result);
        }
    }

    /// <summary>Async variant of <see cref="Measure(string, string, Action)"/>.</summary>
    internal static async Task MeasureAsync(string benchmarkName, string workloadName, Func<Task> action)
    {
        var sw = Stopwatch.StartNew();
        var result = BenchmarkResult.Success;
        try
        {
            // The elapsed time covers the whole awaited task, not just its synchronous start.
            await action();
        }
        catch
        {
            result = BenchmarkResult.Failed;
            throw;
        }
        finally
        {
            sw.Stop();
            ReportDuration(benchmarkName, workloadName, sw.Elapsed, result);
        }
    }
}
