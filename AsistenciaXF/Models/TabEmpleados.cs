/*
 * Employee rows keyed by CodEmpleado alone, so one code cannot appear twice even under different
 * companies. The GPS, photo and reset flags repeat per employee the flags that TabConfiguracion
 * holds per company.
 */
namespace AsistenciaXF.Models
{
    public class TabEmpleados
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        public string CodSedeCCostoCliente { get; set; }
        [SQLite.PrimaryKey]
        public string CodEmpleado { get; set; }
        public string NombreEmpleado { get; set; }
        public string CodTarjeta { get; set; }
        public bool PropietarioMovil { get; set; }
        public bool EstadoEmpleado { get; set; }
        public bool MarcarConUbicacionGPS { get; set; }
        public bool SeguimientoGPS { get; set; }
        public bool PermitirRestablecer { get; set; }
        public bool MarcarConFoto { get; set; }
    }
}
