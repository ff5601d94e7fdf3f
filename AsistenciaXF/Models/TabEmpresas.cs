/*
 * Company rows keyed by CodEmpresa, holding licensing, activation and contact values and the
 * NomEmpresa that NomEmpresaDatos also carries. LogoEmpresa is a Guid, not image data.
 */
using System;

namespace AsistenciaXF.Models
{
    public class TabEmpresas
    {
        public string CodCorp { get; set; }
        [SQLite.PrimaryKey]
        public string CodEmpresa { get; set; }
        public string NomEmpresa { get; set; }
        public int TipoLicencia { get; set; }
        public int MaxWS { get; set; }
        public string APIKey { get; set; }
        public string TelefonoEmpresa { get; set; }
        public string MailEmpresa { get; set; }
        public string IDActivacion { get; set; }
        public int maxReceivedMessageSize { get; set; }
        public bool Activado { get; set; }
        public Guid LogoEmpresa { get; set; }
        public bool EstadoEmpresa { get; set; }
        public string Obv { get; set; }
    }
}
