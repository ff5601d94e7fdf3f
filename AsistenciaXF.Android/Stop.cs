using Android.App;
using Android.OS;
using Android.Widget;

namespace Asistencia
{
    /// <summary>
    /// Opened by MainActivity when a permission or the GPS is refused: shows the "ErrorMensaje" extra
    /// to the user and ends the app.
    /// </summary>
    [Activity(Label = "Melletia Perú Control Asistencia", Theme = "@style/MainTheme")]
    public class Stop : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Toast.MakeText(this, Intent.GetStringExtra("ErrorMensaje"), ToastLength.Long).Show();
            FinishAffinity();
        }
    }
}
