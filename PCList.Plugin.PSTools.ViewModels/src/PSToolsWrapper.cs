using System.Diagnostics;

namespace PCList.Plugin.PSTools.ViewModels;

/// <summary>
/// Runs the PsTools programs from the configured PsTools folder and returns what they print.
/// A program that cannot start, exits with a non-zero code or is cancelled raises an exception,
/// whose message the view models show.
/// </summary>
public static class PSToolsWrapper
{
    public static Task<string> RunPsInfo(string target, string psToolsPath, CancellationToken ct)
        => Run(psToolsPath, "psinfo", ct, $@"\\{target}");

    /// <summary>ICMP ping, or TCP connects when <paramref name="port"/> is set (psping's "target:port" form).</summary>
    public static Task<string> RunPsPing(string target, string psToolsPath, int count, string port, CancellationToken ct)
        => Run(psToolsPath, "psping", ct, "-n", count.ToString(),
               string.IsNullOrWhiteSpace(port) ? target : $"{target}:{port.Trim()}");

    public static Task<string> RunPsServiceQuery(string target, string psToolsPath, CancellationToken ct)
        => Run(psToolsPath, "psservice", ct, $@"\\{target}", "query", "-s", "all");

    public static Task<string> RunPsServiceStart(string target, string psToolsPath, string serviceName, CancellationToken ct)
        => Run(psToolsPath, "psservice", ct, $@"\\{target}", "start", serviceName);

    public static Task<string> RunPsServiceStop(string target, string psToolsPath, string serviceName, CancellationToken ct)
        => Run(psToolsPath, "psservice", ct, $@"\\{target}", "stop", serviceName);

    public static Task<string> RunPsServiceRestart(string target, string psToolsPath, string serviceName, CancellationToken ct)
        => Run(psToolsPath, "psservice", ct, $@"\\{target}", "restart", serviceName);

    /// <summary>The newest <paramref name="maxEvents"/> records of a log, one comma-separated line each.</summary>
    public static Task<string> RunPsLogList(string target, string psToolsPath, string logName, int maxEvents, CancellationToken ct)
        => Run(psToolsPath, "psloglist", ct, $@"\\{target}", "-s", "-n", maxEvents.ToString(), logName);

    private static async Task<string> Run(string psToolsPath, string tool, CancellationToken ct, params string[] args)
    {
        // The PsTools are Windows programs (tool.exe); elsewhere the folder holds programs without
        // an extension. -accepteula keeps a first run from waiting for the licence prompt.
        var psi = new ProcessStartInfo(Path.Combine(psToolsPath, OperatingSystem.IsWindows() ? tool + ".exe" : tool))
        {
            RedirectStandardOutput = true,
            RedirectStandardError  = true,
            UseShellExecute        = false,
            CreateNoWindow         = true,
        };
        psi.ArgumentList.Add("-accepteula");
        foreach (var arg in args) psi.ArgumentList.Add(arg);

        using var process = Process.Start(psi) ?? throw new InvalidOperationException($"{tool} could not be started.");
        var output = process.StandardOutput.ReadToEndAsync(ct);
        var error  = process.StandardError.ReadToEndAsync(ct);
        try
        {
            await process.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }

        if (process.ExitCode != 0)
        {
            var message = (await error).Trim();
            throw new InvalidOperationException($"{tool} exited with code {process.ExitCode}: {(message.Length > 0 ? message : (await output).Trim())}");
        }
        return await output;
    }
}
