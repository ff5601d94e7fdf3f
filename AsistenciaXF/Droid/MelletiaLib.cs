/*
 * Static helpers around DatabaseOperations for attendance marks and their settings. CrearBD seeds
 * default rows. ClInsertarMarcaciones stores a mark locally and, when the device reports internet
 * access, calls a MelletiaLibREST post. The getters read the first TabConfiguracion row, and
 * GetUltimaMarcacion feeds TiempoEntreMarcas to get the minutes since an employee's last mark.
 * Each method catches its own exceptions and returns a neutral value or a message; all except
 * CrearBD also log through MelletiaLibREST.GuardarLogAsync.
 */
using AsistenciaXF.Class;
using AsistenciaXF.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AsistenciaXF.Droid
{
    class MelletiaLib
    {
        /// <summary>
        /// Static, so one value is shared by all code in the process; it starts as an empty string.
        /// </summary>
        public static string NomEmpresa = "";

        /// <summary>
        /// Seeds each default row only when its table is empty, so repeated calls add no duplicates
        /// and keep later edits. Returns "" on success or the exception message; a failure in the
        /// first seed skips the second.
        /// </summary>
        public static async Task<string> CrearBD()
        {
            string resultado = "";
            try
            {
                var database = await DatabaseOperations.Instance;
                if ((await database.URLApiRestSelect()).Count == 0)
                    await database.URLApiRestInsert(new TabURLApiRest { url = "https://rrhh.example" });
                // First-run defaults are photo rotation 270 and camera rotation 0.
                if ((await database.ConfiguracionLocalSelect()).Count == 0)
                    await database.ConfiguracionLocalInsert(new TabConfiguracionLocal { FotoRotacion = 270, CamaraRotacion = 0 });
            }
            catch (Exception ex)
            {
                resultado = ex.Message;
            }
            return resultado;
        }

        /// <summary>
        /// Stores one mark with Procesado 0, then tries to send at once. Returns "" when the mark
        /// is stored but the device is offline, the concatenated REST replies when online, a fixed
        /// Spanish message when the insert returns 0, or the prefixed exception text, which is also
        /// logged.
        /// </summary>
        public static async Task<string> ClInsertarMarcaciones(int TipoRegistro, string CodCorp, string CodEmpresa, string CodSede, string CodSedeCCostoCliente, string CodEmpleado, string FechaHoraMarcacion, int IDMotivoHExtras, string Dispositivo, string DispositivoUsuario, double Latitud, double Longitud, string NombreImagen, byte[] BinaryImagen, string Extension, string ContentType, string Obv, int TipoMarcacion)
        {
            string resultado = "";
            try
            {
                var db = new DatabaseOperations();
                TabMarcaciones r = new TabMarcaciones
                {
                    CodCorp = CodCorp,
                    CodEmpresa = CodEmpresa,
                    CodSede = CodSede,
                    CodSedeCCostoCliente = CodSedeCCostoCliente,
                    CodEmpleado = CodEmpleado,
                    FechaHoraMarcacion = FechaHoraMarcacion,
                    IDMotivoHExtras = IDMotivoHExtras,
                    Dispositivo = Dispositivo,
                    DispositivoUsuario = DispositivoUsuario,
                    Latitud = Latitud,
                    Longitud = Longitud,
                    NombreImagen = NombreImagen,
                    BinaryImagen = BinaryImagen,
                    Extension = Extension,
                    ContentType = ContentType,
                    Obv = Obv,
                    Procesado = 0,
                    TipoMarcacion = TipoMarcacion
                };
                if (await db.MarcacionesInsert(r) != 0)
                {
                    // Without internet, the mark stays only in the local table and the method
                    // returns an empty string.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // TipoRegistro 0 selects the post without photo; any other value,
                        // negatives included, selects the photo post.
                        if (TipoRegistro == 0)
                            resultado += await MelletiaLibREST.MarcacionesSinFotoPost(0);
                        else
                            resultado += await MelletiaLibREST.MarcacionesConFotoPost(0);
                    }
                }
                else
                    resultado = "No se pudo guardar esta marcación, por favor verifique";
            }
            catch (Exception ex)
            {
                resultado = "ClInsertarMarcaciones exception " + ex.Message;
                await MelletiaLibREST.GuardarLogAsync(resultado);
            }
            return resultado;
        }
        /// <summary>
        /// Returns false when the configuration table has no rows or the read throws.
        /// </summary>
        public static async Task<bool> GetMarcarConUbicacionGPS()
        {
            bool MarcarConUbicacionGPS = false;
            try
            {
                var db = new DatabaseOperations();
                var r = await db.ConfiguracionSelect();
                if (r.Count > 0)
                    MarcarConUbicacionGPS = r[0].MarcarConUbicacionGPS;
            }
            catch (Exception ex)
            {
                await MelletiaLibREST.GuardarLogAsync("GetMarcarConUbicacionGPS exception " + ex.Message);
            }
            return MarcarConUbicacionGPS;
        }
        /// <summary>
        /// Same first-row pattern for MarcarConFoto, defaulting to false.
        /// </summary>
        public static async Task<bool> GetMarcarConFoto()
        {
            bool MarcarConFoto = false;
            try
            {
                var db = new DatabaseOperations();
                var Conf = await db.ConfiguracionSelect();
                if (Conf.Count > 0)
                    MarcarConFoto = Conf[0].MarcarConFoto;
            }
            catch (Exception ex)
            {
                await MelletiaLibREST.GuardarLogAsync("GetMarcarConFoto exception " + ex.Message);
            }
            return MarcarConFoto;
        }
        /// <summary>
        /// Returns the first row's FechaHoraMarcacion from MarcacionesSelectYaMarco when it is
        /// non-blank, else "". An empty result makes TiempoEntreMarcas return 0.
        /// </summary>
        public static async Task<string> GetUltimaMarcacion(string CodEmpleado, string FechaMarcacion)
        {
            string FechaHoraMarcacion = "";
            try
            {
                var db = new DatabaseOperations();
                var r = await db.MarcacionesSelectYaMarco(CodEmpleado, FechaMarcacion);
                if (r != null && r.Count > 0)
                {
                    if (r[0].FechaHoraMarcacion != null && r[0].FechaHoraMarcacion.Trim().Length > 0)
                        FechaHoraMarcacion = r[0].FechaHoraMarcacion;
                }
            }
            catch (Exception ex)
            {
                await MelletiaLibREST.GuardarLogAsync("GetUltimaMarcacion exception " + ex.Message);
            }
            return FechaHoraMarcacion;
        }
        /// <summary>
        /// Returns minutes from FechaMarcada to now, parsed by Convert.ToDateTime under the current
        /// culture. A mark at 08:00 checked at 08:15 gives 15.0, and a future time gives a negative
        /// value. Blank input returns 0. Null or unparseable input throws inside the try, is
        /// logged, and also returns 0.
        /// </summary>
        public static async Task<double> TiempoEntreMarcas(string FechaMarcada)
        {
            double resultado = 0;
            try
            {
                if (FechaMarcada.Trim().Length > 0)
                {
                    var d1 = Convert.ToDateTime(FechaMarcada);
                    TimeSpan ts = DateTime.Now - d1;
                    resultado = ts.TotalMinutes;
                }
            }
            catch (Exception ex)
            {
                await MelletiaLibREST.GuardarLogAsync("TiempoEntreMarcas exception " + ex.Message);
            }
            return resultado;
        }
        /// <summary>
        /// Returns 0 when there is no configuration row or the read fails.
        /// </summary>
        public static async Task<int> GetTiempoEntreMarcas()
        {
            var TiempoEntreMarcas = 0;
            try
            {
                var db = new DatabaseOperations();
                var r = await db.ConfiguracionSelect();
                if (r.Count > 0)
                    TiempoEntreMarcas = r[0].TiempoEntreMarcas;
            }
            catch (Exception ex)
            {
                await MelletiaLibREST.GuardarLogAsync("GetTiempoEntreMarcas exception " + ex.Message);
            }
            return TiempoEntreMarcas;
        }
    }
}
