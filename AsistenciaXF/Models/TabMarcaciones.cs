/*
 * One attendance mark per row. SQLite assigns IdMarcacion on insert, and ClInsertarMarcaciones
 * writes new rows with Procesado 0. FechaHoraMarcacion is text that TiempoEntreMarcas parses with
 * Convert.ToDateTime, so its format must suit the device culture. Obv defaults to "" rather than
 * null, and BinaryImagen keeps image bytes in the row.
 */
namespace AsistenciaXF.Models
{
    public class TabMarcaciones
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        public string CodSedeCCostoCliente { get; set; }
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IdMarcacion { get; set; }
        public string CodEmpleado { get; set; }
        public string FechaHoraMarcacion { get; set; }
        public bool EstadoMarcacion { get; set; }
        public int IDMotivoHExtras { get; set; }
        public string Dispositivo { get; set; }
        public string DispositivoUsuario { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public int Procesado { get; set; }
        public string NombreImagen { get; set; }
        public byte[] BinaryImagen { get; set; }
        public string Extension { get; set; }
        public string ContentType { get; set; }
        public string Obv { get; set; } = "";
        public int TipoMarcacion { get; set; }
    }
}
