/*
 * Keeps the local database and a REST server in step. It downloads master data into
 * TabCorporaciones, TabEmpresas, TabSedes, TabSedeCCostosCliente, TabEmpleados, TabMotivoHExtras
 * and TabConfiguracion, and uploads pending TabMarcaciones rows, device details and log rows. Each
 * Get method returns the server's deserialized list, or a one-entry list whose Mensaje carries the
 * error, and the matching ClSyn method writes good entries and returns an empty string on success
 * or error text otherwise. SincronizarDatosMaestro empties the tables and runs the per-table syncs
 * together, while the Sr methods are fire-and-forget refreshes that need internet and at least one
 * stored company. Failures go through GuardarLogAsync, which stores a log row and starts
 * EnviarLogAsync, serialized by the shared semaphore.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using System.IO;
using Newtonsoft.Json;
using AsistenciaXF.Models;
using AsistenciaXF.Droid.Models;
using System.Diagnostics;
using AsistenciaXF.Class;
using Xamarin.CommunityToolkit.Helpers;
using Android.Provider;
using static Xamarin.Essentials.Permissions;
using Xamarin.Forms;
using System.Security.Cryptography.X509Certificates;
using Android.Content;
using Android.OS;

namespace AsistenciaXF
{
    public static class MelletiaLibREST
    {
        public static string[] ListCameras;
        public static string dbPath;

        /// <summary>
        /// Shared client, created on first use by GetMotivoHExtras and reused by its later calls.
        /// Every other request in this class builds its own HttpClient in a using block, and that
        /// local name hides this field inside the block.
        /// </summary>
        static HttpClient client;
        /// <summary>
        /// Gate with one slot. EnviarLogAsync takes it without waiting and releases it when its
        /// pass ends, so a second caller finds no free slot and leaves instead of queueing behind
        /// the first.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim enviandoLog = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Fetches the MotivoHExtras list as raw JSON text through the shared client. A success
        /// status returns the body, any other status returns an empty string, and an exception
        /// returns its message. Every outcome is a string, so only its content tells them apart;
        /// GetMotivoHExtrasLista is the variant that deserializes the reply.
        /// </summary>
        public static async Task<string> GetMotivoHExtras(string APIKey)
        {
            try
            {

                List<TabMotivoHExtras> MotivoHExtrasListado = new List<TabMotivoHExtras>();

                URLApiRestClass objUrl = new URLApiRestClass();
                // The API key is appended as the last path segment, so the address is the
                // configured base, then /api/GetMotivoHExtrasLista/, then the key.
                var uri = await objUrl.GetURLApiRest() + "/api/GetMotivoHExtrasLista/" + APIKey;

                Uri Recurso = new Uri(string.Format(uri, string.Empty));
                // ??= creates the client only while the field is still null, so later calls reuse
                // the same instance and its connections.
                client ??= new HttpClient();

                HttpResponseMessage response = await client.GetAsync(uri);
                string content = "";
                if (response.IsSuccessStatusCode)
                {
                    content = await response.Content.ReadAsStringAsync();
                }

                return content;
            }
            catch (Exception exm)
            {
                return exm.Message;
            }
        }

        /// <summary>
        /// Asks the server whether an API key is accepted. It returns the body on a success status,
        /// a text naming the status and reason phrase on any other status, or the exception message
        /// prefixed with ClApiKeyValida devolvió. The work runs inside Task.Run, so the blocking
        /// .Result wait below happens on a pool thread and not on the caller's thread.
        /// </summary>
        public static async Task<string> GetApiKeyValida(string APIKey)
        {

            string respuesta = "";
            await Task.Run(async () =>
            {
                try
                {
                    URLApiRestClass objUrl = new URLApiRestClass();
                    var uri = await objUrl.GetURLApiRest() + "/api/GetApiKeyValida/" + APIKey;

                    using (HttpClient client = new HttpClient())
                    {
                        // .Result blocks this pool thread until the response arrives. An exception
                        // it raises comes wrapped in an AggregateException, and the message of
                        // that wrapper is what the catch below records.
                        HttpResponseMessage response = client.GetAsync(uri).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            respuesta = await response.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            // StatusCode is written as its enum name, such as NotFound, followed
                            // by the reason phrase the server sent.
                            respuesta = "Conexión a Servidor REST Net core, " + response.StatusCode + ", " + response.ReasonPhrase;
                        }
                    }

                }
                catch (Exception exm)
                {
                    respuesta = "ClApiKeyValida devolvió, " + exm.Message;
                }
            });
            return respuesta;
        }

        /// <summary>
        /// Rebuilds the master tables from the server for one API key. The eight local tables are
        /// emptied first. GetDatosCorporacion then supplies the Corporaciones, Empresas, Sedes and
        /// SedeCCostos lists in one reply, and the employee, MotivoHExtras and configuration syncs
        /// fetch their own data with the same key. The returned string is empty when every step
        /// succeeded; otherwise it holds the error texts joined together.
        /// </summary>
        public static async Task<string> SincronizarDatosMaestro(string APIKey)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                DatabaseOperations databaseOperations = new DatabaseOperations();
                try
                {
                    // Because the deletes come before any download, a failed download leaves these
                    // tables empty until the next successful run. In this path
                    // ClInsertarEmpleadosAsync also finds no employee left over from before.
                    await databaseOperations.UsuarioDeleteAll<TabUsuarios>();
                    await databaseOperations.CorporacionesDeleteAll<TabCorporaciones>();
                    await databaseOperations.EmpresasDeleteAll<TabEmpresas>();
                    await databaseOperations.SedesDeleteAll<TabSedes>();
                    await databaseOperations.SedeCCostosClienteDeleteAll<TabSedeCCostosCliente>();
                    await databaseOperations.EmpleadosDeleteAll<TabEmpleados>();
                    await databaseOperations.MotivoHExtrasDeleteAll<TabMotivoHExtras>();
                    await databaseOperations.ConfiguracionDeleteAll<TabConfiguracion>();

                    List<DatosCorporacion> retDatosCorporacion = new List<DatosCorporacion>();
                    retDatosCorporacion = await GetDatosCorporacion(APIKey);
                    // Each entry is either a data set or an error entry whose Mensaje is set.
                    // Mensaje is trimmed here, so every entry the server sends must carry a
                    // non-null Mensaje, empty for data.
                    foreach (var itemDC in retDatosCorporacion)
                    {
                        if (itemDC.Mensaje.Trim().Length != 0)
                        {
                            // The log row is stamped with DateTime.Now.ToString(), which uses the
                            // culture's default format and not the fixed millisecond format that
                            // GuardarLogAsync uses.
                            TabLog tabLog = new TabLog()
                            {
                                FechaLog = DateTime.Now.ToString(),
                                Mensaje = itemDC.Mensaje.Trim()
                            };
                            await databaseOperations.LogInsert(tabLog);

                            // An error entry replaces resultado with its own text, while the
                            // success branch below appends. With two entries, an error in the
                            // second discards any text gathered from the first.
                            resultado = itemDC.Mensaje.Trim();
                        } else
                        {
                            // All seven tasks are started before any is awaited, so they run at
                            // the same time. The first four only write data already held in
                            // itemDC, while the last three each make their own HTTP request with
                            // the API key.
                            var SyncDatosCorporaciones = ClSynDatosCorporacionesAsync(itemDC.Corporaciones);
                            var SyncDatosEmpresa = ClSynDatosEmpresaAsync(APIKey, itemDC.Empresas);
                            var SyncDatosSedes = ClSynDatosSedesAsync(itemDC.Sedes);
                            var SyncDatosSedeCCostos = ClSynDatosSedeCCostosAsync(itemDC.SedeCCostos);
                            var SyncEmpleados = ClSynEmpleados(APIKey);
                            var SyncMotivoHExtrasListar = ClSynMotivoHExtrasListar(APIKey);
                            var SyncConfiguracion = ClSynConfiguracion(APIKey);

                            // Each of these methods catches its own exceptions and returns their
                            // text. After WhenAll every task is complete, so each .Result below
                            // returns at once.
                            await Task.WhenAll(SyncDatosCorporaciones, SyncDatosEmpresa, SyncDatosSedes, SyncDatosSedeCCostos, SyncEmpleados, SyncMotivoHExtrasListar, SyncConfiguracion);

                            // Each step returns an empty string on success, so the sum is empty
                            // only when all seven succeeded. If only the configuration step
                            // returns X, resultado ends as X.
                            resultado += SyncDatosCorporaciones.Result;
                            resultado += SyncDatosEmpresa.Result;
                            resultado += SyncDatosSedes.Result;
                            resultado += SyncDatosSedeCCostos.Result;
                            resultado += SyncEmpleados.Result;
                            resultado += SyncMotivoHExtrasListar.Result;
                            resultado += SyncConfiguracion.Result;
                        }
                    }
                }
                catch (Exception exm)
                {
                    // Reached when a delete, a log insert or the loop itself throws. The exception
                    // text is stored as a log row and replaces anything already gathered in
                    // resultado.
                    TabLog tabLog = new TabLog()
                    {
                        FechaLog = DateTime.Now.ToString(),
                        Mensaje = exm.Message
                    };
                    await databaseOperations.LogInsert(tabLog);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Returns the name of the method in frame 1 of a stack trace captured when this method
        /// starts. Callers use it as the prefix of their log messages. The same frame is read
        /// inside Task.Run and again afterwards, and the value read afterwards is the one returned.
        /// </summary>
        public static async Task<string> MetodoActualAsync()
        {
            StackTrace stackTrace = new StackTrace();
            StackFrame sf = stackTrace.GetFrame(1);

            await Task.Run(() =>
            {
                return sf.GetMethod().Name;
            });
            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Stores one log row stamped with the local time as yyyy-MM-dd HH:mm:ss.fff, then starts
        /// an upload of pending rows. Nothing is written while no database file exists at
        /// Constants.DatabasePath. It returns an empty string, or the exception message when the
        /// write fails, so callers inside catch blocks can log without a further try.
        /// </summary>
        public static async Task<string> GuardarLogAsync(string Mensaje)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    if (File.Exists(Constants.DatabasePath))
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();

                        // Log
                        TabLog tabLog = new TabLog()
                        {
                            FechaLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            Mensaje = Mensaje
                        };
                        await databaseOperations.LogInsert(tabLog);
                        // EnviarLogAsync is async void and is not awaited, so this method returns
                        // as soon as the row is written, without waiting for the upload. If a pass
                        // is already running, this call returns at once.
                        EnviarLogAsync();
                    }
                }
                catch (Exception exlog)
                {
                    resultado = exlog.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Does the same write and upload as GuardarLogAsync, with three differences. It is async
        /// void, so a caller can neither await it nor see a result. It does not check that the
        /// database file exists. Any exception is swallowed.
        /// </summary>
        public static async void GuardarLogAsync2(string Mensaje)
        {
            try
            {
                string databasePath = Constants.DatabasePath;
                DatabaseOperations databaseOperations = new DatabaseOperations();

                // Log
                TabLog tabLog = new TabLog()
                {
                    FechaLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    Mensaje = Mensaje
                };
                await databaseOperations.LogInsert(tabLog);
                EnviarLogAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends every unprocessed log row to the server, one request per row, in the order the
        /// database returns them. It needs internet access and at least one company row, and only
        /// the first company's codes are used for all rows. Every failure is caught and logged
        /// through GuardarLogAsync. While one pass runs, another call returns at once, so that the
        /// same rows are not sent twice and the log of a failure does not start another pass; rows
        /// left pending go with the next call.
        /// </summary>
        public static async void EnviarLogAsync()
        {
            // Wait(0) takes the slot only if it is free and never blocks; false means another pass
            // holds it.
            if (!enviandoLog.Wait(0)) return;
            await Task.Run(async () =>
            {
                try
                {
                    DatabaseOperations databaseOperations = new DatabaseOperations();
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Only the first company row's codes are passed on; PostLog then looks up
                        // the API key stored with those codes.
                        List<TabEmpresas> lpEmpresa = await databaseOperations.EmpresasSelect();
                        if (lpEmpresa.Count > 0)
                        {
                            List<TabLog> lpLog = await databaseOperations.LogSelectNoProcesados();

                            foreach (var itemLog in lpLog)
                            {
                                List<Droid.Models.Mensajes> mensajes = new List<Droid.Models.Mensajes>();
                                // When PostLog returns, its list holds exactly one entry, whose
                                // Mensaje is empty when the server accepted the row. The inner
                                // loop therefore runs once per log row and marks the row processed
                                // only on acceptance.
                                mensajes = await MelletiaLibREST.PostLog(lpEmpresa[0].CodCorp,
                                                                       lpEmpresa[0].CodEmpresa,
                                                                       itemLog.FechaLog,
                                                                       itemLog.Mensaje
                                                                      );

                                foreach (var item in mensajes)
                                {
                                    if (item.Mensaje.Trim().Length == 0)
                                    {
                                        await databaseOperations.LogSelectNoProcesadosUpdate(itemLog.IDLog);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exlog)
                {
                    await GuardarLogAsync("EnviarLogAsync exception " + exlog.Message);
                }
            });
            // Runs after the whole Task.Run body has finished, including the log write in its
            // catch. The slot is not freed until then, so the EnviarLogAsync started by that log
            // write returns at once.
            enviandoLog.Release();
        }

        /// <summary>
        /// Downloads the combined master data for an API key. On a success status the list is the
        /// deserialized server reply. On a failed status or an exception it holds one entry whose
        /// Mensaje carries the status and reason phrase, or the exception message.
        /// </summary>
        public static async Task<List<DatosCorporacion>> GetDatosCorporacion(string APIKey)
        {
            return await Task.Run(async () =>
            {
                List<DatosCorporacion> Lista = new List<DatosCorporacion>();
                try
                {
                    URLApiRestClass objUrl = new URLApiRestClass();
                    string URL = await objUrl.GetURLApiRest() + "/api/GetDatosCorporacion/" + APIKey;

                    using (HttpClient client = new HttpClient())
                    {
                        // The client is new for each call, so this Accept header is added to it
                        // exactly once.
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        HttpResponseMessage response = client.GetAsync(URL).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            // The reply must be a JSON array of DatosCorporacion.
                            // SincronizarDatosMaestro uses each entry's Mensaje to tell data from
                            // an error.
                            Lista = JsonConvert.DeserializeObject<List<DatosCorporacion>>(content);
                        }
                        else
                        {
                            Lista.Add(new DatosCorporacion() { Mensaje = "Conexión a Servidor REST Net core, " + response.StatusCode + ", " + response.ReasonPhrase });
                        }
                    }

                }
                catch (Exception exm)
                {
                    Lista.Add(new DatosCorporacion() { Mensaje = "ClApiKeyValida devolvió, " + exm.Message });
                }
                return Lista;
            });
        }

        /// <summary>
        /// Inserts one TabCorporaciones row per received entry, copying only CodCorp and NombCorp.
        /// An empty list is logged but still returns an empty string, whereas the Empresas, Sedes
        /// and SedeCCostos syncs return their no-records text. An exception, such as a null list
        /// reaching Count, is logged and returned.
        /// </summary>
        public static async Task<string> ClSynDatosCorporacionesAsync(List<CorporacionesDatos> CorporacionesDatos)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    if (CorporacionesDatos.Count != 0)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        foreach (var itemDatosCorporacion in CorporacionesDatos)
                        {
                            TabCorporaciones itemTabCorp = new TabCorporaciones();
                            itemTabCorp.CodCorp = itemDatosCorporacion.CodCorp;
                            itemTabCorp.NombCorp = itemDatosCorporacion.NombCorp;

                            // Rows are inserted one at a time and the catch sits outside the loop.
                            // A failure midway keeps the rows already written and skips the rest
                            // of the list.
                            await databaseOperations.CorporacionesInsert(itemTabCorp);
                        }
                    }
                    else
                    {
                        await GuardarLogAsync(await MetodoActualAsync() + " Sincronizar corporaciones no encontró registros.");
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Inserts one TabEmpresas row per received company and stamps each row with the APIKey
        /// used for the download. EmpresasSelectApiKey later returns that stored key when punches,
        /// log rows and the device registration are posted. Without a row written here, those
        /// uploads stop with their no-key text.
        /// </summary>
        public static async Task<string> ClSynDatosEmpresaAsync(string APIKey, List<EmpresasDatos> EmpresasDatos)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    if (EmpresasDatos.Count != 0)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        foreach (var item in EmpresasDatos)
                        {
                            TabEmpresas itemTabEmp = new TabEmpresas();
                            itemTabEmp.CodCorp = item.CodCorp;
                            itemTabEmp.CodEmpresa = item.CodEmpresa;
                            itemTabEmp.NomEmpresa = item.NomEmpresa;
                            itemTabEmp.APIKey = APIKey;

                            await databaseOperations.EmpresasInsert(itemTabEmp);
                        }
                    }
                    else
                    {
                        // An empty company list counts as an error here. The text is both logged
                        // and returned, so SincronizarDatosMaestro reports it.
                        resultado = "Sincronizar empresas no encontró registros.";
                        await GuardarLogAsync(await MetodoActualAsync () + " Sincronizar empresas no encontró registros.");
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Inserts one TabSedes row per received entry, copying CodCorp, CodEmpresa, CodSede and
        /// NomSede. An empty list sets and logs a no-records text, and an exception is logged and
        /// returned.
        /// </summary>
        public static async Task<string> ClSynDatosSedesAsync(List<SedesDatos> itemsSd)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    if (itemsSd.Count != 0)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        foreach (var item in itemsSd)
                        {
                            TabSedes itemTabSede = new TabSedes();
                            itemTabSede.CodCorp = item.CodCorp;
                            itemTabSede.CodEmpresa = item.CodEmpresa;
                            itemTabSede.CodSede = item.CodSede;
                            itemTabSede.NomSede = item.NomSede;
                            await databaseOperations.SedesInsert(itemTabSede);
                        }
                    }
                    else
                    {
                        resultado = "Sincronizar empresas no encontró registros.";
                        await GuardarLogAsync(await MetodoActualAsync () + " " + resultado);
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Inserts one TabSedeCCostosCliente row per received entry, copying the four codes and
        /// DescripcionCCosto. An empty list sets and logs a no-records text, and an exception is
        /// logged and returned.
        /// </summary>
        public static async Task<string> ClSynDatosSedeCCostosAsync(List<SedeCCostosDatos> itemSCC)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    if (itemSCC.Count != 0)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        foreach (var item in itemSCC)
                        {
                            TabSedeCCostosCliente itemTabSCC = new TabSedeCCostosCliente();
                            itemTabSCC.CodCorp = item.CodCorp;
                            itemTabSCC.CodEmpresa = item.CodEmpresa;
                            itemTabSCC.CodSede = item.CodSede;
                            itemTabSCC.CodSedeCCostoCliente = item.CodSedeCCostoCliente;
                            itemTabSCC.DescripcionCCosto = item.DescripcionCCosto;
                            // EstadoCCosto is not taken from the server; every row inserted here
                            // is stored with it set to true.
                            itemTabSCC.EstadoCCosto = true;
                            await databaseOperations.SedeCCostosClienteInsert(itemTabSCC);
                        }
                    }
                    else
                    {
                        resultado = "Sincronizar c. costos no encontró registros.";
                        await GuardarLogAsync(await MetodoActualAsync() + " " + resultado);
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Downloads employees with GetEmpleadosv2 and writes each detail row through
        /// ClInsertarEmpleadosAsync, which inserts or updates by CodEmpleado. It serves both the
        /// full synchronization, where the table was just emptied, and SrEmpleados, where existing
        /// rows are updated in place. An empty download returns an empty string without logging
        /// anything.
        /// </summary>
        public static async Task<string> ClSynEmpleados(string APIKey)
        {
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    List<Droid.Models.Empleados> retEmpleados = new List<Droid.Models.Empleados>();
                    retEmpleados = await MelletiaLibREST.GetEmpleadosv2(APIKey);
                    // An empty list skips the loop, so resultado stays empty and nothing is
                    // written.
                    if (retEmpleados.Count != 0)
                    {
                        foreach (var item in retEmpleados)
                        {
                            // An error entry from GetEmpleadosv2 is logged and becomes the result.
                            // A later error entry replaces it.
                            if (item.Mensaje.Trim().Length != 0)
                            {
                                await GuardarLogAsync(await MetodoActualAsync() + " " + item.Mensaje.Trim());
                                resultado = item.Mensaje.Trim();
                            }
                            else
                            {
                                TabEmpleados empleados = new TabEmpleados();
                                List<EmpleadosDetalles> empleadosDetalles = new List<EmpleadosDetalles>();
                                empleadosDetalles = item.EmpleadosDetalles;
                                // Every detail is written with PropietarioMovil false, the eighth
                                // argument below, so that flag is never taken from the server.
                                foreach (var iEmpl in empleadosDetalles)
                                {
                                    // Each employee's insert result is added, so an earlier failure
                                    // stays in the result when the last one succeeds.
                                    resultado += await MelletiaLibREST.ClInsertarEmpleadosAsync(iEmpl.CodCorp,
                                                                                             iEmpl.CodEmpresa,
                                                                                             iEmpl.CodSede,
                                                                                             iEmpl.CodSedeCCostoCliente,
                                                                                             iEmpl.CodEmpleado,
                                                                                             iEmpl.Nombres,
                                                                                             iEmpl.CodTarjeta,
                                                                                             false,
                                                                                             iEmpl.EstadoEmpleado,
                                                                                             iEmpl.MarcarConUbicacionGPS,
                                                                                             iEmpl.SeguimientoGPS,
                                                                                             iEmpl.PermitirRestablecer,
                                                                                             iEmpl.MarcarConFoto
                                                                                            );
                                }
                            }
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Downloads employees from the /api/GetEmpleadosv3/ path. It returns the deserialized
        /// list, or a one-entry list whose Mensaje carries the failed status or the exception text.
        /// This is the same shape that GetDatosCorporacion uses.
        /// </summary>
        public static async Task<List<Droid.Models.Empleados>> GetEmpleadosv2(string APIKey)
        {
            return await Task.Run(async () =>
            {
                List<Droid.Models.Empleados> Lista = new List<Droid.Models.Empleados>();
                try
                {
                    URLApiRestClass objUrl = new URLApiRestClass();
                    string URL = await objUrl.GetURLApiRest() + "/api/GetEmpleadosv3/" + APIKey;

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        HttpResponseMessage response = client.GetAsync(URL).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            Lista = JsonConvert.DeserializeObject<List<Droid.Models.Empleados>>(content);
                        }
                        else
                        {
                            Lista.Add(new Droid.Models.Empleados() { Mensaje = "Conexión a Servidor REST Net core, " + response.StatusCode + ", " + response.ReasonPhrase });
                        }
                    }
                }
                catch (Exception exm)
                {
                    Lista.Add(new Droid.Models.Empleados() { Mensaje = "ClApiKeyValida devolvió, " + exm.Message });
                }
                return Lista;
            });
        }

        /// <summary>
        /// Builds a TabEmpleados row from the arguments and writes it. ClValidaExistencia counts
        /// the stored rows with the same CodEmpleado; a count of 0 leads to an insert, and any
        /// other count leads to an update. It returns an empty string on success, or the exception
        /// message, which is also logged. Unlike the sync methods, it runs on the caller's thread
        /// without Task.Run.
        /// </summary>
        public static async Task<string> ClInsertarEmpleadosAsync(string CodCorp,
                                                                  string CodEmpresa,
                                                                  string CodSede,
                                                                  string CodSedeCCostoCliente,
                                                                  string CodEmpleado,
                                                                  string NombreEmpleado,
                                                                  string CodTarjeta,
                                                                  bool   PropietarioMovil,
                                                                  bool EstadoEmpleado,
                                                                  bool MarcarConUbicacionGPS,
                                                                  bool SeguimientoGPS,
                                                                  bool PermitirRestablecer,
                                                                  bool MarcarConFoto
                                                                 )
        {
            string respuesta = "";
            try
            {
                DatabaseOperations databaseOperations = new DatabaseOperations();

                TabEmpleados itemEmpl = new TabEmpleados();
                itemEmpl.CodCorp = CodCorp;
                itemEmpl.CodEmpresa = CodEmpresa;
                itemEmpl.CodSede = CodSede;
                itemEmpl.CodSedeCCostoCliente = CodSedeCCostoCliente;
                itemEmpl.CodEmpleado = CodEmpleado;
                itemEmpl.NombreEmpleado = NombreEmpleado;
                itemEmpl.CodTarjeta = CodTarjeta;
                itemEmpl.PropietarioMovil = PropietarioMovil;
                itemEmpl.EstadoEmpleado = EstadoEmpleado;
                itemEmpl.MarcarConUbicacionGPS = MarcarConUbicacionGPS;
                itemEmpl.SeguimientoGPS = SeguimientoGPS;
                itemEmpl.PermitirRestablecer = PermitirRestablecer;
                itemEmpl.MarcarConFoto = MarcarConFoto;

                // ClValidaExistencia also returns 0 when its query throws, so a failed lookup
                // turns into an insert attempt. For example, a lookup error for code E1 leads to
                // EmpleadosInsert for E1.
                int existencia = await ClValidaExistencia(CodEmpleado);
                if (existencia == 0)
                {
                    await databaseOperations.EmpleadosInsert(itemEmpl);
                }
                else
                {
                    await databaseOperations.EmpleadosUpdate(itemEmpl);
                }
            }
            catch (Exception exm)
            {
                await GuardarLogAsync("ClInsertarEmpleadosAsync exception " + exm.Message);
                respuesta = exm.Message;
            }
            return respuesta;
        }

        /// <summary>
        /// Counts the stored employees whose code matches CodEmpleado, by taking the length of the
        /// list that EmpleadosSelectCount returns. An exception is logged and the count stays 0.
        /// </summary>
        public static async Task<int> ClValidaExistencia(string CodEmpleado)
        {
            return await Task.Run(async () =>
            {
                int resultado = 0;
                try
                {
                    DatabaseOperations databaseOperations = new DatabaseOperations();
                    List<TabEmpleados> tabEmpleados = new List<TabEmpleados>();
                    tabEmpleados = await databaseOperations.EmpleadosSelectCount(CodEmpleado);
                    resultado = tabEmpleados.Count;
                }
                catch (Exception exm1)
                {
                    await GuardarLogAsync("ClValidaExistencia exception " + exm1.Message);
                }
                return resultado;
            });
        }

        /// <summary>
        /// Downloads the MotivoHExtras list with GetMotivoHExtrasLista and inserts each entry whose
        /// IDMotivoHExtras is not yet stored. Entries already stored are left as they are, so a
        /// description changed on the server is not copied by this method. Error entries are logged
        /// and their text becomes the result, with a later one replacing an earlier one.
        /// </summary>
        public static async Task<string> ClSynMotivoHExtrasListar(string APIKey)
        {
            string resultado = "";
            List<Droid.Models.MotivoHExtras> retGMH = new List<Droid.Models.MotivoHExtras>();
            await Task.Run(async () =>
            {
                try
                {
                    retGMH = await MelletiaLibREST.GetMotivoHExtrasLista(APIKey);
                    // An empty download leaves resultado empty and writes nothing.
                    if (retGMH.Count != 0)
                    {
                        foreach (var items in retGMH)
                        {
                            if (items.Mensaje.Trim().Length != 0)
                            {
                                await GuardarLogAsync("ClSynMotivoHExtrasListar / GetMotivoHExtrasLista devolvió " + items.Mensaje.Trim());
                                resultado = items.Mensaje.Trim();
                            }
                            else
                            {
                                DatabaseOperations databaseOp = new DatabaseOperations();
                                List<MotivoHExtrasLista> itemsDetail = new List<MotivoHExtrasLista>();
                                itemsDetail = items.MotivoHExtrasLista;
                                foreach (var itemsMHE in itemsDetail)
                                {
                                    List<TabMotivoHExtras> tabMotivoHExtras = new List<TabMotivoHExtras>();
                                    // Checking the ID first keeps an entry from being inserted
                                    // twice when this runs from SrMotivoHExtrasListar, where the
                                    // table has not been emptied.
                                    tabMotivoHExtras = await databaseOp.MotivoHExtrasSelectWh(itemsMHE.IDMotivoHExtras);
                                    if (tabMotivoHExtras.Count == 0)
                                    {
                                        TabMotivoHExtras tabMotHE = new TabMotivoHExtras();
                                        tabMotHE.IDMotivoHExtras = itemsMHE.IDMotivoHExtras;
                                        tabMotHE.DescripcionMotivoHExtras = itemsMHE.DescripcionMotivoHExtras;
                                        // EstadoMotivoHExtras is set to true for every new row and
                                        // is not read from the server.
                                        tabMotHE.EstadoMotivoHExtras = true;
                                        await databaseOp.MotivoHExtrasInsert(tabMotHE);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Uses the same request pattern as GetEmpleadosv2, against /api/GetMotivoHExtrasLista/.
        /// Unlike GetMotivoHExtras, it deserializes the reply and reports failures as entries
        /// instead of a raw string.
        /// </summary>
        public static async Task<List<Droid.Models.MotivoHExtras>> GetMotivoHExtrasLista(string APIKey)
        {
            return await Task.Run(async () =>
            {
                List<Droid.Models.MotivoHExtras> Lista = new List<Droid.Models.MotivoHExtras>();
                try
                {
                    URLApiRestClass objUrl = new URLApiRestClass();
                    string URL = await objUrl.GetURLApiRest() + "/api/GetMotivoHExtrasLista/" + APIKey;

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        HttpResponseMessage response = client.GetAsync(URL).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            Lista = JsonConvert.DeserializeObject<List<Droid.Models.MotivoHExtras>>(content);
                        }
                        else
                        {
                            Lista.Add(new Droid.Models.MotivoHExtras() { Mensaje = "Conexión a Servidor REST Net core, " + response.StatusCode + ", " + response.ReasonPhrase });
                        }
                    }

                }
                catch (Exception exm)
                {
                    Lista.Add(new Droid.Models.MotivoHExtras() { Mensaje = "ClApiKeyValida devolvió, " + exm.Message });
                }
                return Lista;
            });
        }

        /// <summary>
        /// Downloads configuration with GetConfiguracion and inserts one TabConfiguracion row per
        /// ConfiguracionDatos entry. SrConfiguracion converts the same fields but calls
        /// ConfiguracionUpdate, so it works on the rows this method inserted during a full
        /// synchronization.
        /// </summary>
        public static async Task<string> ClSynConfiguracion(string APIKey)
        {
            List<Droid.Models.Configuracion> retConfig = new List<Droid.Models.Configuracion>();
            string resultado = "";
            await Task.Run(async () =>
            {
                try
                {
                    retConfig = await MelletiaLibREST.GetConfiguracion(APIKey);
                    // An empty download leaves resultado empty and inserts nothing.
                    if (retConfig.Count != 0)
                    {
                        foreach (var items in retConfig)
                        {
                            if (items.Mensaje.Trim().Length != 0)
                            {
                                await GuardarLogAsync(await MetodoActualAsync() + " " + items.Mensaje.Trim());
                                resultado = items.Mensaje.Trim();
                            }
                            else
                            {
                                DatabaseOperations databaseOp = new DatabaseOperations();
                                List<ConfiguracionDatos> itemsDatos = new List<ConfiguracionDatos>();
                                itemsDatos = items.ConfiguracionDatos;
                                foreach (var itemsMHE in itemsDatos)
                                {
                                    TabConfiguracion tabConfiguracion = new TabConfiguracion();
                                    tabConfiguracion.CodCorp = itemsMHE.CodCorp;
                                    tabConfiguracion.CodEmpresa = itemsMHE.CodEmpresa;
                                    // The flags and times pass through Convert, while
                                    // MarcarConFoto is copied as it is. A value that Convert
                                    // cannot turn into a bool or an int throws, the catch below
                                    // returns its message, and the rows after it in the list are
                                    // not inserted.
                                    tabConfiguracion.MarcarConUbicacionGPS = Convert.ToBoolean(itemsMHE.MarcarConUbicacionGPS);
                                    tabConfiguracion.SeguimientoGPS = Convert.ToBoolean(itemsMHE.SeguimientoGPS);
                                    tabConfiguracion.PermitirRestablecer = Convert.ToBoolean(itemsMHE.PermitirRestablecer);
                                    tabConfiguracion.TiempoEntreMarcas = Convert.ToInt32(itemsMHE.TiempoEntreMarcas);
                                    tabConfiguracion.TiempoBusquedaUbicacion = Convert.ToInt32(itemsMHE.TiempoBusquedaUbicacion);
                                    tabConfiguracion.MarcarConFoto = itemsMHE.MarcarConFoto;
                                    
                                    await databaseOp.ConfiguracionInsert(tabConfiguracion);
                                }
                            }
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                    resultado = exm.Message;
                }
            });
            return resultado;
        }

        /// <summary>
        /// Downloads configuration for an API key in the same list-or-error-entry shape as the
        /// other Get methods. Both ClSynConfiguracion and SrConfiguracion call it.
        /// </summary>
        public static async Task<List<Droid.Models.Configuracion>> GetConfiguracion(string APIKey)
        {
            return await Task.Run(async () =>
            {
                List<Droid.Models.Configuracion> Lista = new List<Droid.Models.Configuracion>();
                try
                {
                    URLApiRestClass objUrl = new URLApiRestClass();
                    string URL = await objUrl.GetURLApiRest() + "/api/GetConfiguracion/" + APIKey;

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        HttpResponseMessage response = client.GetAsync(URL).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            Lista = JsonConvert.DeserializeObject<List<Droid.Models.Configuracion>>(content);
                        }
                        else
                        {
                            Lista.Add(new Droid.Models.Configuracion() { Mensaje = "Conexión a Servidor REST Net core, " + response.StatusCode + ", " + response.ReasonPhrase });
                        }
                    }

                }
                catch (Exception exm)
                {
                    Lista.Add(new Droid.Models.Configuracion() { Mensaje = "ClApiKeyValida devolvió, " + exm.Message });
                }
                return Lista;
            });
        }

        /// <summary>
        /// Uploads every unsent TabMarcaciones row that has a photo, one multipart POST per row to
        /// /api/MarcacionesPost, with the image bytes in a part named file. Each row uses the API
        /// key stored for its own CodCorp and CodEmpresa. A row is marked processed only when the
        /// first reply entry has an empty Mensaje; other outcomes leave it for the next call.
        /// Errors are logged and gathered in the returned string.
        /// </summary>
        public static async Task<string> MarcacionesConFotoPost(int MostrarMensaje)
        {
            string respuesta = "";
            try
            {
                DatabaseOperations databaseOperations = new DatabaseOperations();
                List<TabMarcaciones> lpTabMarc = await databaseOperations.MarcacionesSelectNoProcesadosConFoto();
                if (lpTabMarc.Count != 0)
                {
                    foreach (TabMarcaciones item in lpTabMarc)
                    {
                        List<TabEmpresas> tabEmpre = new List<TabEmpresas>();
                        tabEmpre = await databaseOperations.EmpresasSelectApiKey(item.CodCorp, item.CodEmpresa);
                        // A missing key replaces respuesta instead of appending to it, and the
                        // loop moves on to the next row. For example, if row A's post fails and
                        // row B has no key, respuesta ends with only the no-key text.
                        if (tabEmpre.Count == 0)
                        {
                            respuesta = "No se encontró Api Key válida, verifique.";
                        }
                        else
                        {
                            string APIKey = tabEmpre[0].APIKey;

                            // A new client is made for each row inside the loop, so the Accept
                            // header added below is set once per client and does not pile up.
                            using (HttpClient client = new HttpClient())
                            {
                                URLApiRestClass objUrl = new URLApiRestClass();
                                string URL = await objUrl.GetURLApiRest() + "/api/MarcacionesPost";

                                // The MemoryStream below wraps these stored bytes and gives the
                                // part its ContentLength. A null BinaryImagen makes the stream
                                // constructor throw, and the outer catch then ends the whole loop.
                                byte[] bytesImagen = item.BinaryImagen;

                                using (var content = new MultipartFormDataContent())
                                {
                                    content.Add(new StringContent(APIKey), "APIKey");
                                    content.Add(new StringContent(item.CodCorp), "CodCorp");
                                    content.Add(new StringContent(item.CodEmpresa), "CodEmpresa");
                                    content.Add(new StringContent(item.CodSede), "CodSede");
                                    content.Add(new StringContent(item.CodSedeCCostoCliente), "CodSedeCCostoCliente");
                                    content.Add(new StringContent(item.CodEmpleado), "CodEmpleado");
                                    content.Add(new StringContent(item.FechaHoraMarcacion), "FechaHoraMarcacion");
                                    content.Add(new StringContent(item.IDMotivoHExtras.ToString()), "IDMotivoHExtras");
                                    content.Add(new StringContent(item.Dispositivo), "Dispositivo");
                                    content.Add(new StringContent(item.DispositivoUsuario), "DispositivoUsuario");
                                    content.Add(new StringContent(item.Latitud.ToString()), "Latitud");
                                    content.Add(new StringContent(item.Longitud.ToString()), "Longitud");
                                    content.Add(new StringContent(item.NombreImagen.ToString()), "NombreImagen");

                                    //Content
                                    var stream = new MemoryStream(bytesImagen);
                                    StreamContent streamContent = new StreamContent(stream);
                                    // MediaTypeHeaderValue.Parse reads the row's stored
                                    // ContentType. A value it cannot parse throws, which ends the
                                    // loop through the outer catch.
                                    streamContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(item.ContentType);
                                    streamContent.Headers.ContentLength = stream.Length;
                                    // The file part is named file and uses NombreImagen as its
                                    // file name; the same name also goes in the NombreImagen text
                                    // field above.
                                    streamContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                                    {
                                        Name = "file",
                                        FileName = item.NombreImagen
                                    };
                                    content.Add(streamContent);

                                    content.Add(new StringContent(item.Extension), "Extension");
                                    content.Add(new StringContent(item.ContentType), "ContentType");

                                    // MarcacionSync is always sent as 0 and is not read from the
                                    // row.
                                    content.Add(new StringContent("0"), "MarcacionSync");
                                    content.Add(new StringContent(item.Obv), "Obv");
                                    content.Add(new StringContent(item.TipoMarcacion.ToString()), "TipoMarcacion");

                                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                    // .Result blocks the current thread until the server answers.
                                    // This method has no Task.Run of its own, so it blocks the
                                    // thread it was awaited from, which is a pool thread when
                                    // SrSincronizarMarcaciones starts it.
                                    HttpResponseMessage response = client.PostAsync(URL, content).Result;

                                    if (response.IsSuccessStatusCode)
                                    {
                                        string contentMostrarMensaje = await response.Content.ReadAsStringAsync();
                                        var RestArray = JsonConvert.DeserializeObject<List<Droid.Models.MarcacionesStatus>>(contentMostrarMensaje);
                                        // An empty reply array counts as an error, so the row
                                        // stays unsent and is posted again on the next call.
                                        if (RestArray.Count == 0)
                                        {
                                            respuesta = respuesta + "Al guardar marcación en el servidor REST Net Core, devolvió una respuesta vacía, verificar.";
                                            await GuardarLogAsync(await MetodoActualAsync() + " Al guardar marcación en el servidor REST Net Core, devolvió una respuesta vacía, verificar.");
                                        }
                                        else
                                        {
                                            // Only the first reply entry is read; an empty Mensaje
                                            // there is taken as acceptance.
                                            if (RestArray[0].Mensaje.Trim().Length != 0)
                                            {
                                                respuesta += RestArray[0].Mensaje.Trim();
                                                await GuardarLogAsync(await MetodoActualAsync() + " " + RestArray[0].Mensaje.Trim());
                                            }
                                            else
                                            {
                                                // This is the only place the row is marked
                                                // processed. A failure to update it adds that text
                                                // to respuesta and logs it.
                                                string AEMMensaje = await ActualizaEstadoMarcacionAsync(item.IdMarcacion);
                                                if (AEMMensaje.Trim().Length != 0)
                                                {
                                                    respuesta += AEMMensaje;
                                                    await GuardarLogAsync(await MetodoActualAsync() + " " + AEMMensaje);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed status appends its text and then logs the whole
                                        // respuesta gathered so far, so errors from earlier rows
                                        // are logged again with it.
                                        respuesta = respuesta + "Comunicación con servidor REST Net Core devolvió, " + response.StatusCode.ToString();
                                        await GuardarLogAsync(await MetodoActualAsync() + " " + respuesta);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exm)
            {
                // An exception from any row ends the loop. The rows after it stay unsent, and
                // respuesta is replaced by the exception text.
                await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                respuesta = "MarcacionesConFotoPost exception " + exm.Message;
            }
            return respuesta;
        }

        /// <summary>
        /// Does the same upload as MarcacionesConFotoPost, for unsent rows without a photo, posted
        /// to /api/MarcacionesAndroidPost with text fields only. It sends no file part and no
        /// NombreImagen, Extension, ContentType or MarcacionSync fields. Reply checks, marking and
        /// error gathering follow the photo version step for step.
        /// </summary>
        public static async Task<string> MarcacionesSinFotoPost(int MostrarMensaje)
        {
            string respuesta = "";
            try
            {
                DatabaseOperations databaseOperations = new DatabaseOperations();
                List<TabMarcaciones> lpTabMarc = await databaseOperations.MarcacionesSelectNoProcesadosSinFoto();
                if (lpTabMarc.Count != 0)
                {
                    foreach (TabMarcaciones item in lpTabMarc)
                    {
                        List<TabEmpresas> tabEmpre = new List<TabEmpresas>();
                        tabEmpre = await databaseOperations.EmpresasSelectApiKey(item.CodCorp, item.CodEmpresa);
                        if (tabEmpre.Count == 0)
                        {
                            respuesta = "No se encontró Api Key válida, verifique.";
                        }
                        else
                        {
                            string APIKey = tabEmpre[0].APIKey;
                            using (HttpClient client = new HttpClient())
                            {
                                URLApiRestClass objUrl = new URLApiRestClass();
                                string URL = await objUrl.GetURLApiRest() + "/api/MarcacionesAndroidPost";

                                byte[] bytesImagen = item.BinaryImagen;

                                using (var content = new MultipartFormDataContent())
                                {
                                    content.Add(new StringContent(APIKey), "APIKey");
                                    content.Add(new StringContent(item.CodCorp), "CodCorp");
                                    content.Add(new StringContent(item.CodEmpresa), "CodEmpresa");
                                    content.Add(new StringContent(item.CodSede), "CodSede");
                                    content.Add(new StringContent(item.CodSedeCCostoCliente), "CodSedeCCostoCliente");
                                    content.Add(new StringContent(item.CodEmpleado), "CodEmpleado");
                                    content.Add(new StringContent(item.FechaHoraMarcacion), "FechaHoraMarcacion");
                                    content.Add(new StringContent(item.IDMotivoHExtras.ToString()), "IDMotivoHExtras");
                                    content.Add(new StringContent(item.Dispositivo), "Dispositivo");
                                    content.Add(new StringContent(item.DispositivoUsuario), "DispositivoUsuario");
                                    content.Add(new StringContent(item.Latitud.ToString()), "Latitud");
                                    content.Add(new StringContent(item.Longitud.ToString()), "Longitud");
                                    content.Add(new StringContent(item.Obv), "Obv");
                                    content.Add(new StringContent(item.TipoMarcacion.ToString()), "TipoMarcacion");

                                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                    HttpResponseMessage response = client.PostAsync(URL, content).Result;

                                    if (response.IsSuccessStatusCode)
                                    {
                                        string contentMostrarMensaje = await response.Content.ReadAsStringAsync();
                                        var RestArray = JsonConvert.DeserializeObject<List<Droid.Models.MarcacionesStatus>>(contentMostrarMensaje);
                                        if (RestArray.Count == 0)
                                        {
                                            respuesta = respuesta + "Al guardar marcación en el servidor REST Net Core, devolvió una respuesta vacía, verificar.";
                                            await GuardarLogAsync(await MetodoActualAsync() + " Al guardar marcación en el servidor REST Net Core, devolvió una respuesta vacía, verificar.");
                                        }
                                        else
                                        {
                                            if (RestArray[0].Mensaje.Trim().Length != 0)
                                            {
                                                respuesta += RestArray[0].Mensaje.Trim();
                                                await GuardarLogAsync(await MetodoActualAsync() + " " + RestArray[0].Mensaje.Trim());
                                            }
                                            else
                                            {
                                                string AEMMensaje = await ActualizaEstadoMarcacionAsync(item.IdMarcacion);
                                                if (AEMMensaje.Trim().Length != 0)
                                                {
                                                    respuesta += AEMMensaje;
                                                    await GuardarLogAsync(await MetodoActualAsync() + " " + AEMMensaje);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        respuesta = respuesta + "Comunicación con servidor REST Net Core devolvió, " + response.StatusCode.ToString();
                                        await GuardarLogAsync(await MetodoActualAsync() + " " + respuesta);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exm)
            {
                await GuardarLogAsync(await MetodoActualAsync() + " " + exm.Message);
                respuesta = "MarcacionesSinFotoPost exception " + exm.Message;
            }
            return respuesta;
        }

        /// <summary>
        /// Marks one punch as processed through MarcacionesUpdateNoProcesados and returns an empty
        /// string when the call gives a non-zero result. A result of 0 returns a text naming the
        /// IdMarcacion. An exception is logged and its message is returned.
        /// </summary>
        public static async Task<string> ActualizaEstadoMarcacionAsync(int IdMarcacion)
        {
            string resultado = "";
            try
            {
                DatabaseOperations dataOp = new DatabaseOperations();
                int res = await dataOp.MarcacionesUpdateNoProcesados(IdMarcacion);
                if (res == 0)
                {
                    resultado = "No se pudo cambiar a estado procesado la marcación " + IdMarcacion.ToString();
                }
            }
            catch (Exception exup)
            {
                resultado = exup.Message;
                await GuardarLogAsync(await MetodoActualAsync() + " " + resultado);
            }
            return resultado;
        }

        // Registrar equipos
        public static async void PostDispositivos_v2()
        {
            // Registers this device with the server when there is internet and at least one
            // company row. It posts the first company's codes and API key, the Android ID, device
            // name, model, platform and OS version, fixed TipoDispositivo and Usuario values, the
            // local time and the app version. It is async void, so callers cannot await it;
            // respuesta only feeds the log entries written on failure.
            string respuesta = "";
            var URL = "";
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    DatabaseOperations databaseOperations = new DatabaseOperations();
                    List<TabEmpresas> tabEmpresas = new List<TabEmpresas>();
                    tabEmpresas = await databaseOperations.EmpresasSelect();
                    if (tabEmpresas != null)
                    {
                        if (tabEmpresas.Count > 0)
                        {
                            string CodCorp = tabEmpresas[0].CodCorp;
                            string CodEmpresa = tabEmpresas[0].CodEmpresa;

                            URLApiRestClass objUrl = new URLApiRestClass();
                            string URLApi = await objUrl.GetURLApiRest();
                            // An empty base URL ends the method, with nothing posted or logged.
                            if (URLApi.Trim().Length == 0)
                            {
                            }
                            else
                            {
                                URL = URLApi + "/api/PostDispositivos_v2";

                                List<TabEmpresas> tabEmp = new List<TabEmpresas>();
                                // The key is looked up again for the same codes through
                                // EmpresasSelectApiKey instead of being read from the row above.
                                // No match sets respuesta and returns without logging.
                                tabEmp = await databaseOperations.EmpresasSelectApiKey(CodCorp, CodEmpresa);
                                if (tabEmp.Count == 0)
                                {
                                    respuesta = "No se encontró Api Key válida, verifique.";
                                    return;
                                }
                                else
                                {
                                    string APIKey = tabEmp[0].APIKey;

                                    // The Android ID is read from Settings.Secure through the
                                    // application's ContentResolver, so no activity is needed to
                                    // obtain it.
                                    string DeviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                
                                    using (HttpClient client = new HttpClient())
                                    {
                                        using (var content = new MultipartFormDataContent())
                                        {
                                            content.Add(new StringContent(APIKey), "APIKey");
                                            content.Add(new StringContent(CodCorp), "CodCorp");
                                            content.Add(new StringContent(CodEmpresa), "CodEmpresa");
                                            content.Add(new StringContent(DeviceId), "IdDevice");
                                            content.Add(new StringContent("Móvil"), "TipoDispositivo");
                                            content.Add(new StringContent(DeviceInfo.Name), "NombreDispositivo");
                                            content.Add(new StringContent(DeviceInfo.Model), "ModeloDispositivo");
                                            content.Add(new StringContent(DeviceInfo.Platform.ToString()), "OSDispositivo");
                                            content.Add(new StringContent(DeviceInfo.VersionString), "OSVersion");
                                            content.Add(new StringContent("User"), "Usuario");
                                            content.Add(new StringContent(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")), "FechaReporte");
                                            content.Add(new StringContent(AppInfo.VersionString), "Version");

                                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                            HttpResponseMessage response = client.PostAsync(URL, content).Result;

                                            if (response.IsSuccessStatusCode)
                                            {
                                                string contentMostrarMensaje = await response.Content.ReadAsStringAsync();
                                                var RestArray = JsonConvert.DeserializeObject<List<Droid.Models.Mensajes>>(contentMostrarMensaje);
                                                // An empty reply array, or an empty first Mensaje,
                                                // counts as success and nothing is logged.
                                                if (RestArray.Count != 0)
                                                {
                                                    if (RestArray[0].Mensaje.Trim().Length != 0)
                                                    {
                                                        respuesta = RestArray[0].Mensaje;
                                                        await GuardarLogAsync("PostDispositivos_v2 REST Api devolvió " + respuesta);
                                                    }
                                                    else
                                                    {
                                                        respuesta = "";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                respuesta = "PostDispositivos_v2, Comunicación con servidor " + URL + " REST Net Core devolvió, " + response.StatusCode.ToString();
                                                await GuardarLogAsync(respuesta);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exm)
            {
                respuesta = "PostDispositivos_v2 exception " + exm.Message;
                await GuardarLogAsync(respuesta);
            }
        }

        /// <summary>
        /// Posts one log row as multipart form data to /api/PostLog, with the API key stored for
        /// CodCorp and CodEmpresa, the row's date and text, and DeviceInfo.Name. It returns a list
        /// with one entry. The entry's Mensaje is empty on acceptance, or holds the no-key text,
        /// the failed status, the exception text or the server's message. The URL is built before
        /// the try, so an exception from GetURLApiRest reaches the caller instead of that entry.
        /// </summary>
        public static async Task<List<Droid.Models.Mensajes>> PostLog(string CodCorp, string CodEmpresa, string FechaLog, string Mensaje)
        {
            List<Droid.Models.Mensajes> mensajeList = new List<Droid.Models.Mensajes>();
            string mensaje = "";
            DatabaseOperations databaseOperations = new DatabaseOperations();

            URLApiRestClass objUrl = new URLApiRestClass();
            var URL = await objUrl.GetURLApiRest() + "/api/PostLog";
            try
            {
                List<TabEmpresas> tabEmp = new List<TabEmpresas>();
                tabEmp = await databaseOperations.EmpresasSelectApiKey(CodCorp, CodEmpresa);
                if (tabEmp.Count == 0)
                {
                    mensaje = "No se encontró Api Key válida, verifique.";
                }
                else
                {
                    string APIKey = tabEmp[0].APIKey;

                    string DeviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    

                    using (HttpClient client = new HttpClient())
                    {
                        using (var content = new MultipartFormDataContent())
                        {
                            content.Add(new StringContent(APIKey), "APIKey");
                            content.Add(new StringContent(CodCorp), "CodCorp");
                            content.Add(new StringContent(CodEmpresa), "CodEmpresa");
                            content.Add(new StringContent(FechaLog), "FechaLog");
                            content.Add(new StringContent(DeviceInfo.Name), "Equipo");
                            content.Add(new StringContent(Mensaje), "Mensaje");

                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            // .Result blocks until the server answers; when called from
                            // EnviarLogAsync, this happens on the pool thread of its Task.Run.
                            HttpResponseMessage response = client.PostAsync(URL, content).Result;

                            if (response.IsSuccessStatusCode)
                            {
                                string contentMostrarMensaje = await response.Content.ReadAsStringAsync();
                                var RestArray = JsonConvert.DeserializeObject<List<Droid.Models.Mensajes>>(contentMostrarMensaje);
                                // An empty reply array counts as acceptance, the same as an entry
                                // with an empty Mensaje.
                                if (RestArray.Count != 0)
                                {
                                    mensaje = RestArray[0].Mensaje;
                                }
                                else
                                {
                                    mensaje = "";
                                }
                            }
                            else
                            {
                                mensaje = "PostDispositivos_v2, Comunicación con servidor " + URL + " REST Net Core devolvió, " + response.StatusCode.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exm)
            {
                mensaje = "PostDispositivos_v2 exception  " + URL + " " + exm.Message;
            }
            mensajeList.Add(new Droid.Models.Mensajes() { Mensaje = mensaje });
            return mensajeList;
        }

        // Service - SrConfiguracion
        public static async void SrConfiguracion()
        {
            // Refreshes configuration in the background with the first company's API key. It calls
            // ConfiguracionUpdate on each received row instead of inserting, so it changes rows
            // that a full synchronization created. Server error entries are logged and skipped,
            // and the loop goes on with the next entry. It is async void, so callers cannot await
            // it, and errors reach only the log.
            await Task.Run(async () =>
            {
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        List<TabEmpresas> lpEmpresa = await databaseOperations.EmpresasSelect();
                        // With no stored company there is no API key to use, so nothing is
                        // fetched.
                        if (lpEmpresa.Count > 0)
                        {
                            string APIKey = lpEmpresa[0].APIKey;
                            List<Droid.Models.Configuracion> retConfig = new List<Droid.Models.Configuracion>();
                            retConfig = await MelletiaLibREST.GetConfiguracion(APIKey);
                            if (retConfig.Count != 0)
                            {
                                foreach (var items in retConfig)
                                {
                                    if (items.Mensaje.Trim().Length != 0)
                                    {
                                        await GuardarLogAsync("SrConfiguracion REST GetConfiguracion devolvió " + items.Mensaje.Trim());
                                    }
                                    else
                                    {
                                        List<ConfiguracionDatos> itemsDatos = new List<ConfiguracionDatos>();
                                        itemsDatos = items.ConfiguracionDatos;
                                        foreach (var itemsMHE in itemsDatos)
                                        {
                                            TabConfiguracion tabConfiguracion = new TabConfiguracion();
                                            tabConfiguracion.CodCorp = itemsMHE.CodCorp;
                                            tabConfiguracion.CodEmpresa = itemsMHE.CodEmpresa;
                                            tabConfiguracion.MarcarConUbicacionGPS = Convert.ToBoolean(itemsMHE.MarcarConUbicacionGPS);
                                            tabConfiguracion.SeguimientoGPS = Convert.ToBoolean(itemsMHE.SeguimientoGPS);
                                            tabConfiguracion.PermitirRestablecer = Convert.ToBoolean(itemsMHE.PermitirRestablecer);
                                            tabConfiguracion.TiempoEntreMarcas = Convert.ToInt32(itemsMHE.TiempoEntreMarcas);
                                            tabConfiguracion.TiempoBusquedaUbicacion = Convert.ToInt32(itemsMHE.TiempoBusquedaUbicacion);
                                            tabConfiguracion.MarcarConFoto = itemsMHE.MarcarConFoto;
                                            
                                            await databaseOperations.ConfiguracionUpdate(tabConfiguracion);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync("SrConfiguracion exception " + exm.Message);
                }
            });
        }

        // Service - SrEmpleados
        public static async void SrEmpleados()
        {
            // Refreshes employees in the background through ClSynEmpleados, with the first
            // company's API key. The table is not emptied first, so known employees are updated
            // and new ones are inserted.
            await Task.Run(async () =>
            {
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        List<TabEmpresas> lpEmpresa = await databaseOperations.EmpresasSelect();
                        if (lpEmpresa.Count > 0)
                        {
                            string APIKey = lpEmpresa[0].APIKey;
                            string resultado = await ClSynEmpleados(APIKey);
                            // ClSynEmpleados has already logged each error it met, so this writes
                            // its combined text as one more log row.
                            if (resultado.Trim().Length != 0)
                            {
                                await GuardarLogAsync("SrEmpleados mensaje " + resultado);
                            }
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync("SrEmpleados exception " + exm.Message);
                }
                return;
            });
        }

        // Service - SrMotivoHExtrasListar
        public static async void SrMotivoHExtrasListar()
        {
            // Refreshes the MotivoHExtras table through ClSynMotivoHExtrasListar with the first
            // company's key. That method only inserts IDs not yet stored, so this adds new entries
            // and leaves stored ones unchanged.
            await Task.Run(async () =>
            {
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        List<TabEmpresas> lpEmpresa = await databaseOperations.EmpresasSelect();
                        if (lpEmpresa.Count > 0)
                        {
                            string APIKey = lpEmpresa[0].APIKey;
                            string resultado = await ClSynMotivoHExtrasListar(APIKey);
                            if (resultado.Trim().Length != 0)
                            {
                                await GuardarLogAsync("SrMotivoHExtrasListar mensaje " + resultado);
                            }
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync("SrMotivoHExtrasListar exception " + exm.Message);
                }
                return;
            });
        }

        // Service - SrSincronizarMarcaciones
        public static async void SrSincronizarMarcaciones()
        {
            // Posts unsent punches in the background: the rows with a photo first, then the rows
            // without, each awaited before the next starts. The company check only confirms that
            // some company is stored. Each row's API key is looked up by its own codes inside the
            // post methods, which also log their own failures.
            await Task.Run(async () =>
            {
                string resultado = "";
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        DatabaseOperations databaseOperations = new DatabaseOperations();
                        List<TabEmpresas> lpEmpresa = await databaseOperations.EmpresasSelect();
                        if (lpEmpresa.Count != 0)
                        {
                            string result = await MelletiaLibREST.MarcacionesConFotoPost(0);
                            resultado = resultado + result;
                            result = await MelletiaLibREST.MarcacionesSinFotoPost(0);
                            resultado = resultado + result;
                        }
                    }
                }
                catch (Exception exm)
                {
                    await GuardarLogAsync("SrSincronizarMarcaciones exception " + exm.Message);
                }
                return;
            });
        }
    }
}
