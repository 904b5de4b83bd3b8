using drarenix.Tools;

namespace drarenix.Tools.Benchmarking;

/// <summary>
/// Emits each sample as a "Benchmark.Sample" product-usage event via App Control Center,
/// which we only do when the consent gate clears.
/// </summary>
public sealed class MonitoringBenchmarkSink : IBenchmarkSink {
    private readonly string _eventName;

    public MonitoringBenchmarkSink(string eventName = "Benchmark.Sample") {
        _eventName = eventName;
    }

    public Task WriteAsync(BenchmarkSample sample, BenchmarkSinkContext context, CancellationToken cancellationToken) {
        // A disabled context or a cancelled token skips the send entirely, and the returned task
        // still completes successfully.
        if (!context.ShouldSendTelemetry || cancellationToken.IsCancellationRequested)
            return Task.CompletedTask;

        Monitoring.SendAppEvent(_eventName, ToTelemetryProperties(sample));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Flattens a sample's dimensions and metrics into the Dictionary&lt;string,string&gt; shape
    /// App Control Center expects. Dimension keys are prefixed with "dimension.", metric keys
    /// with "metric."; each metric also gets auxiliary "metric.&lt;key&gt;.unit", ".kind", and
    /// ".higherIsBetter" properties.
    /// </summary>
    public static Dictionary<string, string> ToTelemetryProperties(BenchmarkSample sample) {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        // Keys differ only by case across dimensions and metrics, so "metric.FPS" and "metric.fps"
        // collapse into one entry and the later one wins.
        var props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["TimestampUtc"] = sample.TimestampUtc.ToString("O", inv),
            ["AppName"] = sample.AppName,
            ["AppVersion"] = sample.AppVersion,
            ["BenchmarkName"] = sample.BenchmarkName,
            ["WorkloadName"] = sample.WorkloadName,
            ["Result"] = sample.Result.ToString(),
        };

        if (!string.IsNullOrWhiteSpace(sample.PrimaryMetricName))
            props["PrimaryMetricName"] = sample.PrimaryMetricName;

        // A dimension named, e.g., "x" becomes "dimension.x"; the prefix keeps it from overwriting
        // the fixed top-level keys.
        foreach (var kv in sample.Dimensions)
            props["dimension." + kv.Key] = kv.Value;

        foreach (var kv in sample.Metrics) {
            // A metric "fps" with value 59.5 gives "metric.fps" = "59.5", along with
            // "metric.fps.unit", ".kind" and ".higherIsBetter".
            props["metric." + kv.Key] = kv.Value.Value.ToString(inv);
            props["metric." + kv.Key + ".unit"] = kv.Value.Unit;
            props["metric." + kv.Key + ".kind"] = kv.Value.Kind.ToString();
            props["metric." + kv.Key + ".higherIsBetter"] = kv.Value.HigherIsBetter.ToString();
        }

        return props;
    }
}
