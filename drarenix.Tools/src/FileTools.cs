/*
 * Downloads a file into a target folder with progress reporting, removes partial files after a
 * failure, and records telemetry for each download and deletion outcome. DownloadFile passes
 * percent and megabyte figures to an optional progress handler. It returns the full path on
 * success or an empty string on any failure. Its failure paths call TryDeleteFile, which retries
 * deletion with short pauses. TryDeleteFileFAF runs that same retry loop in the background without
 * waiting for it.
 */
using drarenix.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;

namespace drarenix.Tools;

public static class FileTools
{
    public static async Task<string> DownloadFile(string url, string file, string target, IProgressHandler? ph = null)
    {
        var targetfile = Path.Combine(target, file);
        try
        {
            using (var client = new HttpClientDownloadWithProgress(url, targetfile))
            {
                // The maximum is 100 because the handler is given the percentage, not byte counts.
                ph?.SetMaxValue(100);
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    if (progressPercentage.HasValue) ph?.SetValue(Convert.ToInt32(progressPercentage), true);
                    var mb = totalBytesDownloaded / 1024 / 1024;
                    // When the total size is unknown (null), it is shown as 0 MB.
                    var size = totalFileSize / 1024 / 1024 ?? 0;
                    ph?.UpdateText1($"Downloaded {mb}MB from {size}MB");
                };
                var ok = await client.StartDownload();
                if (!ok)
                {
                    // A failed download may leave a partial file behind, so deletion is attempted
                    // up to three times before the result is recorded; target_exists then shows
                    // whether that deletion worked.
                    if (File.Exists(targetfile)) _ = await TryDeleteFile(targetfile, 3);
                    PmTelemetry.Track(
                        "norraria.file.download_result",
                        PmTelemetry.Props(new (string, string)[]
                        {
                            ("outcome", "failed"),
                            ("file_extension", Path.GetExtension(file)),
                            ("target_exists", File.Exists(targetfile).ToString()),
                        }),
                        "error");
                    return string.Empty;
                }
            }
         }
        catch (Exception ex)
        {
            // Exceptions from setup or download stop here, so callers never see them and only get
            // an empty string.
            if (File.Exists(targetfile))
                _ = await TryDeleteFile(targetfile, 3);
            PmTelemetry.TrackException(
                "norraria.file.download_exception",
                ex,
                PmTelemetry.Props(new (string, string)[] { ("file_extension", Path.GetExtension(file)) }));
            Logger.Logexception(ex, "");
            return string.Empty;
        }
        // A download reported as finished is still checked on disk, because callers rely on the
        // returned path existing.
        if (!File.Exists(targetfile))
        {
            PmTelemetry.Track(
                "norraria.file.download_result",
                PmTelemetry.Props(new (string, string)[]
                {
                    ("outcome", "missing_target"),
                    ("file_extension", Path.GetExtension(file)),
                }),
                "error");
            return string.Empty;
        }
        PmTelemetry.Track(
            "norraria.file.download_result",
            PmTelemetry.Props(new (string, string)[]
            {
                ("outcome", "success"),
                ("file_extension", Path.GetExtension(file)),
                ("file_bytes", new FileInfo(targetfile).Length.ToString()),
            }),
            "info");
        return targetfile;
    }
    public static void TryDeleteFileFAF(string file, int tries = 3)
    {
        // The task is discarded, so failures show up only through the logging and telemetry inside
        // TryDeleteFile.
        _ = Task.Run(async () =>
          {
              _ = await TryDeleteFile(file, tries);
          });
    }
    public static async Task<bool> TryDeleteFile(string file, int tries = 3)
    {
        Logger.Log("Trying to delete file " + file, LogLevel.Normal);
        // With tries = 3 there are at most three attempts, each failure followed by a 100 ms
        // pause. If tries is zero or negative, no attempt is made and false is returned.
        while (tries > 0)
        {
            try
            {
                // A file that is already missing counts as deleted.
                if (File.Exists(file)) File.Delete(file);
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException(
                    "norraria.file.delete_exception",
                    ex,
                    PmTelemetry.Props(new (string, string)[] { ("remaining_tries", (tries - 1).ToString()) }));
                Logger.Logexception(ex, "");
                await Task.Delay(100);
            }
            tries--;
        }
        PmTelemetry.Track(
            "norraria.file.delete_result",
            PmTelemetry.Props(new (string, string)[] { ("outcome", "failed") }),
            "warning");
        return false;
    }
}
