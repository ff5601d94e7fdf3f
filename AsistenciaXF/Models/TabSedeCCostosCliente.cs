/*
 * Rows keyed by CodSedeCCostoCliente alone, each carrying its CodCorp, CodEmpresa and CodSede
 * parents plus a description and a state flag.
 */
namespace AsistenciaXF.Models
{
    public class TabSedeCCostosCliente
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        [SQLite.PrimaryKey]
        public string CodSedeCCostoCliente { get; set; }
        public string DescripcionCCosto { get; set; }
        public bool EstadoCCosto { get; set; }
    }
}
