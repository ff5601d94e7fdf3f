using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SQLite;

namespace AsistenciaXF.Tests
{
    /// <summary>
    /// A test's phone and REST server, each a child process started as the README starts it, with the
    /// app's data in its own folder.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        public const string Key = "MP7Q4X2K9D", PhotoKey = "MP3HZC8W1N";
        protected readonly string Data = Directory.CreateTempSubdirectory("asistencia").FullName;
        protected readonly string Api = "http://127.0.0.1:" + FreePort();
        Child server;

        protected string DatabasePath => Path.Combine(Data, "dbCAsistencia.db3");

        /// <summary>Starts (or restarts) the REST stand-in, from the shipped seed file with the given text replaced.</summary>
        internal Child Server(string replace = null, string by = null)
        {
            server?.Dispose();
            var seed = Path.Combine(Data, "seed.json");
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(Child.Root, "stubs", "RestServer", "seed.json")).Replace(replace ?? "\0", by));
            server = new Child("RestServer", "--urls", Api, "--seed", seed);
            server.WaitFor("Now listening");
            return server;
        }

        internal void StopServer() { server.Dispose(); server = null; }

        internal Child Phone(params string[] options) =>
            new Child("AndroidHost", ["--data", Data, "--api", Api, .. options]);

        /// <summary>Activates the app with the key, through the welcome sheet to the clock-in screen.</summary>
        internal Child Activated(string key = Key, params string[] options)
        {
            var phone = Phone(options);
            phone.WaitFor("entry EntApiKey");
            phone.Send("type EntApiKey " + key);
            phone.Send("tap BtValidarApiKey");
            phone.WaitFor("[dialog] Melletia Perú te da la bienvenida!");
            phone.Send("answer 4");
            phone.WaitFor("== MainPage ==");
            phone.WaitFor("label LbDatos: Cámaras");
            return phone;
        }

        /// <summary>Types the employee code, taps Marcar and chooses the type; returns what the screen showed next.</summary>
        internal static string Mark(Child phone, string code, int type = 1)
        {
            phone.Send("type EntCodEmpleado " + code);
            phone.WaitFor("button BtMarcar");
            phone.Send("tap BtMarcar");
            phone.WaitFor("[dialog] Seleccione Tipo de Marcación");
            phone.Send("answer " + type);
            return phone.WaitFor("1) Ok");
        }

        /// <summary>Opens the options page from the clock-in screen, then the option's button.</summary>
        internal static string Option(Child phone, string button, string shows)
        {
            phone.Send("tap IBSetting");
            phone.WaitFor("button BtLog");
            phone.Send("tap " + button);
            return phone.WaitFor(shows);
        }

        internal T Query<T>(string sql)
        {
            using var db = new SQLiteConnection(DatabasePath);
            return db.ExecuteScalar<T>(sql);
        }

        /// <summary>Waits for a value the app writes in the background.</summary>
        internal T QueryUntil<T>(string sql, T expected)
        {
            for (int i = 0; i < 200 && !Equals(Query<T>(sql), expected); i++) Thread.Sleep(100);
            return Query<T>(sql);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            server?.Dispose();
            Directory.Delete(Data, true);
        }
    }
}
