/*
 * Internal class holding two version strings, one for Fody and one for Realm.
 */
namespace DorleVan.Contracts_Fody
{
    internal class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.0.0";
        internal const string Realm = "4.3.0.0";
    }
}
