// Replacement of the project's own missing DorleVan.Utility library: TestHelper, written from its callers.
namespace DorleVan.Utility
{
    public static class TestHelper
    {
        /// <summary>
        /// Set by a UI test run, so that views can show what the tests read.
        /// </summary>
        public static bool IsUITestRunning { get; set; }
    }
}
