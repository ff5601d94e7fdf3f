/*
 * Android start-up activity that initializes Essentials and Forms, reads the device's camera ids,
 * asks for location and then camera permission, and checks that GPS is on. If any check fails, it
 * sends a log line prefixed with the device name and model, opens the Stop activity with that
 * message in the "ErrorMensaje" extra, and returns before the Forms app is loaded. If all checks
 * pass, it subscribes itself to GPS updates, loads App with the camera ids and the local data
 * folder, and polls every ten seconds until the database file exists, then starts the sTareas
 * service. Each GPS fix is published as a "Localizar" message, provider changes are logged, and
 * updates are removed in OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Camera2;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Newtonsoft.Json;
using System;
using System.IO;
using Asistencia;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AsistenciaXF.Droid
{
    [Activity(Label = "Melletia Perú Control Asistencia", Icon = "@drawable/icon", Theme = "@style/MainTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.UiMode | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity, ILocationListener
    {
        private LocationManager _locationManager;
        /// <summary>
        /// Holds the message of the check that failed, which is passed to Stop in the
        /// "ErrorMensaje" extra.
        /// </summary>
        private string ErrorMensaje = "";

        /// <summary>
        /// Because this is async void, Android does not wait for it, and each early return below
        /// leaves no Forms application loaded.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                // Both must run before the Permissions, DeviceInfo and LoadApplication calls
                // below.
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

                var cameraManager = (CameraManager)this.GetSystemService(Context.CameraService); //Enumerar las cámaras que posee dispositivo;
                // These ids become App's first constructor argument; a failure here is handled by
                // the CameraAccessException catch.
                string[] listaCamaras = cameraManager.GetCameraIdList();

                // Location is asked for first, so the camera prompt only appears once location has
                // been granted.
                PermissionStatus res = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (res != PermissionStatus.Granted)
                {
                    ErrorMensaje = "Debe dar permiso para poder utilizar su ubicación.";
                    await MelletiaLibREST.GuardarLogAsync(DeviceInfo.Name + " " + DeviceInfo.Model + " " + ErrorMensaje);

                    // Stop is started on top of this activity; nothing here finishes this
                    // activity.
                    Intent intentStop = new Intent(this, typeof(Stop));
                    intentStop.PutExtra("ErrorMensaje", ErrorMensaje);
                    this.StartActivity(intentStop);
                    return;
                }

                PermissionStatus get = await Permissions.RequestAsync<Permissions.Camera>();
                if (get != PermissionStatus.Granted)
                {
                    ErrorMensaje = "Debe dar permiso para poder utilizar su cámara.";
                    await MelletiaLibREST.GuardarLogAsync(DeviceInfo.Name + " " + DeviceInfo.Model + " " + ErrorMensaje);

                    Intent intentStop = new Intent(this, typeof(Stop));
                    intentStop.PutExtra("ErrorMensaje", ErrorMensaje);
                    this.StartActivity(intentStop);
                    return;
                }

                var loc = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
                // Only the GPS provider is tested, so network-based location alone still leads to
                // Stop.
                if (loc.IsProviderEnabled(LocationManager.GpsProvider) == false)
                {
                    ErrorMensaje = "Debe activar su ubicación.";
                    await MelletiaLibREST.GuardarLogAsync(DeviceInfo.Name + " " + DeviceInfo.Model + " " + ErrorMensaje);

                    Intent intentStop = new Intent(this, typeof(Stop));
                    intentStop.PutExtra("ErrorMensaje", ErrorMensaje);
                    this.StartActivity(intentStop);
                    return;
                }

                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

                _locationManager = (LocationManager)this.GetSystemService(Context.LocationService);
                // Minimum time 0 ms and minimum distance 5 m: fixes arrive with no time throttle,
                // but only after at least 5 m of movement.
                _locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 5, this);
                LoadApplication(new App(listaCamaras, path));
                // Returning true reschedules the tick and returning false ends it; for example, if
                // the database appears at 25 s, the ticks at 10 s and 20 s return true, and the
                // tick at 30 s starts sTareas and stops the timer.
                global::Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 10), (() =>
                {
                    bool esContinuo = true;

                    // The file at Constants.DatabasePath must exist before the background sending
                    // service is started.
                    bool bdExiste = File.Exists(Constants.DatabasePath);
                    if (bdExiste)
                    {
                        Intent intentServicioStart = new Intent(this, typeof(sTareas)); //Lanzar el servicio que se ejecuta en segundo plano para enviar los movimientos.
                        this.StartService(intentServicioStart);
                        esContinuo = false;
                    }

                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                    });
                    return esContinuo;
                }));
            }
            catch (NullReferenceException ex)
            {
                // Each catch logs the device name, model and exception type; exceptions of other
                // types are not caught here.
                string guardarLog = DeviceInfo.Name + " " + DeviceInfo.Model + " MainActivity OnCreate NullReferenceException " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(guardarLog);
            }
            catch (Android.OS.BadParcelableException ex)
            {
                string guardarLog = DeviceInfo.Name + " " + DeviceInfo.Model + " MainActivity OnCreate BadParcelableException " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(guardarLog);
            }
            catch (Android.Hardware.Camera2.CameraAccessException ex)
            {
                string guardarLog = DeviceInfo.Name + " " + DeviceInfo.Model + " MainActivity OnCreate CameraAccessException " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(guardarLog);
            }
        }

        /// <summary>
        /// Essentials must see the result first so its pending RequestAsync calls complete. Camera
        /// and location are then only checked, so no dialog is asked for beside OnCreate's, and
        /// their denial messages are built but not sent.
        /// </summary>
        public async override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (status == PermissionStatus.Denied)
                {
                    string devicePermitionCamera = DeviceInfo.Name + " " + DeviceInfo.Model + " denegó permiso a la cámara del dispositivo.";
                }

                var statusLocation = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (statusLocation == PermissionStatus.Denied)
                {
                    string devicePermitionLocation = DeviceInfo.Name + " " + DeviceInfo.Model + " denegó permiso a la ubicación del dispositivo.";
                }                           
            }
            catch (NullReferenceException)
            {

            }
            catch (Exception)
            {

            }            
        }

        /// <summary>
        /// GPS updates stop with the activity.
        /// </summary>
        protected override void OnDestroy()
        {
            // The null-conditional is needed because _locationManager is still null when OnCreate
            // returned at a permission or GPS check.
            _locationManager?.RemoveUpdates(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Localizar
        /// </summary>
        /// <param name="location"></param>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            try
            {
                var latitude = location.Latitude;
                var longitude = location.Longitude;

                // double.ToString uses the current culture, so the decimal separator can be a
                // comma; index 0 is latitude and index 1 is longitude.
                string[] devicePosition = new string[2] { latitude.ToString(), longitude.ToString() };
                // Subscribers receive this only if they subscribe with the <object, string[]> type
                // pair and the "Localizar" message name.
                MessagingCenter.Send<object, string[]>(this, "Localizar", devicePosition);
            }
            catch (NullReferenceException)
            {

            }
            catch (Exception)
            {

            }            
        }

        /// <summary>
        /// The location manager calls this because the activity registered itself in OnCreate; it
        /// only logs and does not change any state.
        /// </summary>
        public async void OnProviderDisabled(string provider)
        {
            string deviceGpsOff = DeviceInfo.Name + " " + DeviceInfo.Model + " deshabilitó la ubicación del dispositivo.";
            await MelletiaLibREST.GuardarLogAsync(deviceGpsOff);
        }

        public async void OnProviderEnabled(string provider)
        {
            string deviceGpsOn = DeviceInfo.Name + " " + DeviceInfo.Model + " habilitó la ubicación del dispositivo.";
            await MelletiaLibREST.GuardarLogAsync(deviceGpsOn);
        }

        /// <summary>
        /// The provider, status and extras arguments are not read, so every status change writes
        /// the same log line.
        /// </summary>
        public async void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            string deviceGpsStatus = DeviceInfo.Name + " " + DeviceInfo.Model + " posible peérdida o recepción de la ubicación del dispositivo.";
            await MelletiaLibREST.GuardarLogAsync(deviceGpsStatus);
        }
    }
}
