// Stand-in for the phone and its screen: launches MainActivity as Android does, prints the screen
// whenever it changes, and passes typed taps, text, dialog answers, GPS fixes and shutdowns to the app.
using System;
using System.IO;
using System.Threading;
using Android;
using AsistenciaXF;
using AsistenciaXF.Models;
using SQLite;

string data = null, api = null;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--deny": if (args[++i] == "camera") Phone.CameraPermission = false; else Phone.LocationPermission = false; break;
        case "--gps-off": Phone.GpsEnabled = false; break;
        case "--cameras": Phone.Cameras = int.Parse(args[++i]); break;
        case "--frame": Phone.CameraFrame = File.ReadAllBytes(args[++i]); break;
        case "--data": data = Path.GetFullPath(args[++i]); break;
        case "--api": api = args[++i]; break;
        default:
            Console.Error.WriteLine("usage: AndroidHost [--deny location|camera] [--gps-off] [--cameras N] [--frame FILE.jpg] [--data DIR] [--api URL]");
            return 2;
    }
}
if (data != null) Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
if (api != null)
{
    using var db = new SQLiteConnection(Constants.DatabasePath);
    db.CreateTable<TabURLApiRest>();
    db.DeleteAll<TabURLApiRest>();
    db.Insert(new TabURLApiRest { url = api.TrimEnd('/') });
}

object output = new object();
void Print(string text) { lock (output) Console.WriteLine(text); }
string shown = "";
void Draw()
{
    string screen = Screen.Text();
    lock (output)
        if (screen != shown) { shown = screen; Console.WriteLine("--------\n" + screen.TrimEnd()); }
}

Phone.Toast = text => Print("[toast] " + text);
Phone.PermissionAsked = text => Print("[permission] " + text);
Phone.Ended = () => { Print("[app ended]"); Environment.Exit(0); };
Screen.DialogShown = _ => ThreadPool.QueueUserWorkItem(_ => Draw());
Phone.Launch(typeof(AsistenciaXF.Droid.MainActivity));
new Thread(() => { while (true) { Thread.Sleep(200); Draw(); } }) { IsBackground = true }.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        switch (words[0])
        {
            case "tap": Screen.Tap(words[1]); break;
            case "type": Screen.Type(words[1], words.Length > 2 ? words[2] : ""); break;
            case "enter": Screen.Enter(words[1]); break;
            case "pick": Screen.Pick(words[1], int.Parse(words[2])); break;
            case "answer": Screen.Answer(int.Parse(words[1])); break;
            case "gps" when words[1] == "off" || words[1] == "on": Phone.SetGps(words[1] == "on"); break;
            case "gps": Phone.Fix(double.Parse(words[1]), double.Parse(words[2])); break;
            case "quit": return 0;
            default: Print("commands: tap NAME | type NAME TEXT | enter NAME | pick NAME N | answer N | gps LAT LON | gps off | gps on | quit"); break;
        }
    }
    catch (Exception ex) when (ex is InvalidOperationException || ex is IndexOutOfRangeException || ex is FormatException || ex is InvalidCastException)
    {
        Print("error: " + ex.Message);
    }
}
return 0;
