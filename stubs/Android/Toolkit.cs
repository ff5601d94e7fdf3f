// Stand-in for the Xamarin.CommunityToolkit members the XAML and code use (the package is not served):
// CameraView takes its picture from the Phone's camera frame.
using System;
using System.IO;
using Android;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum CameraOptions { Default, Back, Front, External }
    public enum CameraCaptureMode { Default, Photo, Video }
    public enum CameraFlashMode { Off, On, Auto, Torch }

    public class MediaCapturedEventArgs : EventArgs
    {
        public MediaCapturedEventArgs(byte[] imageData) => ImageData = imageData;
        public byte[] ImageData { get; }
    }

    public class CameraView : View
    {
        /// <summary>
        /// These are plain properties here, so XAML cannot bind them and nothing reads them. The
        /// toolkit's CameraView backs them with bindable properties that pick the camera, the
        /// capture mode and the flash.
        /// </summary>
        public CameraOptions CameraOptions { get; set; }
        public CameraCaptureMode CaptureMode { get; set; }
        public CameraFlashMode FlashMode { get; set; }
        public event EventHandler<MediaCapturedEventArgs> MediaCaptured;

        /// <summary>Takes the picture: MediaCaptured follows on the main thread with the camera's JPEG frame.</summary>
        public void Shutter() => Phone.Post(() => MediaCaptured?.Invoke(this, new MediaCapturedEventArgs(Phone.CameraFrame)));
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    public static class CornerRadiusEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));
        public static CornerRadius GetCornerRadius(BindableObject view) => (CornerRadius)view.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(BindableObject view, CornerRadius value) => view.SetValue(CornerRadiusProperty, value);
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    public class ByteArrayToImageSourceConverter
    {
        public ImageSource ConvertFrom(byte[] value) => value == null ? null : ImageSource.FromStream(() => new MemoryStream(value));
    }
}
