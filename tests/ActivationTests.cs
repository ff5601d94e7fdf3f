using System.IO;
using Xunit;

namespace AsistenciaXF.Tests
{
    public class ActivationTests : AppTest
    {
        [Fact]
        public void ActivationDownloadsTheMasterDataAndRegistersTheDevice()
        {
            var server = Server();
            using var phone = Activated();
            // Activated returns once the clock-in screen shows, but the device upload is only
            // known to have arrived when the server prints this line. "company E01" comes from the
            // key's seed entry, not from a field the phone sent.
            server.WaitFor("device: 5f3c9b2e7a1d4c80 Phone Stand-in Android 11, app 1.0, company E01");
            Assert.Equal(1, Query<int>("select count(*) from TabCorporaciones"));
            Assert.Equal("MP7Q4X2K9D", Query<string>("select APIKey from TabEmpresas where CodEmpresa='E01'"));
            Assert.Equal(2, Query<int>("select count(*) from TabSedes"));
            Assert.Equal(2, Query<int>("select count(*) from TabSedeCCostosCliente"));
            Assert.Equal(3, Query<int>("select count(*) from TabEmpleados"));
            Assert.Equal(10, Query<int>("select TiempoEntreMarcas from TabConfiguracion"));
            // Typing a code shows the employee's name from the downloaded employee table, so that
            // table is usable from the screen as well as from SQL.
            phone.Send("type EntCodEmpleado 1003");
            phone.WaitFor("label LbNombreEmpleado: Carmen Rosa");
        }

        [Fact]
        public void AnEmptyKeyIsAskedFor()
        {
            Server();
            using var phone = Phone();
            phone.WaitFor("entry EntApiKey");
            phone.Send("tap BtValidarApiKey");
            // The trailing space and line break are part of the match, so the message must end its
            // printed line exactly this way.
            phone.WaitFor("Ingrese su API Key \n");
        }

        [Fact]
        public void AnUnknownKeyShowsTheServersRefusalAndStaysOnTheKeyPage()
        {
            var server = Server();
            using var phone = Phone();
            phone.WaitFor("entry EntApiKey");
            phone.Send("type EntApiKey ZZ99ZZ");
            phone.Send("tap BtValidarApiKey");
            // WaitFor returns only what was printed after the tap, so the page title in it means
            // the redraw that shows the refusal is still the key page.
            var screen = phone.WaitFor("API Key ZZ99ZZ no está registrada.");
            Assert.Contains("== apikey ==", screen);
            Assert.Equal(0, Query<int>("select count(*) from TabEmpresas"));
        }

        [Fact]
        public void ResetBeforeActivationDeletesTheDatabase()
        {
            // No server is started here: reset must work before any activation.
            using var phone = Phone();
            phone.WaitFor("entry EntApiKey");
            // The host already created this file when it stored the API address before launch, so
            // it exists before activation.
            Assert.True(File.Exists(DatabasePath));
            phone.Send("tap BtRestablecer");
            phone.WaitFor("La aplicación se ha restablecido correctamente");
            Assert.False(File.Exists(DatabasePath));
        }
    }
}
