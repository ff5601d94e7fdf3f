/*
 * Shows company settings read from the first stored configuration row: three switches and the time
 * between marks. Each time the page appears, OnAppearing loads the row and colors each switch
 * through GetOnColor and GetThumbColor. Flipping the GPS switch recolors it with the same colors
 * by hand. The hardware back button is swallowed, so the page is left only through its two
 * buttons.
 */
using AsistenciaXF.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AsistenciaXF.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingCia : ContentPage
    {
        public SettingCia()
        {
            InitializeComponent();
            // Handling Appearing reloads the configuration every time the page comes back into
            // view, not just on first creation.
            this.Appearing += OnAppearing;
        }
        private async void OnAppearing(object sender, EventArgs args)
        {
            base.OnAppearing();
            try
            {
                DatabaseOperations databaseOperation = new DatabaseOperations();
                // Only index 0 is read, so an empty list throws here; the catch block logs the
                // error and shows it in an alert.
                List<TabConfiguracion> TabConfiguraciones = await databaseOperation.ConfiguracionSelect();
                SwMarcarConUbicacionGPS.IsToggled = TabConfiguraciones[0].MarcarConUbicacionGPS;
                // OnColor is the same for both states; only the thumb color shows whether the
                // switch is on.
                SwMarcarConUbicacionGPS.OnColor = await GetOnColor(TabConfiguraciones[0].MarcarConUbicacionGPS);
                SwMarcarConUbicacionGPS.ThumbColor = await GetThumbColor(TabConfiguraciones[0].MarcarConUbicacionGPS);

                SwMarcarConFoto.IsToggled = TabConfiguraciones[0].MarcarConFoto;
                SwMarcarConFoto.OnColor = await GetOnColor(TabConfiguraciones[0].MarcarConFoto);
                SwMarcarConFoto.ThumbColor = await GetThumbColor(TabConfiguraciones[0].MarcarConFoto);

                SwPermitirRestablecer.IsToggled = TabConfiguraciones[0].PermitirRestablecer;
                SwPermitirRestablecer.OnColor = await GetOnColor(TabConfiguraciones[0].PermitirRestablecer);
                SwPermitirRestablecer.ThumbColor = await GetThumbColor(TabConfiguraciones[0].PermitirRestablecer);

                // The stored number is shown with a suffix, so a value of 5 displays as "5
                // Minutos".
                LbTiempoEntreMarcas.Text = TabConfiguraciones[0].TiempoEntreMarcas.ToString() + " Minutos";

            }
            catch (Exception ex)
            {
                string Mensaje = "OnAppearing Exception  " + ex.Message;
                // The message is written to the log before the alert, so it is recorded even if
                // the alert is never dismissed.
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");
            }
        }
        /// <summary>
        /// The enable flag is ignored, so every call returns the same track color.
        /// </summary>
        private async Task<Color> GetOnColor(bool enable)
        {
            return await Task.Run(() =>
            {
                return Color.FromHex("#E5E7E9");
            });
        }
        /// <summary>
        /// A true value gives the blue thumb and false the grey one.
        /// </summary>
        private async Task<Color> GetThumbColor(bool enable)
        {
            return await Task.Run(() =>
            {
                if (enable)
                {
                    return Color.FromHex("#0094d7");
                }
                else
                {
                    return Color.FromHex("#BDC3C7");
                }
            });
        }

        /// <summary>
        /// Sets the same color pairs that OnAppearing gets from GetOnColor and GetThumbColor, so a
        /// manual toggle looks the same as a loaded state.
        /// </summary>
        private async void SwMarcarConUbicacionGPS_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (SwMarcarConUbicacionGPS.IsToggled == true)
                {
                    SwMarcarConUbicacionGPS.OnColor = Color.FromHex("#E5E7E9");
                    SwMarcarConUbicacionGPS.ThumbColor = Color.FromHex("#0094d7");
                }
                else
                {
                    SwMarcarConUbicacionGPS.OnColor = Color.FromHex("#E5E7E9");
                    SwMarcarConUbicacionGPS.ThumbColor = Color.FromHex("#BDC3C7");
                }
            }
            catch (Exception ex)
            {
                string Mensaje = "SwMarcarConUbicacionGPS_Toggled Exception  " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(Mensaje);
                await DisplayAlert("Melletia Perú", Mensaje, "Aceptar");

            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays open.
            return true;
        }
        private async void BtRegresar_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }

        private async void BtMarcar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens a new main page, passing the shared camera list and database path.
                await Navigation.PushAsync(new MainPage(MelletiaLibREST.ListCameras, MelletiaLibREST.dbPath));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }
    }
}
