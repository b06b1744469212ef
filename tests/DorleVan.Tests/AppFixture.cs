using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reflection;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.UI;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using NSubstitute;
using Splat;

namespace DorleVan.Tests;

/// <summary>
/// Once per run: the content backend stand-in on a free loopback port, and the app wired as
/// TORDENIAApplication wires it (files, Realm and the backend's accounts in a temp folder),
/// with base_url pointing at the backend; then the start's content sync.
/// </summary>
public sealed class AppFixture : IDisposable
{
    static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);
    readonly Process _backend;

    public AppFixture()
    {
        Folder = Directory.CreateTempSubdirectory("dorlevan-tests-").FullName;
        Directory.CreateDirectory(Path.Combine(Folder, "backend"));
        // Realm's default file lives in the personal folder ($HOME/Documents, else the working folder).
        Environment.SetEnvironmentVariable("HOME", Folder);
        Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
        FilePaths.Initialize(Path.Combine(Folder, "files"));
        PlayDevice(Path.Combine(Folder, "cache"));

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { Metadata("ContentBackend"), "--urls", BaseUrl }, RedirectStandardOutput = true };
        start.Environment["TMPDIR"] = Path.Combine(Folder, "backend");
        _backend = Process.Start(start)!;
        _backend.OutputDataReceived += (_, _) => { };
        _backend.BeginOutputReadLine();
        Eventually(() => { try { return Http.GetAsync(BaseUrl + "/api/profiles/100").Result.IsSuccessStatusCode; } catch { return false; } });

        var settings = File.ReadAllText(Metadata("BuildSettings")).Replace("http://127.0.0.1:5071", BaseUrl);
        Root = new TestCompositionRoot(settings);
        new SplatRegistrar().Register(Locator.CurrentMutable, Root);
        // What TORDENIAApplication sets up after the registration.
        UI.Resources.ColorsDictionary.InitStaticInstance();
        AnalyticsEvents.Initialize(Root.ResolveAppSettingsRepository().BuildSettings.ProfileId, Root.ResolveDeviceInfo());
        Root.ResolveUsersRepository().GetCurrentAuthToken().Subscribe(x => AnalyticsEvents.AuthToken = x);
        _firstSync = new Lazy<IList<Shared.Models.TORDENIA.TORDENIADataResult>>(Sync);
    }

    readonly Lazy<IList<Shared.Models.TORDENIA.TORDENIADataResult>> _firstSync;

    /// <summary>The content as the start leaves it (one sync per run).</summary>
    public void Synced() => _ = _firstSync.Value;

    public string Folder { get; }

    public string BaseUrl { get; }

    public TestCompositionRoot Root { get; }

    public HttpClient Http { get; } = new();

    public static T Get<T>() => Locator.Current.GetService<T>();

    /// <summary>Start and content sync as MainViewModel starts it; returns every result.</summary>
    public IList<Shared.Models.TORDENIA.TORDENIADataResult> Sync() =>
        Root.ResolveTORDENIADataService().FetchData(100).ToList().Timeout(Patience).Wait();

    /// <summary>The arguments of the last platform navigation of that name (waits for it), then forgets the calls.</summary>
    public object[] Navigated(string method)
    {
        object[] args = null;
        Eventually(() => (args = Root.Navigation.ReceivedCalls().LastOrDefault(x => x.GetMethodInfo().Name == $"NavigateTo{method}OnPlatform")?.GetArguments()) != null);
        Root.Navigation.ClearReceivedCalls();
        return args;
    }

    /// <summary>
    /// The README's start against this backend: the Android host with its data in the run's folder
    /// (kept between runs of the same name), the given arguments and input; returns what it wrote.
    /// </summary>
    public string Host(string data, string input, params string[] arguments)
    {
        var assets = Directory.CreateDirectory(Path.Combine(Folder, "host-assets")).FullName;
        File.WriteAllText(Path.Combine(assets, "build_settings.json"), File.ReadAllText(Metadata("BuildSettings")).Replace("http://127.0.0.1:5071", BaseUrl));
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { Metadata("AndroidHost"), "--data", Path.Combine(Folder, data), "--assets", assets }, RedirectStandardInput = true, RedirectStandardOutput = true };
        arguments.ToList().ForEach(start.ArgumentList.Add);
        using var host = Process.Start(start)!;
        var output = host.StandardOutput.ReadToEndAsync();
        host.StandardInput.Write(input + "quit\n");
        host.StandardInput.Close();
        if (!host.WaitForExit(120_000)) host.Kill(true);
        return output.Result;
    }

    /// <summary>
    /// Runs a step that starts a content sync (signing in or out, deleting the account, redeeming a voucher) and waits
    /// for that sync to end: its user request, still out, would store the user that it asked for over the next step's.
    /// </summary>
    public void AndSynced(Action step)
    {
        var synced = Root.ResolveTORDENIADataService().CurrentFetchingDataType.SkipWhile(x => x == Shared.Models.TORDENIA.TORDENIADataType.None)
            .FirstAsync(x => x == Shared.Models.TORDENIA.TORDENIADataType.None).Replay();
        using (synced.Connect())
        {
            step();
            synced.Timeout(Patience).Wait();
        }
    }

    public static void Eventually(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed > Patience) throw new TimeoutException("The condition did not hold in time");
            Thread.Sleep(20);
        }
    }

    public static T Wait<T>(IObservable<T> values, Func<T, bool> condition) =>
        values.Where(condition).FirstAsync().Timeout(Patience).Wait();

    /// <summary>The device's share sheet: what the app hands to it.</summary>
    public static IShare Shares { get; } = Substitute.For<IShare>();

    /// <summary>The device's mail composer: what the app hands to it.</summary>
    public static IEmail Mails { get; } = Substitute.For<IEmail>();

    /// <summary>MAUI Essentials has no device on plain net10.0: a phone on Wi-Fi, portrait, in English (as the device info says).</summary>
    static void PlayDevice(string cacheDirectory)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en");
        var connectivity = Substitute.For<IConnectivity>();
        connectivity.NetworkAccess.Returns(NetworkAccess.Internet);
        connectivity.ConnectionProfiles.Returns([ConnectionProfile.WiFi]);
        var device = Substitute.For<IDeviceInfo>();
        device.Platform.Returns(DevicePlatform.Android);
        device.Idiom.Returns(DeviceIdiom.Phone);
        var display = Substitute.For<IDeviceDisplay>();
        display.MainDisplayInfo.Returns(new DisplayInfo(1080, 1920, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0));
        var fileSystem = Substitute.For<IFileSystem>();
        fileSystem.CacheDirectory.Returns(cacheDirectory);
        foreach (var (owner, value) in new (Type, object)[]
                 { (typeof(Connectivity), connectivity), (typeof(DeviceInfo), device), (typeof(DeviceDisplay), display), (typeof(FileSystem), fileSystem), (typeof(Share), Shares), (typeof(Email), Mails) })
            (owner.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic) ?? owner.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic))!.Invoke(null, [value]);
    }

    static string Metadata(string key) => typeof(AppFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(x => x.Key == key).Value;

    public void Dispose()
    {
        _backend.Kill(true);
        _backend.WaitForExit();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

[CollectionDefinition("App")]
public sealed class AppCollection : ICollectionFixture<AppFixture>;
