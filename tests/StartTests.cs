/*
 * Runs the Android host as a child process and checks its printed screen: a fresh data folder
 * opens the API key page, while denied location shows a toast and ends the app without any page
 * header or camera request.
 */
using System.IO;
using Xunit;

namespace AsistenciaXF.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartShowsTheApiKeyPage()
        {
            using var phone = new Child("AndroidHost", "--data", Path.Combine(Data, "new", "folder"));
            // Waiting for the button first means the whole page has printed before the asserts
            // read it.
            var screen = phone.WaitFor("button BtRestablecer");
            Assert.Contains("== apikey ==", screen);
            Assert.Contains("entry EntApiKey: (Ingrese su API Key)", screen);
        }

        [Fact]
        public void RefusedLocationOpensStopWithTheMessage()
        {
            using var phone = new Child("AndroidHost", "--data", Data, "--deny", "location");
            phone.WaitFor("[toast] Debe dar permiso para poder utilizar su ubicación.");
            phone.WaitFor("[app ended]");
            Assert.True(phone.Exited);
            // Page headers print as "== name ==", so no "==" means no page was shown.
            Assert.DoesNotContain("==", phone.Output);
            Assert.DoesNotContain("[permission] android.permission.CAMERA", phone.Output);
        }
    }
}
