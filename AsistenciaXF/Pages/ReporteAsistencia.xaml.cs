/*
 * A Xamarin.Forms page that, each time it appears, reads the stored attendance marks from the
 * database and shows them in a list under one group, each entry holding the employee name and the
 * mark's date and time. One button pops back to the previous page, and the other pushes a new
 * MainPage built from the shared camera list and database path.
 */
using System;
using Xamarin.Forms;
using AsistenciaXF.Models;

using System.Collections.ObjectModel;
using Xamarin.Forms.Xaml;

namespace AsistenciaXF.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReporteAsistencia : ContentPage
    {
        ObservableCollection<GroupedVeggieModel> grouped  { get; set; }

        DatabaseOperations database = new DatabaseOperations();

        public ReporteAsistencia()
        {
            InitializeComponent();

            // Loading on Appearing rather than in the constructor refreshes the list whenever the
            // page comes back into view, for example after returning from MainPage.
            this.Appearing += OnAppearing;
        }

        async void OnAppearing(object sender, EventArgs args)
        {
            try
            {
                // A fresh collection on each appearance keeps marks from piling up across repeated
                // visits.
                grouped = new ObservableCollection<GroupedVeggieModel>();

                GroupedVeggieModel veggieGroup1 = new GroupedVeggieModel
                {
                    LongName = "Registro de marcaciones locales", 
                    ShortName = "v"
                };

                foreach (var item in await database.MarcacionesSelect())
                {
                    veggieGroup1.Add(
                        new VeggieModel
                        {
                            Name = item.NombreEmpleado,
                            IsReallyAVeggie = true,
                            Comment = item.FechaHoraMarcacion
                        });
                }

                // The group is added even when the query returns nothing, so an empty result still
                // yields one empty group.
                grouped.Add(veggieGroup1);

                // Item source for listview
                lstView.ItemsSource = grouped;
            }
            catch (Exception ex)
            {
                // Failures from the query or the binding end up here as an alert, instead of
                // escaping the async void handler.
                await DisplayAlert("Melletia Perú", "OnAppearing exception " + ex.Message, "Aceptar");
            }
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
                await Navigation.PushAsync(new MainPage(MelletiaLibREST.ListCameras, MelletiaLibREST.dbPath));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }
    }
}
