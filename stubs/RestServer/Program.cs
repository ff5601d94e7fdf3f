// Stand-in for the REST server the app talks to: validates API keys and serves the master data of the seed
// file (--seed FILE, default seed.json beside the program); prints a line for each mark, device and log row
// it receives.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var seed = JsonNode.Parse(File.ReadAllText(app.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
var keys = seed["ApiKeys"].AsArray().ToDictionary(key => (string)key["APIKey"]);

JsonArray Answer(string mensaje, JsonObject datos = null)
{
    datos ??= new JsonObject();
    datos["Mensaje"] = mensaje;
    return new JsonArray(datos);
}
string Unknown(string key) => "API Key " + key + " no está registrada.";
IResult List(string key, Func<JsonNode, JsonObject> datos) =>
    Results.Json(keys.TryGetValue(key, out var found) ? Answer("", datos(found)) : Answer(Unknown(key)));
JsonNode Copy(JsonNode key, string part) => key[part].DeepClone();

app.MapGet("/api/GetApiKeyValida/{key}", (string key) => keys.ContainsKey(key) ? "" : Unknown(key));
app.MapGet("/api/GetDatosCorporacion/{key}", (string key) => List(key, found => new JsonObject
{
    ["Corporaciones"] = new JsonArray(Copy(found, "Corporacion")),
    ["Empresas"] = new JsonArray(Copy(found, "Empresa")),
    ["Sedes"] = Copy(found, "Sedes"),
    ["SedeCCostos"] = Copy(found, "SedeCCostos")
}));
app.MapGet("/api/GetEmpleadosv3/{key}", (string key) => List(key, found => new JsonObject { ["EmpleadosDetalles"] = Copy(found, "Empleados") }));
app.MapGet("/api/GetMotivoHExtrasLista/{key}", (string key) => List(key, found => new JsonObject { ["MotivoHExtrasLista"] = Copy(found, "MotivoHExtras") }));
app.MapGet("/api/GetConfiguracion/{key}", (string key) => List(key, found => new JsonObject { ["ConfiguracionDatos"] = new JsonArray(Copy(found, "Configuracion")) }));

app.MapPost("/api/{endpoint}", async (string endpoint, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var fields = form.Keys.ToDictionary(name => name, name => form[name].ToString());
    string Field(string name) => fields.TryGetValue(name, out var value) ? value : "";
    if (!keys.TryGetValue(Field("APIKey"), out var key))
        return Results.Json(Answer(Unknown(Field("APIKey"))));
    string empresa = (string)key["Empresa"]["CodEmpresa"];
    if (Field("CodEmpresa") != empresa)
        return Results.Json(Answer("La empresa " + Field("CodEmpresa") + " no corresponde a la API Key."));

    string line;
    var answer = Answer("");
    switch (endpoint)
    {
        case "MarcacionesPost":
        case "MarcacionesAndroidPost":
            var empleado = key["Empleados"].AsArray().FirstOrDefault(e => (string)e["CodEmpleado"] == Field("CodEmpleado"));
            if (empleado == null)
                return Results.Json(Answer("El trabajador " + Field("CodEmpleado") + " no pertenece a la empresa " + empresa + "."));
            var file = form.Files.GetFile("file");
            if (endpoint == "MarcacionesPost" && file == null)
                return Results.Json(Answer("La marcación no trae la foto."));
            line = "mark: employee " + Field("CodEmpleado") + " " + empleado["Nombres"] + ", " + Field("FechaHoraMarcacion") +
                   ", type " + Field("TipoMarcacion") + ", reason " + Field("IDMotivoHExtras") +
                   ", position " + Field("Latitud") + " " + Field("Longitud") +
                   ", photo " + (file == null ? "none" : file.FileName + " " + file.Length + " bytes");
            answer[0]["EstadoEmpleado"] = (bool)empleado["EstadoEmpleado"];
            break;
        case "PostDispositivos_v2":
            line = "device: " + Field("IdDevice") + " " + Field("NombreDispositivo") + " " + Field("ModeloDispositivo") + " " +
                   Field("OSDispositivo") + " " + Field("OSVersion") + ", app " + Field("Version") + ", company " + empresa;
            break;
        case "PostLog":
            line = "log: " + Field("FechaLog") + " " + Field("Equipo") + ": " + Field("Mensaje");
            break;
        default:
            return Results.NotFound();
    }
    Console.WriteLine(line);
    return Results.Json(answer);
});

app.Run();
