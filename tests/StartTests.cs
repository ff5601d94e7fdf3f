using System;
using System.IO;
using Xunit;

namespace AsistenciaXF.Tests
{
    public class StartTests : IDisposable
    {
        readonly string data = Directory.CreateTempSubdirectory("asistencia").FullName;

        public void Dispose() => Directory.Delete(data, true);

        [Fact]
        public void FirstStartShowsTheApiKeyPage()
        {
            using var phone = new Child("AndroidHost", "--data", data);
            var screen = phone.WaitFor("button BtRestablecer");
            Assert.Contains("== apikey ==", screen);
            Assert.Contains("entry EntApiKey: (Ingrese su API Key)", screen);
        }

        [Fact]
        public void RefusedLocationOpensStopWithTheMessage()
        {
            using var phone = new Child("AndroidHost", "--data", data, "--deny", "location");
            phone.WaitFor("[toast] Debe dar permiso para poder utilizar su ubicación.");
            phone.WaitFor("[app ended]");
            Assert.True(phone.Exited);
            Assert.DoesNotContain("==", phone.Output);
        }
    }
}
