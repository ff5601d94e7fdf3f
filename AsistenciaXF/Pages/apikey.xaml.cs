/*
 * Gives the user a page for entering an API key to activate the app. When the key entry completes,
 * the handler checks for internet, creates the local database, validates the key through the REST
 * helper, confirms the database file exists, and syncs master data. It then shows a welcome sheet,
 * logs the activation, registers the device and opens MainPage. Each step stops on the first
 * non-empty error string, hides the StkEspera panel and shows an alert. A reset button deletes the
 * database file, and the hardware back button is blocked so the page cannot be left without
 * activating.
 */
using System;
using System.IO;
using Xamarin.CommunityToolkit;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsistenciaXF.Droid;
using System.Net;
using AsistenciaXF.Models;

namespace AsistenciaXF.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class apikey : ContentPage
    {
        /// <summary>
        /// Path checked and deleted by this page; MainPage is given MelletiaLibREST.dbPath instead.
        /// </summary>
        private string dbFile = Constants.DatabasePath;

        public apikey()
        {
            InitializeComponent();

            // Handling Appearing rather than doing this in the constructor moves focus to the key
            // field every time the page is shown again.
            Appearing += OnAppearing;
        }

        async void OnAppearing(object sender, EventArgs args)
        {
            try
            {
                EntApiKey.Focus();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }

        private async void EntValidaApiKey_Completed(object sender, EventArgs e)
        {
            try
            {
                // Runs before any other step, so an offline device gets no panel, no database and
                // no log call.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    string lerror = "EntValidaApiKey_Completed No existe conexión a internet, verifique.";
                    await DisplayAlert("Melletia Perú", lerror, "Ok");
                    return;
                }

                if(string.IsNullOrWhiteSpace(EntApiKey.Text))
                {
                    await DisplayAlert("Melletia Perú", "Ingrese su API Key ", "Ok");
                    EntApiKey.Focus();
                    return;
                }

                if (EntApiKey.Text.Trim().Length != 0)
                {// Si existe API KEY
                    if (EntApiKey.Text.Trim().Length == 0)
                    {
                        StkEspera.IsVisible = false;
                        await DisplayAlert("Melletia Perú", "Ingrese una API Key válida", "Ok");
                        return;
                    }

                    StkEspera.IsVisible = true;
                    string MensajeError = "";

                    // CrearBD reports problems as a message string, where an empty string means
                    // success; MensajeError starts as "" so Trim never sees null from the
                    // initializer.
                    MensajeError = await MelletiaLib.CrearBD();
                    if (MensajeError.Trim().Length != 0)
                    {
                        StkEspera.IsVisible = false;
                        await DisplayAlert("Melletia Perú", MensajeError.Trim(), "Ok");
                        return;
                    }

                    var APIKey = EntApiKey.Text.Trim();
                    string Resultado = "";
                    // Any non-empty text returned here is treated as a rejected key.
                    Resultado = await  MelletiaLibREST.GetApiKeyValida(APIKey);

                    if (Resultado.Trim().Length != 0)
                    {// Verifica APIKEY existe o no
                        StkEspera.IsVisible = false;
                        // Only the first five characters are logged: for "ABCDEFG" the text holds
                        // "ABCDE*****", while a key of five or fewer characters shows just
                        // "*****".
                        string Mensaje = "EntValidaApiKey_Completed al validar API Key " + DeviceInfo.Name + " envío " + (APIKey.Length > 5 ? APIKey.Substring(0, 5) : "") + "*****" + " " + Resultado;
                        await MelletiaLibREST.GuardarLogAsync(Mensaje);
                        await DisplayAlert("Melletia Perú", Mensaje, "Ok");
                        return;
                    }

                    // Checked after a successful CrearBD, so master data is never synced into a
                    // missing database file.
                    if (!File.Exists(dbFile))
                    {
                        StkEspera.IsVisible = false;
                        await DisplayAlert("Melletia Perú", "Base de Datos " + dbFile + " no se ha creado.", "Ok");
                        return;
                    }

                    // Passes the trimmed key again, so the same value validated above is used for
                    // the sync.
                    Resultado = await MelletiaLibREST.SincronizarDatosMaestro(EntApiKey.Text.Trim());
                    if (Resultado.Trim().Length != 0)
                    {// Verifica APIKEY y los datos maestros que debe enviar la web
                        StkEspera.IsVisible = false;
                        string Mensaje = "EntValidaApiKey_Completed al sincronizar datos maestro " + Resultado;
                        await MelletiaLibREST.GuardarLogAsync(Mensaje);
                        await DisplayAlert("Melletia Perú", Mensaje, "Ok");
                        return;
                    }

                    // The sheet only informs the user; its result is ignored and the flow
                    // continues whatever is tapped.
                    await DisplayActionSheet("Melletia Perú te da la bienvenida!", "Continuar", null,
                        new string[]
                        {
                            "A continuación, se le pedirá permiso para el uso de la cámara, uso de su ubicación;" + 
                            " debe aceptar ambos, estos recursos solo se usarán cuando la aplicación este activa.",
                            "Luego proceda a marcar su asistencia ingresando su código de trabajador.",
                            "En caso que la toma fotográfica salga girada, vaya a opciones (icono en la parte superior izquierda) luego a Fijar posición de la foto y cámara."
                        });

                    await MelletiaLibREST.GuardarLogAsync(DeviceInfo.Name + " " + DeviceInfo.Model + " activó la aplicación con Apikey " + APIKey.Substring(0, 5) + "*****");

                    MelletiaLibREST.PostDispositivos_v2();
                    StkEspera.IsVisible = false;

                    // Pushes MainPage with the camera list and database path held as static
                    // members on MelletiaLibREST.
                    await Navigation.PushAsync(new MainPage(MelletiaLibREST.ListCameras, MelletiaLibREST.dbPath));
                }
            }
            catch (Exception ex)
            {
                // Hides the waiting panel so an exception at any step does not leave the page
                // stuck on it.
                StkEspera.IsVisible = false;
                string Mensaje = "EntValidaApiKey_Completed exception " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Ok");
            }
        }

        private async void BtRestablecer_Clicked(object sender, EventArgs e)
        {
            try
            {
                // File.Delete does not throw when the file is already missing, so the Exists check
                // that follows decides which message is shown.
                File.Delete(dbFile);
                if (!File.Exists(dbFile))
                {
                    await DisplayAlert("Melletia Perú", "La aplicación se ha restablecido correctamente, debe iniciar nuevamente e " +
                        "ingresar su API Key para volver a configurarlo.", "Ok");
                }
                else await DisplayAlert("Melletia Perú", "No se ha podido restablecer la aplicación, por favor reintente.", "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the back press was handled, which cancels the
            // default back navigation.
            return true;
        }
    }
}
