/*
 * Plain property classes with no behavior. The container types DatosCorporacion, Empleados,
 * MotivoHExtras and Configuracion pair a Mensaje string with lists of detail rows. The
 * single-value types carry a Mensaje beside one or two fields. The detail types line up with the
 * local Tab tables through their Cod keys, though some field types differ. ModelMelletia has no
 * members.
 */
using System.Collections.Generic;

namespace AsistenciaXF.Droid.Models
{
    class ModelMelletia
    {
    }

    public class Mensajes
    {
        public string Mensaje { get; set; }
    }

    /// <summary>
    /// Each row repeats its parent codes (CodCorp, CodEmpresa, CodSede) instead of nesting under
    /// its parent.
    /// </summary>
    public class DatosCorporacion
    {
        public string Mensaje { get; set; }
        /// <summary>
        /// The list properties have no initializer, so they stay null until assigned.
        /// </summary>
        public List<EmpresasDatos> Empresas { get; set; }
        public List<CorporacionesDatos> Corporaciones { get; set; }
        public List<SedesDatos> Sedes { get; set; }
        public List<SedeCCostosDatos> SedeCCostos { get; set; }
    }

    public class EmpresasDatos
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string NomEmpresa { get; set; }
    }

    public class CorporacionesDatos
    {
        public string CodCorp { get; set; }
        public string NombCorp { get; set; }
    }

    public class SedesDatos
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        public string NomSede { get; set; }
    }

    public class SedeCCostosDatos
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        public string CodSedeCCostoCliente { get; set; }
        public string DescripcionCCosto { get; set; }
    }

    public class Empleados
    {
        public string Mensaje { get; set; }
        public List<EmpleadosDetalles> EmpleadosDetalles { get; set; }
    }

    /// <summary>
    /// Carries first and last names separately, unlike TabEmpleados, which holds a single
    /// NombreEmpleado. It also holds IDHorario and CantidadHoras, which that table lacks.
    /// </summary>
    public class EmpleadosDetalles
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string CodSede { get; set; }
        public string CodSedeCCostoCliente { get; set; }
        public string CodEmpleado { get; set; }
        public string Nombres { get; set; }
        public string Apellidos { get; set; }
        public string CodTarjeta { get; set; }
        public short IDHorario { get; set; }
        public double CantidadHoras { get; set; }
        public bool DescansaDomingo { get; set; }
        public bool DeComfianza { get; set; }
        public bool EstadoEmpleado { get; set; }
        public string Email { get; set; }
        public bool MarcarConUbicacionGPS { get; set; }
        public bool SeguimientoGPS { get; set; }
        public bool PermitirRestablecer { get; set; }
        public bool MarcarConFoto { get; set; }
    }

    public class MotivoHExtras
    {
        public string Mensaje { get; set; }
        public List<MotivoHExtrasLista> MotivoHExtrasLista { get; set; }
    }

    public class MotivoHExtrasLista
    {
        public int IDMotivoHExtras { get; set; }
        public string DescripcionMotivoHExtras { get; set; }
    }

    public class Configuracion
    {
        public string Mensaje { get; set; }
        public List<ConfiguracionDatos> ConfiguracionDatos { get; set; }
    }

    /// <summary>
    /// MarcarConUbicacionGPS, SeguimientoGPS, PermitirRestablecer, TiempoEntreMarcas and
    /// TiempoBusquedaUbicacion are strings here, while TabConfiguracion stores them as bool and
    /// int; only MarcarConFoto is already a bool.
    /// </summary>
    public class ConfiguracionDatos
    {
        public string CodCorp { get; set; }
        public string CodEmpresa { get; set; }
        public string MarcarConUbicacionGPS { get; set; }
        public string SeguimientoGPS { get; set; }
        public string PermitirRestablecer { get; set; }
        public string TiempoEntreMarcas { get; set; }
        public string TiempoBusquedaUbicacion { get; set; }
        public bool MarcarConFoto { get; set; }
    }

    public class APIKeyDatos
    {
        public string Mensaje { get; set; }
        public string APIKey { get; set; }
    }

    /// <summary>
    /// Has the same two properties as SyncMarcacionesMensajeM.
    /// </summary>
    public class MarcacionesStatus
    {
        public string Mensaje { get; set; }
        public bool EstadoEmpleado { get; set; }
    }

    public class SyncMarcacionesMensajeM
    {
        public string Mensaje { get; set; }
        public bool EstadoEmpleado { get; set; }
    }

    public class CodEmpresaDatos
    {
        public string Mensaje { get; set; }
        public string CodEmpresa { get; set; }
    }

    public class NomEmpresaDatos
    {
        public string Mensaje { get; set; }
        public string NomEmpresa { get; set; }
    }

    /// <summary>
    /// Holds only an employee code and names, with no company or parent codes.
    /// </summary>
    public class ListaEmpleadosFija
    {
        public string CodEmpleado { get; set; }
        public string Nombres { get; set; }
    }
}
