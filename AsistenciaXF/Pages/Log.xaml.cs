/*
 * Shows the events the application has logged. Each time the page appears, it reads every log row
 * from the database, wraps the rows as list items under one group, and binds that group collection
 * to the list view. Tapping a row only clears the selection. The hardware back button is blocked,
 * so two buttons handle leaving the page.
 */
using System;
using AsistenciaXF.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace AsistenciaXF.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Log : ContentPage
    {
        ObservableCollection<GroupedVeggieModel> grouped { get; set; }

        private readonly DatabaseOperations database = new DatabaseOperations();

        public Log()
        {
            InitializeComponent();
            // Loading on Appearing rather than in the constructor rebuilds the list from the
            // database each time the page comes back into view.
            this.Appearing += OnAppearing;
        }

        private async void OnAppearing(object sender, EventArgs args)
        {
            try
            {

                // A new collection on every appearance keeps earlier entries from being listed
                // twice.
                this.grouped = new ObservableCollection<GroupedVeggieModel>();

                var veggieGroup = new GroupedVeggieModel
                {
                    LongName = "Eventos registrados por la aplicación",
                    ShortName = "v"
                };


                var tabLog = await database.LogSelect();

                foreach (var item in tabLog)
                {
                    // The log message becomes the item name and the log date its comment;
                    // IsReallyAVeggie is set true for every row.
                    veggieGroup.Add(new VeggieModel
                    {
                        Name = item.Mensaje,
                        IsReallyAVeggie = true,
                        Comment = item.FechaLog
                    });
                }
                grouped.Add(veggieGroup);

                lstView.ItemsSource = grouped;

            }
            catch (Exception xx)
            {
                // Catching here shows read or binding failures as an alert instead of letting them
                // escape this async void handler.
                await DisplayAlert("Melletia Perú", "OnAppearing exception " + xx.Message, "Aceptar");
            }
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the hardware back action, so only the buttons leave this
            // page.
            return true;
        }

        async void BtRegresar_Clicked(object sender, EventArgs e)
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

        async void BtMarcar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Pushes a new MainPage on top of the stack rather than popping back.
                await Navigation.PushAsync(new MainPage(MelletiaLibREST.ListCameras, MelletiaLibREST.dbPath));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Melletia Perú", ex.Message, "Ok");
            }
        }

    }

}
