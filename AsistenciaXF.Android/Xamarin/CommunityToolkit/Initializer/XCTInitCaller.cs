/*
 * Exposes a method that runs the Community Toolkit's XCT initialization.
 */
using Android.App;
using Android.Runtime;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Helpers.XCT.Init();
        }
    }
}
