/*
 * Location samples with an auto-assigned IDUbicacion. Coordinates, altitude and speed are strings
 * here, unlike the double Latitud and Longitud of TabMarcaciones. Procesado is a bool rather than
 * the int that TabMarcaciones and TabLog use.
 */
namespace AsistenciaXF.Models
{
    public class TabUbicacion
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDUbicacion { get; set; }
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        public string CodSedeCCostoCliente { get; set; }
        public string CodEmpleado { get; set; }
        public string FechaUbicacion { get; set; }
        public string Latitud { get; set; }
        public string Longitud { get; set; }
        public string Altitud { get; set; }
        public string Velocidad { get; set; }
        public bool Procesado { get; set; }
        public int MtsAccuracy { get; set; }
    }
}
