/*
 * Rows keyed by IDMotivoHExtras, the same key TabMarcaciones stores for each mark.
 */
namespace AsistenciaXF.Models
{
    public class TabMotivoHExtras
    {
        [SQLite.PrimaryKey]
        public int IDMotivoHExtras { get; set; }
        public string DescripcionMotivoHExtras { get; set; }
        public bool EstadoMotivoHExtras { get; set; }
    }
}
