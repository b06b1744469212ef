/*
 * Helpers that open a Realm while no synchronization context is current, and that add or remove
 * many objects one by one. GetInstanceForTesting opens the migrated configuration through that
 * same context-free path.
 */
using Realms;
using System.Collections;
using System.Collections.Generic;

namespace Realms
{
    public static class RealmExtensions
    {
        public static Realm GetInstanceForTesting()
        {
            return RealmExtensions.GetInstanceWithoutCapturingContext(DorleVan.Shared.Services.Migration.MigrationServiceBase.GetMigratedRealmConfiguration());
        }

        public static Realm GetInstanceWithoutCapturingContext(RealmConfiguration config = null)
        {
            var syncCtx = System.Threading.SynchronizationContext.Current;
            // Clears the current context so Realm.GetInstance sees none; the finally block
            // restores the saved one even if opening throws.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return Realm.GetInstance(config);

            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(syncCtx);
            }
        }

        /// <summary>
        /// No write transaction is opened here, so callers must already be inside one; each item
        /// gets the same update flag.
        /// </summary>
        public static void AddRange<Item>(this Realm realm, IEnumerable<Item> range, bool update = false) where Item : RealmObject
        {
            foreach (var i in range)
                realm.Add(i, update);
        }

        public static void RemoveRange<Item>(this Realm realm, IEnumerable<Item> range) where Item : RealmObject
        {
            foreach (var i in range)
                realm.Remove(i);
        }
    }
}
