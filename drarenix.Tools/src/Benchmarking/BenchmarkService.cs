using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace drarenix.Tools.Benchmarking;

/// <summary>
/// Sampling pace: at most one sample per SampleInterval, and telemetry for at most one sample per
/// TelemetryInterval. With CaptureFirstSampleImmediately the first Tick samples at once; otherwise
/// the first sample waits one SampleInterval from the service's creation. Off unless IsEnabled.
/// </summary>
public sealed class BenchmarkOptions {
	public bool IsEnabled { get; set; }
	public TimeSpan SampleInterval { get; set; }
	public TimeSpan TelemetryInterval { get; set; }
	public bool CaptureFirstSampleImmediately { get; set; }
}

public sealed record BenchmarkMetric(double Value, string Unit, BenchmarkMetricKind Kind, bool HigherIsBetter);

public sealed record BenchmarkSample(
	DateTime TimestampUtc,
	string AppName,
	string AppVersion,
	string BenchmarkName,
	string WorkloadName,
	BenchmarkResult Result,
	string? PrimaryMetricName,
	IReadOnlyDictionary<string, string> Dimensions,
	IReadOnlyDictionary<string, BenchmarkMetric> Metrics);

/// <summary>
/// Tells a sink whether this sample may leave the machine.
/// </summary>
public sealed record BenchmarkSinkContext(bool ShouldSendTelemetry);

/// <summary>
/// Takes samples at the pace of its options and hands each to every sink.
/// </summary>
public sealed class BenchmarkService {
	private readonly BenchmarkOptions _options;
	private readonly IBenchmarkSink[] _sinks;
	private DateTime _lastSampleUtc;
	private DateTime _lastTelemetryUtc = DateTime.MinValue;

	public BenchmarkService(BenchmarkOptions options, IEnumerable<IBenchmarkSink> sinks) {
		_options = options ?? throw new ArgumentNullException(nameof(options));
		_sinks = sinks.ToArray();
		_lastSampleUtc = options.CaptureFirstSampleImmediately ? DateTime.MinValue : DateTime.UtcNow;
	}

	/// <summary>
	/// Takes a sample when one is due and writes it to the sinks. shouldSendTelemetry (null: yes) is
	/// asked only when telemetry is due. A sink that fails later is logged; one that throws at once
	/// reaches the caller.
	/// </summary>
	public void Tick(Func<bool>? shouldSendTelemetry, Func<BenchmarkSample> sampleFactory, CancellationToken cancellationToken = default) {
		if (!_options.IsEnabled || cancellationToken.IsCancellationRequested)
			return;
		var now = DateTime.UtcNow;
		if (now - _lastSampleUtc < _options.SampleInterval)
			return;
		_lastSampleUtc = now;

		var send = now - _lastTelemetryUtc >= _options.TelemetryInterval && (shouldSendTelemetry?.Invoke() ?? true);
		if (send)
			_lastTelemetryUtc = now;

		var sample = sampleFactory();
		var context = new BenchmarkSinkContext(send);
		var writes = _sinks.Select(sink => sink.WriteAsync(sample, context, cancellationToken)).ToArray();
		_ = Task.WhenAll(writes).ContinueWith(
			t => Logger.Logexception(t.Exception!.GetBaseException(), "BenchmarkService.Tick"),
			TaskContinuationOptions.OnlyOnFaulted);
	}
}
