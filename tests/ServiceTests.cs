using Xunit;

namespace AsistenciaXF.Tests
{
    public class ServiceTests : AppTest
    {
        [Fact]
        public void sTareasRefreshesTheDataAndSendsPendingMarksAndLogWhenTheAppStarts()
        {
            Server();
            using (var phone = Activated())
            {
                phone.Send("gps -12.1 -77.0");
                StopServer();
                Mark(phone, "1002", 4);
                phone.Send("quit");
                Assert.True(phone.Exited);
            }
            Assert.Equal(0, Query<int>("select Procesado from TabMarcaciones"));

            var server = Server("\"TiempoEntreMarcas\": \"10\"", "\"TiempoEntreMarcas\": \"25\"");
            using var restarted = Phone();
            server.WaitFor("mark: employee 1002 Luis Alberto, ");
            server.WaitFor("log: ");
            Assert.Equal(1, QueryUntil("select Procesado from TabMarcaciones", 1));
            Assert.Equal(25, QueryUntil("select TiempoEntreMarcas from TabConfiguracion", 25));
        }
    }
}
