using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Repositories;
using Realms;

namespace DorleVan.Tests;

[Collection("App")]
public class RealmTests(AppFixture app)
{
    [Fact]
    public void What_a_repository_writes_is_read_again_after_the_database_is_opened_anew()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("realm-test-").FullName, "settings.realm");
        var config = new RealmConfiguration(file);
        UserSettingsRepository Open() =>
            new(() => Realm.GetInstance(config), app.Root.ResolveLifecycleService(), app.Root.ResolveAppSettingsRepository(), new EventLoopScheduler());

        Open().SetStorageLimit(7).Wait();
        Realm.GetInstance(config).Dispose();

        Assert.Equal(7, Open().GetStorageLimit().FirstAsync().Wait());
        Directory.Delete(Path.GetDirectoryName(file)!, true);
    }
}
