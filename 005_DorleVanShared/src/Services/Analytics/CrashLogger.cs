/*
 * Records unhandled exceptions as JSON files in a folder and uploads saved files on a later start.
 * InitializeAsync builds the single instance on a thread-pool task, hooks
 * AppDomain.UnhandledException, then uploads each file with the prefix, one at a time. A file is
 * deleted only after its upload succeeds; failures are logged and leave the file for a later run.
 * Dependencies not passed to the constructor are taken from Splat's Locator, and the instance
 * keeps a trail of recent analytics event names to attach to each crash.
 */
using ILogger = Genesis.Logging.ILogger;
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using Genesis.Logging;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.TORDENIA;
using Splat;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

using static System.Reactive.Linq.Observable;

namespace DorleVan.Shared.Services.Analytics;

public sealed class CrashLogger
{
    private const string FilePrefix = "crashlog_";

    private readonly string _folderPath;
    private readonly DeviceInfo _deviceInfo;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;

    private readonly ILogger _logger;

    private string _lastEvents;

    public static Task InitializeAsync(string folderPath) =>
        Task.Run(async () => {
            var instance = new CrashLogger(folderPath);
            // The handler writes synchronously because the runtime ends the process after an
            // unhandled exception.
            AppDomain.CurrentDomain.UnhandledException += (_, args) => instance.LogCrashToDisk((Exception) args.ExceptionObject);
            await instance.UploadCrashLogsIfNeededAsync();
        });

    private CrashLogger(
        string folderPath,
        DeviceInfo deviceInfo = null,
        IAnalyticsService analyticsService = null,
        IPMXEndpointsService tordeniaEndpointsService = null,
        IAppSettingsRepository appSettingsRepository = null,
        IPMXEndpointsRepository tordeniaEndpointsRepository = null,
        ILogger logger = null
        )
    {
        _folderPath = folderPath;
        _deviceInfo = deviceInfo ?? Locator.Current.GetService<DeviceInfo>();
        analyticsService ??= Locator.Current.GetService<IAnalyticsService>();
        _tordeniaEndpointsService = tordeniaEndpointsService ?? Locator.Current.GetService<IPMXEndpointsService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _tordeniaEndpointsRepository = tordeniaEndpointsRepository ?? Locator.Current.GetService<IPMXEndpointsRepository>();

        _logger = logger ?? LoggerService.GetLogger(nameof(CrashLogger));

        // Keeps a rolling trail: each event name except "kiosk_show_promotion" is appended and
        // only the last 15 are kept, joined with " > "; after a 16th event the oldest drops out.
        // Until the first event, _lastEvents stays null.
        analyticsService.Events
            .Select(x => x.Name)
            .Where(x => x != "kiosk_show_promotion")
            .Scan(Enumerable.Empty<string>(), (cur, next) => cur.Append(next).TakeLast(15))
            .SubscribeSafe(x => _lastEvents = string.Join(" > ", x));
    }

    private void LogCrashToDisk(Exception crash)
    {
        var crashLog = new CrashLog(
            message: crash.Message,
            stackTrace: crash.ToString(),
            _deviceInfo,
            _lastEvents,
            _appSettingsRepository.BuildSettings.IsDebugEnabled
        );

        Directory.CreateDirectory(_folderPath);
        // The folder path is joined directly to the prefix, so it must end with a separator, e.g.
        // "/logs/" gives "/logs/crashlog_<ticks>.json"; tick values keep names distinct.
        System.IO.File.WriteAllText($@"{_folderPath}{FilePrefix}{DateTime.Now.Ticks}.json", crashLog.ToJson());
    }

    private async Task UploadCrashLogsIfNeededAsync()
    {
        // If the folder was never created, no crash was written, so there is nothing to upload.
        if (!Directory.Exists(_folderPath)) return;

        await UploadCrashLogsAsync();
    }

    private async Task UploadCrashLogsAsync()
    {
        var crashLogDirectory = new DirectoryInfo(_folderPath);
        var fileInfos = crashLogDirectory.GetFiles().Where(x => x.Name.StartsWith(FilePrefix));

        foreach (var fileInfo in fileInfos)
        {
            await TryUploadCrashLogAsync(fileInfo);
        }
    }

    private async Task TryUploadCrashLogAsync(FileInfo fileInfo)
    {
        try
        {
            await UploadCrashLogAsync(fileInfo);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Crash log couldn't get uploaded successfully: ");
        }
    }

    private async Task UploadCrashLogAsync(FileInfo fileInfo)
    {
        var json = await System.IO.File.ReadAllTextAsync(fileInfo.FullName);
        await UploadCrashLogAsync(json);

        // Reached only after the post completes without throwing; on failure
        // TryUploadCrashLogAsync logs the error and the file stays.
        fileInfo.Delete();
    }

    /// <summary>
    /// Waits for the first value of IsInitializedSignals so the CrashLogs endpoint is read only
    /// after that signal, then posts the parsed log.
    /// </summary>
    private Task UploadCrashLogAsync(string json) =>
        _tordeniaEndpointsRepository.IsInitializedSignals.FirstAsync()
            .SelectMany(_ => _tordeniaEndpointsService.Post<CrashLog, string>(_tordeniaEndpointsRepository.CrashLogs, CrashLog.FromJson(json)))
            .ToTask();
}
