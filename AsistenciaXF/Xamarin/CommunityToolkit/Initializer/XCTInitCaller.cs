/*
 * Exposes an instance method that calls XCT.Init from the Xamarin Community Toolkit helpers.
 */
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit() => XCT.Init();
    }
}
