using Android.App;
using Android.Runtime;
using AndroidX.Core.App;
using Xamarin.Forms;
using Environment = Android.OS.Environment;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Holds the toolkit initialisation call so the toolkit's platform code is linked in and
    /// started when this is invoked.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Helpers.XCT.Init();
        }
    }
}
