using drarenix.Tools;
using drarenix.Tools.Benchmarking;
using Xunit;

namespace PCList.Tests.Tools;

public sealed class BenchmarkTests
{
    /// <summary>
    /// One dimension and one duration metric, so each flattened key in the event can be matched
    /// against a single known value.
    /// </summary>
    private static BenchmarkSample Sample() => new(
        new DateTime(2025, 1, 2, 3, 4, 5, DateTimeKind.Utc), "PCList", "0.6.5", "pclist.network.scan", "Ping",
        BenchmarkResult.Success, "durationMs",
        new Dictionary<string, string> { ["method"] = "Ping" },
        new Dictionary<string, BenchmarkMetric> { ["durationMs"] = new(1234.5, "ms", BenchmarkMetricKind.Duration, false) });

    [Fact]
    public async Task A_sample_becomes_one_Benchmark_Sample_event_with_the_sink_keys()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        // CaptureFirstSampleImmediately lets the first Tick sample without waiting for an interval
        // to pass.
        var options = new BenchmarkOptions { IsEnabled = true, CaptureFirstSampleImmediately = true };

        new BenchmarkService(options, [new MonitoringBenchmarkSink()]).Tick(() => true, Sample);

        // Shutdown must report true, which means queued sends were delivered before events.jsonl
        // is read.
        Assert.True(await AppControlCenterService.ShutdownAsync());
        var received = Assert.Single(acc.Received("events.jsonl"));
        Assert.Equal("Benchmark.Sample", (string?)received["event"]);
        var props = received["props"]!;
        // The timestamp is written in round-trip form with seven fraction digits and a Z suffix.
        Assert.Equal("2025-01-02T03:04:05.0000000Z", (string?)props["TimestampUtc"]);
        Assert.Equal("pclist.network.scan", (string?)props["BenchmarkName"]);
        Assert.Equal("Ping", (string?)props["WorkloadName"]);
        Assert.Equal("Success", (string?)props["Result"]);
        Assert.Equal("durationMs", (string?)props["PrimaryMetricName"]);
        // Dimensions become "dimension.<key>" and metrics become "metric.<name>", with ".unit",
        // ".kind" and ".higherIsBetter" entries beside them. Every value is sent as a string, so
        // 1234.5 becomes "1234.5" and false becomes "False".
        Assert.Equal("Ping", (string?)props["dimension.method"]);
        Assert.Equal("1234.5", (string?)props["metric.durationMs"]);
        Assert.Equal("ms", (string?)props["metric.durationMs.unit"]);
        Assert.Equal("Duration", (string?)props["metric.durationMs.kind"]);
        Assert.Equal("False", (string?)props["metric.durationMs.higherIsBetter"]);
    }

    [Fact]
    public void Tick_samples_at_the_pace_of_its_options_and_asks_before_telemetry()
    {
        var sink = new RecordingSink();
        var service = new BenchmarkService(
            new BenchmarkOptions { IsEnabled = true, SampleInterval = TimeSpan.FromHours(1), CaptureFirstSampleImmediately = true },
            [sink]);

        // The first Tick samples at once, and its callback answers false. The second Tick falls
        // inside the one-hour interval and adds nothing.
        service.Tick(() => false, Sample);
        service.Tick(() => true, Sample);
        // A service without IsEnabled set, given a null callback, adds no context. The single
        // recorded context therefore comes from the first Tick and carries false.
        new BenchmarkService(new BenchmarkOptions { CaptureFirstSampleImmediately = true }, [sink]).Tick(null, Sample);

        Assert.Equal([false], sink.Contexts.Select(c => c.ShouldSendTelemetry));
    }

    private sealed class RecordingSink : IBenchmarkSink
    {
        public readonly List<BenchmarkSinkContext> Contexts = [];

        public Task WriteAsync(BenchmarkSample sample, BenchmarkSinkContext context, CancellationToken cancellationToken)
        {
            Contexts.Add(context);
            return Task.CompletedTask;
        }
    }
}
