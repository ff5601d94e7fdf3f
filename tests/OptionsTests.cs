using System.IO;
using Xunit;

namespace AsistenciaXF.Tests
{
    public class OptionsTests : AppTest
    {
        [Fact]
        public void AMarkWhileTheServerIsDownStaysPendingUntilSincronizarMarcaciones()
        {
            Server();
            using var phone = Activated();
            phone.Send("gps -12.1 -77.0");
            // With the server stopped, the mark is still saved but the upload fails. The dialog
            // shows the exception and the row keeps Procesado 0.
            StopServer();
            Assert.Contains("MarcacionesSinFotoPost exception", Mark(phone, "1003", 3));
            Assert.Equal(0, Query<int>("select Procesado from TabMarcaciones"));

            // The restarted server listens on the same Api address, so the running phone reaches
            // it again. "answer 1" then dismisses the error dialog before the options page is
            // opened.
            var server = Server();
            phone.Send("answer 1");
            Option(phone, "BtSincronizar", "La sincronización REST fue exitosa.");
            server.WaitFor("mark: employee 1003 Carmen Rosa, ");
            Assert.Equal(1, Query<int>("select Procesado from TabMarcaciones"));
        }

        [Fact]
        public void ActualizarDatosLocalesDownloadsTheMasterDataAgain()
        {
            Server();
            using var phone = Activated();
            // Restarting with this replacement renames employee 1002 on the server only, so the
            // new name in the database can come only from the reload.
            Server("\"Nombres\": \"Luis Alberto\"", "\"Nombres\": \"Luis Enrique\"");
            Option(phone, "BtActualizarMaestros", "Sincronización finalizada con éxito.");
            Assert.Equal("Luis Enrique", Query<string>("select NombreEmpleado from TabEmpleados where CodEmpleado='1002'"));
            // Still two rows, as after activation, so the reload does not add duplicate rows.
            Assert.Equal(2, Query<int>("select count(*) from TabSedeCCostosCliente"));
        }

        [Fact]
        public void RestablecerAplicacionDeletesTheDatabaseAndEndsTheApp()
        {
            Server();
            using var phone = Activated();
            Option(phone, "BtRestablecer", "¿Está seguro que desea continuar?");
            // Confirming the dialog ends the app; Exited waits up to ten seconds for the host
            // process to exit.
            phone.Send("answer 1");
            Assert.True(phone.Exited);
            Assert.False(File.Exists(DatabasePath));
        }

        [Fact]
        public void RestablecerAplicacionIsRefusedWithoutPermitirRestablecer()
        {
            Server();
            // PhotoKey's company has SwPermitirRestablecer off, as the configuration test below
            // shows, so the database must survive.
            using var phone = Activated(PhotoKey);
            Option(phone, "BtRestablecer", "No tiene permiso para restablecer esta aplicación.");
            Assert.True(File.Exists(DatabasePath));
        }

        [Fact]
        public void FijarRotacionSavesThePhotoAndCameraRotations()
        {
            Server();
            using var phone = Activated();
            Option(phone, "BtFijarRotacionFoto", "== FijarRotacion ==");
            phone.Send("tap BtTomar");
            phone.WaitFor("button BtRotarFoto: Foto");
            // Before any rotate tap the stored photo rotation is the 270 set at activation.
            Assert.Equal(270, Query<int>("select FotoRotacion from TabConfiguracionLocal"));
            foreach (int rotation in new[] { 90, 180, 270, 0 })
            {
                phone.Send("tap BtRotarFoto");
                // QueryUntil polls because the app writes rotations in the background. Across the
                // loop the photo rotation goes 90, 180, 270, 0, and the camera rotation follows
                // the same values.
                Assert.Equal(rotation, QueryUntil("select FotoRotacion from TabConfiguracionLocal", rotation));
                phone.Send("tap BtRotarCamara");
                Assert.Equal(rotation, QueryUntil("select CamaraRotacion from TabConfiguracionLocal", rotation));
            }
            phone.Send("tap BtCancelar");
            phone.WaitFor("== Setting ==");
        }

        [Fact]
        public void OpcionesDeMarcacionShowsTheCompanysConfiguration()
        {
            Server();
            using var phone = Activated(PhotoKey);
            // WaitFor returns everything printed up to this label, which includes the switches
            // drawn with it.
            var screen = Option(phone, "BtSettingCia", "label LbTiempoEntreMarcas: 20 Minutos");
            Assert.Contains("switch SwMarcarConUbicacionGPS: off", screen);
            Assert.Contains("switch SwMarcarConFoto: on", screen);
            Assert.Contains("switch SwPermitirRestablecer: off", screen);
        }

        [Fact]
        public void RegistroDeMarcacionesListsTheMarksWithEmployeeNames()
        {
            Server();
            using var phone = Activated();
            phone.Send("gps -12.1 -77.0");
            Mark(phone, "1001", 1);
            phone.Send("answer 1");
            Option(phone, "BtReporte", "list lstView: Registro de marcaciones locales");
            // Each list row shows the employee's name and "T.m." with the mark type, 1 here.
            phone.WaitFor("  - Ana María / T.m. 1 - ");
            phone.Send("tap BtMarcar");
            phone.WaitFor("== MainPage ==");
        }

        [Fact]
        public void RegistroDeEventosListsTheLog()
        {
            Server();
            using var phone = Activated();
            Option(phone, "BtLog", "list lstView: Eventos registrados por la aplicación");
            // The key is masked after its first five characters: MP7Q4X2K9D becomes MP7Q4 followed
            // by five asterisks.
            phone.WaitFor("  - Phone Stand-in activó la aplicación con Apikey MP7Q4***** / ");
            phone.Send("tap BtRegresar");
            phone.WaitFor("== Setting ==");
        }
    }
}
