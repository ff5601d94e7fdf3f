/*
 * Records employee attendance marks from a device, saving each one through
 * MelletiaLib.ClInsertarMarcaciones. Typing a code into EntCodEmpleado looks the employee up in
 * the local database and shows their name. Pressing enter or BtMarcar runs
 * EntCodEmpleado_Completed, which asks for a mark type, checks the minutes since the employee's
 * last mark today, gathers position and either saves directly or starts a photo capture. A photo
 * arrives later in MediaCaptured, which saves using the Latitud, Longitud, IDMotivoHExtras and
 * TipoMarcacion fields that EntCodEmpleado_Completed set before calling Shutter. GuardarMarcacion
 * returns an empty string on success and error text otherwise, which callers log through
 * MelletiaLibREST.GuardarLogAsync and show in an alert.
 */
using AsistenciaXF.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Converters;
using System.IO;
using System.Threading.Tasks;
using AsistenciaXF.Droid;
using System.Threading;
using AsistenciaXF.Models;
using System.Collections.Generic;
using System;

namespace AsistenciaXF
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Position sent with each mark, starting at 0. Only EntCodEmpleado_Completed and
        /// OnLocationChanged set it, and it is kept between marks. A mark made with GPS off, or
        /// whose location lookup returned null, reuses whatever is stored.
        /// </summary>
        double Latitud = 0;
        double Longitud = 0;
        /// <summary>
        /// Id of the chosen overtime reason, set in EntCodEmpleado_Completed and read by
        /// MediaCaptured for photo marks.
        /// </summary>
        int IDMotivoHExtras = 0;
        /// <summary>
        /// Created for each geolocation request so OnDisappearing can cancel a lookup still in
        /// progress.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// Mark type 1 to 4, taken from the action sheet in EntCodEmpleado_Completed, and reset to
        /// 0 after a successful save.
        /// </summary>
        int TipoMarcacion = 0;
        /// <summary>
        /// The camera list and database path go into static MelletiaLibREST fields that the rest of
        /// the page reads. Any exception here is swallowed, so the page still opens.
        /// </summary>
        public MainPage(string[] mCamaras, string dbPathGeneral)
        {
            InitializeComponent();
            try
            {
                MelletiaLibREST.ListCameras = mCamaras;
                MelletiaLibREST.dbPath = dbPathGeneral;
                // Handled through the Appearing event, so OnAppearing runs every time the page is
                // shown, including on return from apikey or Setting.
                this.Appearing += OnAppearing;
                
                // Two or more cameras start on the front one and keep IBRotate for switching. One
                // camera uses the back camera and hides IBRotate. No camera hides IBRotate and
                // shows a placeholder image.
                if (MelletiaLibREST.ListCameras.Length >= 2)
                {
                    xctCameraView.CameraOptions = CameraOptions.Front;
                }
                if (MelletiaLibREST.ListCameras.Length == 1)
                {
                    IBRotate.IsVisible = false;
                    xctCameraView.CameraOptions = CameraOptions.Back;
                }
                if (MelletiaLibREST.ListCameras.Length == 0)
                {
                    IBRotate.IsVisible = false;
                    imgView.Source = ImageSource.FromFile("NotCamera.png");
                }
               
                // The Localizar message carries latitude and longitude as strings in arg[0] and
                // arg[1]. They are only written to the labels, which EntCodEmpleado_Completed
                // later parses as doubles.
                MessagingCenter.Subscribe<object, string[]>(this, "Localizar", (s, arg) =>
                {
                    LbLatitud.Text = arg[0];
                    LbLongitud.Text = arg[1];
                });
                
            }          
            catch (System.Exception)
            {

            }
        }

        private async void OnAppearing(object sender, EventArgs args)
        {
            base.OnAppearing();
            string Mensaje;
            try
            {
                // A missing database file or an empty company table both mean setup is not done,
                // so the apikey page is pushed and nothing else is loaded.
                if (!File.Exists(Constants.DatabasePath))
                {
                    await Navigation.PushAsync(new apikey());
                    return;
                }

                DatabaseOperations database = new DatabaseOperations();

                List<TabEmpresas> MyEmpresas = new List<TabEmpresas>();

                MyEmpresas = await database.EmpresasSelect();

                if (MyEmpresas.Count == 0)
                {
                    await Navigation.PushAsync(new apikey());
                    return;
                }


                PkMotivoHExtras.BackgroundColor = Color.White;
                PkMotivoHExtras.TextColor= Color.DimGray;

                EntCodEmpleado.BackgroundColor = Color.White;
                EntCodEmpleado.TextColor = Color.DimGray;

                var MyMotivoHExtras = new List<TabMotivoHExtras>();
                MyMotivoHExtras = await database.MotivoHExtrasSelect();

                // The picker is filled only when reasons exist, and index 0 is preselected.
                // EntCodEmpleado_Completed later maps the selected index back to an id.
                if (MyMotivoHExtras.Count > 0)
                {
                    PkMotivoHExtras.ItemsSource = MyMotivoHExtras;
                    PkMotivoHExtras.SetBinding(Picker.SelectedItemProperty, "IDMotivoHExtras");
                    PkMotivoHExtras.ItemDisplayBinding = new Binding("DescripcionMotivoHExtras");
                    PkMotivoHExtras.SelectedIndex = 0;
                }
              
               
                LbDatos.Text = "Cámaras " + MelletiaLibREST.ListCameras.Length.ToString();
                // Focusing the entry raises EntCodEmpleado_Focused, which clears the code, the
                // name and the last photo.
                EntCodEmpleado.Focus();
            }
            catch (NullReferenceException n)
            {
                Mensaje = "Mainpage OnAppearing NullReferenceException  " + n.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
            }
            catch (Exception ex)
            {
                // An error whose message mentions TabEmpresas is handled like the empty-company
                // case: the user goes to apikey and sees no alert.
                if (ex.Message.IndexOf("TabEmpresas") > -1)
                {
                    await Navigation.PushAsync(new apikey());
                }
                else
                {
                    Mensaje = "Mainpage OnAppearing Exception  " + ex.Message;
                    await MelletiaLibREST.GuardarLogAsync(Mensaje);
                    await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
                }
            }
        }

        /// <summary>
        /// Shutter only starts the capture. The image arrives asynchronously in MediaCaptured, so
        /// nothing is saved here.
        /// </summary>
        async void CaptureImage(object sender, EventArgs e)
        {
            try
            {
                xctCameraView.Shutter();
            }
            catch (Exception ex)
            {
                string Mensaje = "CaptureImage exception  " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
            }
        }
        
        /// <summary>
        /// Runs when the camera raises its capture event. It resizes the image, shows it, saves it
        /// with TipoRegistro 1, and on every path turns off the wait indicator that
        /// EntCodEmpleado_Completed turned on.
        /// </summary>
        async void MediaCaptured(object sender, MediaCapturedEventArgs e)
        {
            string Mensaje;
            try
            {
                ByteArrayToImageSourceConverter imageSourceConverter = new ByteArrayToImageSourceConverter();
                byte[] ImageResize = await ResizeImage(e.ImageData);
                imgView.Source = imageSourceConverter.ConvertFrom(ImageResize);
                imgViewPanel.IsVisible = true;

                // The random file name and the resized JPEG bytes are sent together, with a .jpg
                // extension and image/jpeg content type.
                string NombreImagen = await GetImageFileName();
                byte[] BinaryImagen = ImageResize;
                string Extension = ".jpg";
                string ContentType = "image/jpeg";

                // TipoRegistro 1 marks a save with a photo; the save without one passes 0. The
                // values come from fields set in EntCodEmpleado_Completed before Shutter was
                // called.
                var salida = await GuardarMarcacion(1, EntCodEmpleado.Text.Trim(), IDMotivoHExtras,
                                Latitud, Longitud, NombreImagen, BinaryImagen, Extension, ContentType, "", TipoMarcacion);
                // Any non-empty text from GuardarMarcacion is an error. On success the mark type
                // goes back to 0 so the next mark starts unset.
                if (salida.Trim().Length != 0)
                {
                    Mensaje = "MediaCaptured al GuardarMarcacion  " + salida;
                    await MelletiaLibREST.GuardarLogAsync(Mensaje);
                    await DisplayAlert("Melletia Perú", Mensaje, "Ok");
                }
                else
                {
                    TipoMarcacion = 0;
                    RestableceOpcionesMarcacion();

                    await DisplayAlert("Melletia Perú", "Su marcación se registró correctamente!", "Ok");
                }

                StkEspera.IsVisible = false;
                AIPrepara.IsRunning = false;
                AIPrepara.IsVisible = false;
            }
            catch (Exception ex)
            {
                StkEspera.IsVisible = false;
                AIPrepara.IsRunning = false;
                AIPrepara.IsVisible = false;
                Mensaje = "MediaCaptured exception  " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
            }
        }
        
        /// <summary>
        /// Runs on the thread pool and decodes the capture. It reads FotoRotacion from the first
        /// local configuration row and rotates by that many degrees when it is non-zero. It then
        /// scales to a fixed size and returns JPEG bytes at quality 100. With no configuration
        /// rows, no rotation is applied.
        /// </summary>
        public async Task<byte[]> ResizeImage(byte[] imageData)
        {
            return await Task.Run(async () =>
            {
                DatabaseOperations database = new DatabaseOperations();
                int FRot = 0;
                Android.Graphics.Bitmap originalImage = await Android.Graphics.BitmapFactory.DecodeByteArrayAsync(imageData, 0, imageData.Length);
                List<TabConfiguracionLocal> MyLocal = await database.ConfiguracionLocalSelect();
                if (MyLocal.Count > 0)
                {
                    FRot = MyLocal[0].FotoRotacion;
                    if (FRot != 0)
                    {
                        Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
                        matrix.PreRotate(FRot);
                        originalImage = Android.Graphics.Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
                    }
                }
                // getResizedBitmap takes height before width, so the output is 155 pixels wide and
                // 206 tall whatever the input shape.
                Android.Graphics.Bitmap resizedImage = getResizedBitmap(originalImage,206,155);
                using (MemoryStream stream = new MemoryStream())
                {
                    resizedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
                    return stream.ToArray();
                }
            });
        }
        /// <summary>
        /// Scales each axis on its own, so the aspect ratio is not kept. For example, a 1280x960
        /// input with height 206 and width 155 gets ScaleWidth 155/1280 ≈ 0.121 and ScaleHeight
        /// 206/960 ≈ 0.215. The filter flag passed to CreateBitmap is false.
        /// </summary>
        public Android.Graphics.Bitmap getResizedBitmap(Android.Graphics.Bitmap bm, int newHeight, int newWidth)
        {

            int width = bm.Width;
            int height = bm.Height;
            float ScaleWidth = ((float)newWidth) / width;
            float ScaleHeight = ((float)newHeight) / height;
            // create a matrix for the manipulation
            Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
            // resize the bit map
            matrix.PostScale(ScaleWidth, ScaleHeight);

            // recreate the new Bitmap
            Android.Graphics.Bitmap resizedBitmap = Android.Graphics.Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
            return resizedBitmap;
        }

        /// <summary>
        /// Main marking flow. It validates the employee, asks for a mark type, and rejects marks
        /// too close to today's previous one. It then resolves the reason id and position, and
        /// either starts a photo capture or saves at once. The wait indicator shown at the start is
        /// hidden on every exit except the photo path, where MediaCaptured hides it.
        /// </summary>
        async void EntCodEmpleado_Completed(object sender, EventArgs e)
        {
            string action;
            try
            {
                StkEspera.IsVisible = true;
                AIPrepara.IsRunning = true;
                AIPrepara.IsVisible = true;

                // The name label is empty when EntCodEmpleado_TextChanged found no employee for
                // the code typed.
                if (LbNombreEmpleado.Text.Trim().Length == 0)
                {
                    StkEspera.IsVisible = false;
                    AIPrepara.IsRunning = false;
                    AIPrepara.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "Ingrese un códgo de trabajador válido.", "Ok");
                    EntCodEmpleado.Focus();
                    return;
                }


                action = "";

                int Lng = 0;
                // The cancel text is empty, so dismissing the sheet can yield an empty or null
                // result. A null result makes Trim throw, and the inner catch logs it and treats
                // it as no choice.
                action = await DisplayActionSheet("Seleccione Tipo de Marcación", "", null, "1 - Ingreso", "2 - Inicio de Refrigerio", "3 - Fin de Refrigerio", "4 - Salida");
                try
                {
                    Lng = action.Trim().Length;
                }
                catch(Exception ex)
                {
                    await MelletiaLibREST.GuardarLogAsync("EntCodEmpleado_Completed, DisplayActionSheet Exception, " + LbNombreEmpleado.Text.Trim() + ", no eligió tipo de marcación. " + ex.Message);
                    Lng = 0;
                }
               
                if (Lng == 0)
                {
                    string Mensaje = "Hola " + LbNombreEmpleado.Text.Trim() + ", esta marcación " + DateTime.Now.ToString("dd/MM/yyyy hh:mm tt") + ", no se registrará mientras no elija un Tipo de Marcación, por favor intente marcar de nuevo.";
                    await MelletiaLibREST.GuardarLogAsync(LbNombreEmpleado.Text.Trim() + ", su marcación del " + DateTime.Now.ToString("dd/MM/yyyy hh:mm tt") + ", no se registrará mientras no elija un tipo de marcación.");
                    await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
                    StkEspera.IsVisible = false;
                    AIPrepara.IsRunning = false;
                    AIPrepara.IsVisible = false;
                    EntCodEmpleado.Focus();
                    return;
                }
                else
                {

                    // The first character of the chosen option is its type digit. For example, "3
                    // - Fin de Refrigerio" gives 3.
                    TipoMarcacion = Convert.ToInt32(action.Substring(0, 1));

                    if (TipoMarcacion == 0)
                    {
                        await DisplayAlert("Melletia Perú", "Seleccione tipo de marcación, Inicio de Refrigerio, Fin de Refrigerio o Salida según corresponda, para poder continuar.", "Aceptar");
                        StkEspera.IsVisible = false;
                        AIPrepara.IsRunning = false;
                        AIPrepara.IsVisible = false;
                        return;
                    }

                    // Both switches come from stored configuration and decide whether a photo and
                    // a GPS position are gathered for this mark.
                    bool MarcarConFoto = await MelletiaLib.GetMarcarConFoto();
                    bool MarcarConUbicacionGPS = await MelletiaLib.GetMarcarConUbicacionGPS();

                    // With no earlier mark today the mark goes through whatever the configured
                    // gap.
                    double Minutos = 16;

                    // The first 10 characters of this format are the date part, yyyy-MM-dd, so
                    // only marks from the same day are looked up.
                    string FechaActual = DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss").Substring(0, 10);

                    // An empty result means the employee has no earlier mark today.
                    string FechaGuardada = await MelletiaLib.GetUltimaMarcacion(EntCodEmpleado.Text.Trim(),FechaActual);

                    if (FechaGuardada.Trim().Length != 0)
                    {
                        Minutos = await MelletiaLib.TiempoEntreMarcas(FechaGuardada);
                    }

                    int TiempoMarcas = await MelletiaLib.GetTiempoEntreMarcas();
                    // With a configured gap of 15, a previous mark 10 minutes ago is rejected with
                    // the message below, while one 20 minutes ago is allowed.
                    if (FechaGuardada.Trim().Length == 0 || Minutos > TiempoMarcas)
                    {
                        int Index = 0;
                        // SelectedIndex is -1 when nothing is selected, and the range check then
                        // yields 0.
                        Index = PkMotivoHExtras.SelectedIndex;
                        var MyMotivoHExtras = new List<TabMotivoHExtras>();
                        DatabaseOperations database = new DatabaseOperations();
                        MyMotivoHExtras = await database.MotivoHExtrasSelect();

                        // The index from the picker is applied to a fresh query. This relies on
                        // MotivoHExtrasSelect returning rows in the same order used to fill the
                        // picker. With no reason to pick, 0 is sent.
                        IDMotivoHExtras = Index >= 0 && Index < MyMotivoHExtras.Count ? MyMotivoHExtras[Index].IDMotivoHExtras : 0;

                        if (MarcarConUbicacionGPS)
                        {
                            if (LbLatitud.Text.Trim().Length != 0 && LbLongitud.Text.Trim().Length != 0)
                            {
                                Latitud = Convert.ToDouble(LbLatitud.Text.Trim());
                                Longitud = Convert.ToDouble(LbLongitud.Text.Trim());
                            }
                            else
                            {
                                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                                cts = new CancellationTokenSource();
                                var location = await Geolocation.GetLocationAsync(request, cts.Token);
                                // A null location leaves the previous Latitud and Longitud in
                                // place and is only logged.
                                if (location != null)
                                {
                                    Latitud = location.Latitude;
                                    Longitud = location.Longitude;
                                }
                                else
                                {
                                    await MelletiaLibREST.GuardarLogAsync("EntCodEmpleado_Completed, no se pudo obtener ubicación.");
                                }
                            }

                        }

                        // With photos on, CaptureImage returns right after Shutter, and saving and
                        // the success message follow in MediaCaptured.
                        if (MarcarConFoto)
                        {
                            if (MelletiaLibREST.ListCameras[0].Length >= 0)
                            {
                                CaptureImage(sender, e);
                            }
                        }
                        else
                        {

                            // Without a photo, empty name, extension and content type plus null
                            // bytes are sent with TipoRegistro 0.
                            string NombreImagen = "";
                            byte[] BinaryImagen = null;
                            string Extension = "";
                            string ContentType = "";

                            string resultado = await GuardarMarcacion(0, EntCodEmpleado.Text.Trim(), IDMotivoHExtras,
                                    Latitud, Longitud, NombreImagen, BinaryImagen, Extension, ContentType, "", TipoMarcacion);
                            if (resultado.Trim().Length != 0)
                            {
                                StkEspera.IsVisible = false;
                                AIPrepara.IsRunning = false;
                                AIPrepara.IsVisible = false;
                                await MelletiaLibREST.GuardarLogAsync("EntCodEmpleado_Completed al guardar " + resultado);
                                await DisplayAlert("Melletia Perú", resultado, "Ok");
                            }
                            else
                            {
                                StkEspera.IsVisible = false;
                                AIPrepara.IsRunning = false;
                                AIPrepara.IsVisible = false;
                                // BtMarcar stays hidden until EntCodEmpleado_TextChanged finds an
                                // employee for a newly typed code.
                                BtMarcar.IsVisible = false; 
                                TipoMarcacion = 0;
                                RestableceOpcionesMarcacion();
                                await DisplayAlert("Melletia Perú", "Su marcación se registró correctamente!", "Ok");
                            }
                        }
                    }
                    else
                    {
                        StkEspera.IsVisible = false;
                        AIPrepara.IsRunning = false;
                        AIPrepara.IsVisible = false;

                        // The custom "##" format rounds to whole minutes and prints nothing for a
                        // value under 0.5. For example, 7.6 shows as "8".
                        string Mensaje = EntCodEmpleado.Text.Trim() + " - " + LbNombreEmpleado.Text.Trim() + ", usted ya marcó hace " + Minutos.ToString("##") + " minutos. Marcó a las " + FechaGuardada + ", fecha actual de marcación " + FechaActual;
                        await MelletiaLibREST.GuardarLogAsync(Mensaje);
                        await DisplayAlert("Melletia Perú", Mensaje, "Ok");
                    }
                }

            }
            catch (Exception ex)
            {
                StkEspera.IsVisible = false;
                AIPrepara.IsRunning = false;
                AIPrepara.IsVisible = false;
                action = "EntCodEmpleado_Completed exception  " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(action);
                await DisplayAlert("Melletia Perú", action, "Aceptar");
            }
        }

        /// <summary>
        /// Cancels a location lookup still pending from EntCodEmpleado_Completed when the page is
        /// left.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (cts != null && !cts.IsCancellationRequested)
                cts.Cancel();
            base.OnDisappearing();
        }
        
        /// <summary>
        /// Only latitude and longitude are kept.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            // A null location throws inside the try and is ignored, leaving the previous values.
            try
            {
                Latitud = location.Latitude;
                Longitud = location.Longitude;
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Joins two random numbers from 0 to 51. For example, 7 and 23 give "FotoPersonal723.jpg".
        /// </summary>
        async Task<string> GetImageFileName()
        {
            return await Task.Run(() =>
            {
                Random r = new Random();
                int x = r.Next(52);
                int y = r.Next(52);
                return "FotoPersonal" + x.ToString() + y.ToString() + ".jpg";
            });
        }
        /// <summary>
        /// Runs on every change to the code. A found employee shows their name and BtMarcar, and an
        /// unknown code clears and hides them. Empty or whitespace text, such as the clearing done
        /// in EntCodEmpleado_Focused, changes nothing.
        /// </summary>
        async void EntCodEmpleado_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(EntCodEmpleado.Text))
                {
                    DatabaseOperations database = new DatabaseOperations();
                    var MyEmpleado = await database.EmpleadosSelect(EntCodEmpleado.Text.Trim());
                    if (MyEmpleado.Count == 0)
                    {
                        LbNombreEmpleado.Text = "";
                        StkNombreEmpleado.IsVisible = false;
                        BtMarcar.IsVisible = false;
                        return;
                    }

                    LbNombreEmpleado.Text = MyEmpleado[0].NombreEmpleado;
                    StkNombreEmpleado.IsVisible = true;
                    BtMarcar.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                var Mensaje = "EntCodEmpleado_TextChanged exception  " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
            }
        }

        /// <summary>
        /// Opens the settings page on top of this one, so OnAppearing runs again on return.
        /// </summary>
        private async void IBSetting_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new
                    Setting());
            }
            catch (Exception ex)
            {
                var Mensaje = "IBSetting_Clicked exception " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Ok");
            }
        }

        /// <summary>
        /// Each focus starts a new mark from blank code, name and photo. Setting the code to empty
        /// raises TextChanged, which ignores empty text.
        /// </summary>
        private async void EntCodEmpleado_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                LbNombreEmpleado.Text = "";
                EntCodEmpleado.Text = "";
                imgView.Source = "";
            }
            catch (Exception ex)
            {
                var Mensaje = "EntCodEmpleado_Focused exception  " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so this page cannot be left that way.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        /// <summary>
        /// Switches between the front and back cameras; IBRotate is only visible with two or more
        /// cameras.
        /// </summary>
        private async void IBRotate_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (xctCameraView.CameraOptions == CameraOptions.Front)
                {
                    xctCameraView.CameraOptions = CameraOptions.Back;
                }
                else
                {
                    xctCameraView.CameraOptions = CameraOptions.Front;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Looks up the employee with EmpleadosSelectWheret to get the corporation, company, site
        /// and cost-center codes. It stamps the current local time in 24-hour yyyy-MM-dd HH:mm:ss
        /// form, describes the device, and passes everything with origin "Usuario" to
        /// ClInsertarMarcaciones. The parameters shadow the page fields of the same names. Errors
        /// are returned as text rather than thrown, so callers only check for an empty result.
        /// </summary>
        async Task<string> GuardarMarcacion(int TipoRegistro, string CodEmpleado, int IDMotivoHExtras, double Latitud,
                double Longitud, string NombreImagen, byte[] BinaryImagen, string Extension, string ContentType, string Obv, int TipoMarcacion)
        {
            string resultado = "";
            try
            {
                string Fecha = DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss");

                DatabaseOperations database = new DatabaseOperations();
                List<TabEmpleados> Empleados = await database.EmpleadosSelectWheret(CodEmpleado);

                if (Empleados.Count != 0)
                {
                    string CodCorp = "";
                    string CodEmpresa = "";
                    string CodSede = "";
                    string CodSedeCCostoCliente = "";

                    CodCorp = Empleados[0].CodCorp;
                    CodEmpresa = Empleados[0].CodEmpresa;
                    CodSede = Empleados[0].CodSede;
                    CodSedeCCostoCliente = Empleados[0].CodSedeCCostoCliente;

                    string dispositivo = Xamarin.Essentials.DeviceInfo.Manufacturer + " " + Xamarin.Essentials.DeviceInfo.Name + " " + 
                        Xamarin.Essentials.DeviceInfo.Model + " " + Xamarin.Essentials.DeviceInfo.Platform.ToString();
                    string Origen = "Usuario";
                    string respuesta = await MelletiaLib.ClInsertarMarcaciones(TipoRegistro, CodCorp, CodEmpresa, CodSede, CodSedeCCostoCliente, CodEmpleado,
                                                            Fecha, IDMotivoHExtras, dispositivo, Origen, Latitud, Longitud, NombreImagen, BinaryImagen,
                                                            Extension, ContentType, Obv, TipoMarcacion);
                    // A non-empty reply from ClInsertarMarcaciones is treated as error text and
                    // wrapped for the caller.
                    if (respuesta.Trim().Length != 0)
                    {
                        resultado = "GuardarMarcacion devolvió " + respuesta;
                    }
                }
                else
                {
                    resultado = "GuardarMarcacion no encontró al trabajador " + CodEmpleado + ".";
                }

            }
            catch (Exception ex)
            {
                resultado = "GuardarMarcacion exception  " + ex.Message;
            }

            return resultado;
        }

        /// <summary>
        /// The async handler is not awaited, so it runs until its first await, such as the action
        /// sheet, before the button is hidden.
        /// </summary>
        private void BtMarcar_Clicked(object sender, EventArgs e)
        {
            EntCodEmpleado_Completed(sender, e);
            BtMarcar.IsVisible = false;
        }

        /// <summary>
        /// The type buttons only set the field. EntCodEmpleado_Completed overwrites it with the
        /// action-sheet choice before saving.
        /// </summary>
        private void BtIngreso_Clicked(object sender, EventArgs e)
        {
            TipoMarcacion = 1;
            RestableceOpcionesMarcacion();
        }

        private void BtIniRefr_Clicked(object sender, EventArgs e)
        {
            TipoMarcacion = 2;
            RestableceOpcionesMarcacion();
        }

        private void BtFinRefr_Clicked(object sender, EventArgs e)
        {
            TipoMarcacion = 3;
            RestableceOpcionesMarcacion();
        }

        private void BtSalida_Clicked(object sender, EventArgs e)
        {
            RestableceOpcionesMarcacion();
            TipoMarcacion = 4;
        }

        private async void RestableceOpcionesMarcacion()
        {
            await Task.Run(() =>
            {
                
            });
        }
    }
}
