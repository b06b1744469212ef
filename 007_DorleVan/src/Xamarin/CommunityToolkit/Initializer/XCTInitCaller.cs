using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Implicitly call the Xamarin CommunityToolkit init method through fody plugin.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Kept as an instance method on a sealed internal class so it can be called implicitly at
        /// startup rather than from app code.
        /// </summary>
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
