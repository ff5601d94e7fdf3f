/*
 * User rows keyed by UsuarioLogin, the column that TabCorporaciones also carries. Names are stored
 * both split into UsuarioNombres and UsuarioApellidos and combined in UsuarioNombreCompleto, and
 * nothing in the class keeps them in step.
 */
namespace AsistenciaXF.Models
{
    public class TabUsuarios
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        [SQLite.PrimaryKey]
        public string UsuarioLogin { get; set; }
        public string UsuarioNombres { get; set; }
        public string UsuarioApellidos { get; set; }
        public string UsuarioNombreCompleto { get; set; }
        public string UsuarioPwd { get; set; }
        public string usuarioEMail { get; set; }
        public bool UsuarioEstado { get; set; }
        public string UsuarioMovil { get; set; }
        public string UsuarioTelefonoFijo { get; set; }
    }
}
