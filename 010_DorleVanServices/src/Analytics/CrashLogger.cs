/*
 * Records unhandled exceptions as JSON files on disk and uploads them later to a remote crash-log
 * endpoint. InitializeAsync builds one instance on a background task and hooks the app domain's
 * unhandled-exception event, so a crash is written synchronously through LogCrashToDisk. It then
 * uploads any crash files left on disk. The instance keeps a rolling trail of recent analytics
 * event names, which goes into each crash record. Uploads wait for the endpoints repository to
 * signal initialization, and a file is deleted only after its post completes without error.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Analytics;
using DorleVan.Models.Device;
using Genesis.Logging;
using System.IO;
using Splat;
using System.Reactive.Threading.Tasks;

namespace DorleVan.Services.Analytics
{
    public sealed class CrashLogger
    {
        const string FilePrefix = "crashlog_";
        readonly string _folderPath;
        readonly DeviceInfo _deviceInfo;
        readonly IFileService _fileService;
        readonly IPMXEndpointsService _tordeniaEndpointsService;
        readonly IAppSettingsRepository _appSettingsRepository;
        readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        readonly ILogger _logger;

        /// <summary>
        /// Set by the analytics subscription and read when a crash is logged. It stays null until
        /// the first event arrives.
        /// </summary>
        string _lastEvents;

        public static Task InitializeAsync(string folderPath)
            => Task.Run(
                async () =>
                {
                    // The handler closure below captures this instance, so it stays alive as long
                    // as that subscription.
                    var instance = new CrashLogger(folderPath);

                    AppDomain.CurrentDomain
                        .UnhandledException += (_, args) =>
                        {
                            var e = (Exception)args.ExceptionObject;

                            instance.LogCrashToDisk(e);
                        };

                    await instance.UploadCrashLogsIfNeededAsync();
                });

        CrashLogger(
            string folderPath,
            DeviceInfo deviceInfo = null,
            IAnalyticsService analyticsService = null,
            IFileService fileService = null,
            IPMXEndpointsService tordeniaEndpointsService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IPMXEndpointsRepository tordeniaEndpointsRepository = null,
            ILogger logger = null)
        {
            _folderPath = folderPath;
            _deviceInfo = deviceInfo ?? Locator.Current.GetService<DeviceInfo>();
            analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _tordeniaEndpointsService = tordeniaEndpointsService ?? Locator.Current.GetService<IPMXEndpointsService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository ?? Locator.Current.GetService<IPMXEndpointsRepository>();
            _logger = logger ?? LoggerService.GetLogger(nameof(CrashLogger));
            
            // Keeps the last 15 event names, skipping promotion events. For names a, b and c the
            // string becomes "a > b > c". Once more than 15 names arrive, the oldest ones drop off
            // the front.
            analyticsService.Events
                .Select(x => x.Name)
                .Where(x => x != "kiosk_show_promotion")
                .Scan(Enumerable.Empty<string>(), (cur, next) => cur.Append(next).TakeLast(15))
                .SubscribeSafe(x => _lastEvents = string.Join(" > ", x));
        }

        void LogCrashToDisk(Exception crash)
        {
            var log = new CrashLog(
                crash.Message,
                crash.ToString(),
                _deviceInfo,
                _lastEvents,
                _appSettingsRepository.BuildSettings.IsDebugEnabled);

            // The folder may not exist at the first crash. CreateDirectory does nothing if the
            // folder is already there.
            Directory.CreateDirectory(_folderPath);

            // The path is built by plain concatenation, so _folderPath must end with a directory
            // separator. The tick count in the name keeps separate crash files from overwriting
            // each other.
            File.WriteAllText($"{_folderPath}{FilePrefix}{DateTime.Now.Ticks}.json", log.ToJson());
        }

        async Task UploadCrashLogsIfNeededAsync()
        {
            if (await _fileService.IsExistingFolderAsync(_folderPath))
                await UploadCrashLogsAsync();
        }

        async Task UploadCrashLogsAsync()
        {
            // Only files with the crash-log prefix are taken, so other files in the folder are
            // left untouched.
            var files = (await (await _fileService.GetFolderAsync(_folderPath))
                .GetFilesAsync())
                .Where(x => x.Name.StartsWith(FilePrefix));

            foreach (var file in files)
                await TryUploadCrashLogAsync(file);
        }

        async Task TryUploadCrashLogAsync(PCLStorage.IFile file)
        {
            // Any failure in reading, posting or deleting is swallowed, so one bad file does not
            // stop the remaining uploads. A failed file stays on disk and is tried again on a
            // later start.
            try
            {
                await UploadCrashLogAsync(file);
            }
            catch (Exception)
            {
            }
        }

        async Task UploadCrashLogAsync(PCLStorage.IFile file)
        {
            var json = await file.ReadAllTextAsync();
            
            await UploadCrashLogAsync(json);

            await _fileService.DeleteFileAsync(file.Path);
        }

        /// <summary>
        /// Waits for the first initialization signal before posting, so no request goes out until
        /// the crash-log endpoint is available. The stored JSON is parsed back into a CrashLog
        /// before it is sent.
        /// </summary>
        Task UploadCrashLogAsync(string json)
            => _tordeniaEndpointsRepository
                .IsInitializedSignals
                .FirstAsync()
                .SelectMany(_ =>
                    _tordeniaEndpointsService.Post<CrashLog, string>(
                        _tordeniaEndpointsRepository.CrashLogs,
                        CrashLog.FromJson(json),
                        false))
                .ToTask();
    }
}
