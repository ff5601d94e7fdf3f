/*
 * Sets the app's root page to a MainPage, built from mCamaras and dbPathApp, hosted in a
 * NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AsistenciaXF
{
    public partial class App : Application
    {
        public App(string[] mCamaras, string dbPathApp)
        {
            InitializeComponent();

            // The NavigationPage wrapper provides a navigation stack, so later pages can be pushed
            // onto it.
            MainPage = new NavigationPage(new MainPage(mCamaras, dbPathApp));
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
