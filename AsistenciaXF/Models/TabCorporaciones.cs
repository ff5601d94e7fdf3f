/*
 * Rows keyed by CodCorp, each also holding a UsuarioLogin, the key column of TabUsuarios.
 */
namespace AsistenciaXF.Models
{
    public class TabCorporaciones
    {
        [SQLite.PrimaryKey]
        public string CodCorp { get; set; }
        public string NombCorp { get; set; }
        public string CodPais { get; set; }
        public bool EstadoCorp { get; set; }
        public string UsuarioLogin { get; set; }
    }
}
