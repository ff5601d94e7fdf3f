using System.Net;
using System.Threading;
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
                // The mark is made with the server stopped, so it stays pending after the phone
                // quits.
                Mark(phone, "1002", 4);
                phone.Send("quit");
                Assert.True(phone.Exited);
            }
            Assert.Equal(0, Query<int>("select Procesado from TabMarcaciones"));

            // Raising TiempoEntreMarcas from 10 to 25 makes the background refresh visible in
            // TabConfiguracion.
            var server = Server("\"TiempoEntreMarcas\": \"10\"", "\"TiempoEntreMarcas\": \"25\"");
            // Phone, not Activated: the database is already activated, so the restarted app must
            // send the pending mark and the log without any input.
            using var restarted = Phone();
            server.WaitFor("mark: employee 1002 Luis Alberto, ");
            server.WaitFor("log: ");
            Assert.Equal(1, QueryUntil("select Procesado from TabMarcaciones", 1));
            Assert.Equal(25, QueryUntil("select TiempoEntreMarcas from TabConfiguracion", 25));
        }

        [Fact]
        public void ALogRowAnsweredWithoutMensajeIsNotSentOverAndOver()
        {
            Server();
            using (var phone = Activated())
            {
                phone.Send("quit");
                Assert.True(phone.Exited);
            }
            StopServer();

            // A server that answers every request with one entry that has no Mensaje.
            int posts = 0, configuration = 0;
            using var listener = new HttpListener();
            listener.Prefixes.Add(Api + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath == "/api/PostLog") Interlocked.Increment(ref posts);
                        if (context.Request.Url.AbsolutePath.StartsWith("/api/GetConfiguracion/")) Interlocked.Increment(ref configuration);
                        context.Response.ContentType = "application/json";
                        // Every response is an array holding one object without Mensaje.
                        context.Response.OutputStream.Write("[{}]"u8);
                        context.Response.Close();
                    }
                }
                catch (System.Exception) { } // the listener was closed
            }) { IsBackground = true }.Start();

            using var restarted = Phone();
            restarted.WaitFor("== MainPage ==");
            // Turning GPS off makes the app write a log row for the background work to post.
            restarted.Send("gps off");
            // Waits up to 30 seconds, 300 times 100 ms, for a GetConfiguracion request, which
            // shows the background work has begun.
            for (int i = 0; i < 300 && Volatile.Read(ref configuration) == 0; i++) Thread.Sleep(100);
            Thread.Sleep(3000);
            int sent = Volatile.Read(ref posts);
            Thread.Sleep(3000);
            // The log row must have been posted at least once, and the count must not grow over
            // the next three seconds, so the row is not sent again and again.
            Assert.InRange(sent, 1, 20);
            Assert.Equal(sent, Volatile.Read(ref posts));
        }
    }
}
