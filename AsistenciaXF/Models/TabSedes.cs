/*
 * Rows keyed by CodSede alone, so a code cannot repeat under another company. Each row keeps its
 * own ApiKeyRUC values; the registration date is stored as a string and the evaluation fields as
 * integers.
 */
namespace AsistenciaXF.Models
{
    public class TabSedes
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        [SQLite.PrimaryKey]
        public string CodSede { get; set; }
        public string NomSede { get; set; }
        public string ApiKeyRUC { get; set; }
        public bool ApiKeyEstado { get; set; }
        public int ApiKeyRUCSeguro { get; set; }
        public int ApiKeyRUCEvaluacion { get; set; }
        public string ApiKeyRUCFechaRegistro { get; set; }
        public int ApiKeyRUCDiasEvaluacion { get; set; }
        public bool EstadoSede { get; set; }
    }
}
