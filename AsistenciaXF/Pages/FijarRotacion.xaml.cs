/*
 * Lets the user set how photos and the camera preview are rotated, using test shots from a camera
 * view. Shutter requests a capture, and the image comes back in MediaCaptured. The first shot is
 * scaled with the rotation read from local configuration. Each later shot steps the photo rotation
 * by 90 degrees, stores it and redraws the preview image, while the camera button turns the
 * preview view in the same steps and stores that angle. FotoRango and CamaraRango keep the current
 * angles between events, and the bitmap work runs in Task.Run before results are shown.
 */
using AsistenciaXF.Models;
using Android.Graphics;
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms.Internals;
using static Android.Graphics.Bitmap;
using Xamarin.Essentials;

namespace AsistenciaXF.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FijarRotacion : ContentPage
    {
        /// <summary>
        /// FotoRango stays -1 until the first photo arrives, which is how MediaCaptured tells the
        /// first shot from a retake. Otherwise both fields hold angles in degrees.
        /// </summary>
        int FotoRango = -1, CamaraRango=0;
        public FijarRotacion()
        {
            InitializeComponent();

            try
            {
                // The camera count picks the lens: two or more selects the back camera, exactly
                // one selects the front camera, and none leaves the camera option unchanged and
                // shows a placeholder image instead.
                if (MelletiaLibREST.ListCameras.Length >= 2)
                {
                    xctCameraViewConfig.CameraOptions = CameraOptions.Back;
                       
                }
                if (MelletiaLibREST.ListCameras.Length == 1)
                {
                    xctCameraViewConfig.CameraOptions = CameraOptions.Front;
                       
                }
                if (MelletiaLibREST.ListCameras.Length == 0)
                {
                    imgViewConfig.Source = ImageSource.FromFile("NotCamera.png");
                       
                }
            }
            catch (Exception ex)
            {

            }
        }
        async void OnAppearing(object sender, EventArgs args)
        {
        }
        async void MediaCaptured(object sender, MediaCapturedEventArgs e)
        {
            try
            {
                ByteArrayToImageSourceConverter toImage = new ByteArrayToImageSourceConverter();
                DatabaseOperations database = new DatabaseOperations();

                

                // The first shot is drawn with the stored rotation, but the counter is then set to
                // 0 rather than to that stored angle, so the first retake saves 90 whatever was
                // stored before.
                if (FotoRango == -1)
                {
                    byte[] imageSmall = await ResizeImageInit(e.ImageData);
                    imgViewConfig.Source = toImage.ConvertFrom(imageSmall);
                    FotoRango = 0;
                    // The rotate buttons are enabled only once a photo exists, because rotating
                    // the photo works by taking another shot.
                    BtRotarCamara.IsEnabled = true;
                    BtRotarFoto.IsEnabled = true;
                }
                else
                {
                    // Each retake after the first adds 90 degrees, so the saved photo rotation
                    // steps 90, 180, 270, 0 and then 90 again.
                    FotoRango = (FotoRango + 90) % 360;
                    // The new angle is saved before the image is rescaled, so it is stored even if
                    // decoding or scaling throws afterwards.
                    await database.ConfiguracionLocalFotoUpdate(FotoRango);
                    byte[] imageSmall = await ResizeImage(e.ImageData, FotoRango);
                    imgViewConfig.Source = toImage.ConvertFrom(imageSmall);
                   
                    // The panel becomes visible only from the first retake onward, not on the
                    // initial shot.
                    imgViewPanel.IsVisible = true;
                }
                LblRotar.IsVisible = true;
                BtRotarFoto.IsVisible = true;
                BtRotarCamara.IsVisible = true;
            }
            catch (Exception err)
            {
                await base.DisplayAlert("Melletia Perú", "MediaCaptured exception " + err.Message, "Ok");
            }
        }
        void CaptureImage(object sender, EventArgs e)
        {
            // Shutter only requests a capture. The image bytes arrive later through the camera
            // view's MediaCaptured event, so this method returns before any image exists.
            xctCameraViewConfig.Shutter();
        }
        void imgView_Clicked(object sender, EventArgs e)
        {

        }
        void BtTomar_Clicked(object sender, EventArgs e)
        {
            CaptureImage(sender, e);
        }
        async void BtRotarCamara_Clicked(object sender, EventArgs e)
        {
            try { 
                // This works the same way as the photo counter. The preview rotation goes 90, 180,
                // 270, 0 and then 90 again, and each value is saved before it is applied. The
                // counter starts at 0 on every visit, not at the saved value, so the first press
                // always saves 90.
                CamaraRango = (CamaraRango + 90) % 360;
            DatabaseOperations database = new DatabaseOperations();
            await database.ConfiguracionLocalCamaraUpdate(CamaraRango);
            // Rotation turns the preview element on screen, in degrees clockwise. It does not
            // change the captured image data.
            xctCameraViewConfig.Rotation = CamaraRango;
            }

        catch (Exception err)
            {
                await base.DisplayAlert("Melletia Perú", "BtRotarCamara_Clicked exception " + err.Message, "Ok");
            }
    }
       
       async void BtRotarFoto_Clicked(object sender, EventArgs e)
        {
            try { 
            // Rotating the photo means taking a new shot, and the resulting MediaCaptured call
            // applies the next 90-degree step to that fresh image.
            CaptureImage(sender, e);
            }
            catch (Exception err)
            {
                await base.DisplayAlert("Melletia Perú", "BtRotarFoto_Clicked exception " + err.Message, "Ok");
            }
         }
        public async Task<byte[]> ResizeImage(byte[] imageData, int Rango)
        {
            // Decoding, rotating, scaling and JPEG encoding all run inside Task.Run, off the
            // calling thread. The awaiting handler then sets the image source.
            return await Task.Run(async() =>
            {
                DatabaseOperations database = new DatabaseOperations();

                Bitmap bitmap = await BitmapFactory.DecodeByteArrayAsync(imageData, 0, imageData.Length);

                
                                  
                {
                    Matrix matrix = new Matrix();
                    matrix.PreRotate(Rango);

                    // A rotation by 90 or 270 swaps the sides, so a 1920 by 1080 shot becomes 1080
                    // by 1920 before scaling. With 0 the matrix is the identity and the bitmap
                    // keeps its shape.
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);

                }



                // The arguments are height first and then width, so the output is 155 pixels wide
                // and 206 high.
                Bitmap bm = getResizedBitmap(bitmap, 206, 155);
                using (MemoryStream memStream = new MemoryStream())
                {

                    // Quality 100 gives the least lossy JPEG. These bytes go to
                    // ByteArrayToImageSourceConverter in MediaCaptured.
                    bm.Compress(CompressFormat.Jpeg, 100, memStream);
                    return memStream.ToArray();

                }
            });
        }
        public async Task<byte[]> ResizeImageInit(byte[] imageData)
        {
            return await Task.Run(async () =>
            {
                DatabaseOperations database = new DatabaseOperations();

                Bitmap originalImage = await BitmapFactory.DecodeByteArrayAsync(imageData, 0, imageData.Length);

               int Rango = 0;
                List<TabConfiguracionLocal> configuracionLocal = await database.ConfiguracionLocalSelect();
                // With no local configuration row the photo is left unrotated. Otherwise only the
                // first row's FotoRotacion counts, and a value of 0 skips building a rotated copy.
                if (configuracionLocal.Count > 0)
                {
                    Rango = configuracionLocal[0].FotoRotacion;
                    if (Rango != 0)
                    {

                        {
                            Matrix matrix = new Matrix();
                            matrix.PreRotate(Rango);

                            originalImage = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
                              
                        }
                    }
                                               
                }              


                Bitmap bm = getResizedBitmap(originalImage, 206, 155);
                using (MemoryStream memStream = new MemoryStream())
                {

                    bm.Compress(CompressFormat.Jpeg , 100, memStream);
                    return memStream.ToArray();

                }
            });
        }
        public Bitmap getResizedBitmap(Bitmap bm, int newHeight, int newWidth)
        {
            int width = bm.Width;
            int height = bm.Height;
            // Each axis gets its own factor, so the aspect ratio is not kept. For example, a 1080
            // by 1920 bitmap gives scaleWidth 155/1080 ≈ 0.1435 and scaleHeight 206/1920 ≈ 0.1073,
            // yielding 155 by 206.
            float scaleWidth = ((float)newWidth) / width;
            float scaleHeight = ((float)newHeight) / height;
            // create a matrix for the manipulation
            Matrix matrix = new Matrix();
            // resize the bit map
            matrix.PostScale(scaleWidth, scaleHeight);
            // recreate the new Bitmap
            Bitmap resizedBitmap = Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix,
                false);
            return resizedBitmap;
        }
        async void Btlisto_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception err)
            {
                await base.DisplayAlert("Melletia Perú", "Btlisto_Clicked exception " + err.Message, "Ok");
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page is left only through
            // its own navigation buttons.
            return true;
        }

        async void BtCancelar_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception err)
            {
                await base.DisplayAlert("Melletia Perú", "Btlisto_Clicked exception " + err.Message, "Ok");
            }
        }
        async void BtMarcar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // MainPage is pushed on top of this page with the shared camera list and database
                // path, so this page stays on the navigation stack beneath it.
                await Navigation.PushAsync(new MainPage(MelletiaLibREST.ListCameras, MelletiaLibREST.dbPath));
            }
            catch (Exception err)
            {
                await base.DisplayAlert("Melletia Perú", err.Message, "Ok");
            }
        }
       
    }
}
