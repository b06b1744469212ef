using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Calling a member of XCT here makes its static constructor run, so initialization happens as
    /// early as possible.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        // You need this cause a reference assembly, that gets referenced by a reference assembly never gets compiled in :-(
        // This caller method will provoke the static constructor of XCT => will call init the earliest in the app
        public void CallInit() => XCT.Init();
    }
}
