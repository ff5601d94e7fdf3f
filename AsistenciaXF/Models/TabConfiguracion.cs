namespace AsistenciaXF.Models
{
    /// <summary>
    /// Company settings keyed by CodEmpresa; the MelletiaLib getters read only the first row.
    /// </summary>
    public class TabConfiguracion
    {
        public string CodCorp { get; set; }
        [SQLite.PrimaryKey]
        public string CodEmpresa { get; set; }
        public bool MarcarConUbicacionGPS { get; set; }
        public bool SeguimientoGPS { get; set; }
        public bool PermitirRestablecer { get; set; }
        /// <summary>
        /// In minutes, since MelletiaLib compares it with TiempoEntreMarcas' TotalMinutes.
        /// </summary>
        public int TiempoEntreMarcas { get; set; }
        public int TiempoBusquedaUbicacion { get; set; }
        public bool MarcarConFoto { get; set; }
    }
}
