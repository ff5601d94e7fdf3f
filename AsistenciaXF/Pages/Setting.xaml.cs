/*
 * Settings page where each button handler either opens another page or runs a maintenance task
 * against the local database and a REST service. The tasks are resetting the app, refreshing
 * master data and uploading stored records with and without photos. Long tasks show the StkEspera
 * waiting panel first and hide it again on every exit path, including the catch blocks. Any
 * exception is reported as an alert with its message instead of being rethrown, so the page stays
 * open.
 */
using AsistenciaXF.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AsistenciaXF.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Setting : ContentPage
    {
        public Setting()
        {
            InitializeComponent();
        }
        private async void OnAppearing(object sender, EventArgs args)
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Reset deletes the database file at Constants.DatabasePath, but only when the first
        /// configuration row allows it and the user confirms.
        /// </summary>
        private async void BtRestablecer_Clicked(object sender, EventArgs e)
        {
            try
            {
                DatabaseOperations databaseOperations = new DatabaseOperations();
                List<TabConfiguracion> TabConfiguracion = await databaseOperations.ConfiguracionSelect();
                bool PermitirRestablecer;
                // A null or empty configuration list skips the whole reset and shows no alert.
                if (TabConfiguracion != null && TabConfiguracion.Count > 0)
                {
                    PermitirRestablecer = TabConfiguracion[0].PermitirRestablecer;
                    if (!PermitirRestablecer)
                    {
                        await DisplayAlert("Melletia Perú", "No tiene permiso para restablecer esta aplicación.", "Ok");
                    }
                    else
                    {
                        // The waiting panel is shown before the confirmation dialog, so answering
                        // No must hide it again.
                        StkEspera.IsVisible = true;
                        bool Opcion = await DisplayAlert("Melletia Perú", "¿Está seguro que desea continuar?", "Si", "No");
                        if (!Opcion)
                        {
                            StkEspera.IsVisible = false;
                        }
                        else
                        {
                            var fileInfo = new FileInfo(Constants.DatabasePath);
                            // Forcing a collection and waiting for finalizers lets finalizable
                            // objects still holding the file run first, so the delete is less
                            // likely to fail on an open handle.
                            try { if (fileInfo.Exists) { System.GC.Collect(); System.GC.WaitForPendingFinalizers(); fileInfo.Delete(); } }
                            catch (Exception) { fileInfo.Delete(); }
                            // Existence is checked again rather than trusting the delete call, and
                            // that check alone picks between ending the process and reporting
                            // failure.
                            if (!File.Exists(Constants.DatabasePath))
                            {
                                // Killing the current process ends the app right after its
                                // database file is removed, so no page keeps working without it.
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }
                            else
                            {
                                StkEspera.IsVisible = false;
                                await DisplayAlert("Melletia Perú", "No se ha podido restablecer la aplicación, por favor reintente.", "Ok");
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                StkEspera.IsVisible = false;
                await DisplayAlert("Melletia Perú", exc.Message, "Ok");
            }
        }
        private async void BtFijarRotacionFoto_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new FijarRotacion());
            }
            catch (Exception exc)
            { 
                await DisplayAlert("Melletia Perú", exc.Message, "Ok"); }
        }
        private async void BtListo_Clicked(object sender, EventArgs e)
        {
            try
            {
                // MainPage is built from the camera list and database path held as static members
                // of the REST helper class.
                await Navigation.PushAsync(new MainPage(MelletiaLibREST.ListCameras, MelletiaLibREST.dbPath));
            }
            catch (Exception exc)
            { await DisplayAlert("Melletia Perú", exc.Message, "Ok"); }
        }
        /// <summary>
        /// Returning true consumes the hardware back press, so this page can only be left through
        /// its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {            
            return true;
        }
        /// <summary>
        /// Checks run in order: internet access, a company row, an existing database file, then a
        /// non-blank API key. The first that fails hides the panel, alerts and returns.
        /// </summary>
        private async void BtActualizarMaestros_Clicked(object sender, EventArgs e)
        {
            try
            {
                StkEspera.IsVisible = true;
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "No existe conexión a internet, verifique.", "Ok");
                    return;
                }                
                DatabaseOperations databaseOperations = new DatabaseOperations();
                List<TabEmpresas> TabEmpresas = await databaseOperations.EmpresasSelect();
                // A null list from EmpresasSelect would throw on Count and end up in the catch
                // block's alert.
                if (TabEmpresas.Count == 0)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "No se encontró datos de empresa.", "Ok");
                    return;
                }
                if (!File.Exists(Constants.DatabasePath))
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "Base de Datos no se ha creado.", "Ok");
                    return;
                }
                // Only the first company row's key is used, and a null key would throw on Trim and
                // land in the catch.
                string API_Key = TabEmpresas[0].APIKey;
                if (API_Key.Trim().Length == 0)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "No se encontró API Key, verifique", "Ok");
                    return;
                }                
                // The sync call reports problems as text, so an empty or whitespace-only string is
                // treated as success.
                string strMsg = await MelletiaLibREST.SincronizarDatosMaestro(API_Key);
                if (strMsg.Trim().Length > 0)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", strMsg, "Ok");
                    return;
                } 
                else
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "Sincronización finalizada con éxito.", "Ok");
                }
            }
            catch(Exception exc)
            {
                StkEspera.IsVisible = false;
                await DisplayAlert("Melletia Perú", exc.Message, "Ok"); 
            }
        }
        /// <summary>
        /// Uploads stored records to the REST service after the same internet and company checks
        /// used for master data, without checking for the database file or the key.
        /// </summary>
        private async void BtSincronizar_Clicked(object sender, EventArgs e)
        {
            try
            { 
                StkEspera.IsVisible = true;
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "No existe conexión a internet, verifique.", "Ok");
                    return;
                }
                DatabaseOperations databaseOperations = new DatabaseOperations();
                List<TabEmpresas> TabEmpresas = await databaseOperations.EmpresasSelect();
                if (TabEmpresas.Count == 0)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "No se encontró datos de empresa.", "Ok");
                    return;
                }

                string strMensaje = "";
                // Both uploads always run, even when the first returns an error text. Their
                // responses are joined, and any non-blank result is shown as one alert instead of
                // the success message.
                string respuesta = await MelletiaLibREST.MarcacionesConFotoPost(0);
                strMensaje = strMensaje + respuesta;
                respuesta = await MelletiaLibREST.MarcacionesSinFotoPost(0);
                strMensaje = strMensaje + respuesta;
                if (strMensaje.Trim().Length > 0)
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", strMensaje, "Ok");
                    return;
                }
                else
                {
                    StkEspera.IsVisible = false;
                    await DisplayAlert("Melletia Perú", "La sincronización REST fue exitosa.", "Ok");
                }
            }
            catch (Exception exc)
            {
                StkEspera.IsVisible = false;
                // Unlike the other handlers, the alert prefixes the handler name to the exception
                // message.
                await DisplayAlert("Melletia Perú", "BtSincronizar_Clicked, exception " + exc.Message, "Ok");
            }
        }
        /// <summary>
        /// Opens the log page. Like the other navigation buttons, it shows no waiting panel.
        /// </summary>
        private async void BtLog_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Log());
            }
            catch (Exception exc)
            { 
                await DisplayAlert("Melletia Perú", exc.Message, "Ok"); }
        }
        /// <summary>
        /// Opens the company settings page, and a failed push is shown as an alert.
        /// </summary>
        private async void BtSettingCia_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new SettingCia());
            }
            catch (Exception exc)
            { 
                await DisplayAlert("Melletia Perú", exc.Message, "Ok"); }
        }
        /// <summary>
        /// Opens the attendance report page, with errors handled the same way.
        /// </summary>
        private async void BtReporte_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ReporteAsistencia());
            }
            catch (Exception exc)
            { 
                await DisplayAlert("Melletia Perú", exc.Message, "Ok"); }
        }
    }
}
