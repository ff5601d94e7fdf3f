/*
 * Pairs an employee name with a mark timestamp string.
 */
namespace AsistenciaXF.Models
{
    public class ListaMarcaciones
    {
        public string NombreEmpleado { get; set; }
        public string FechaHoraMarcacion { get; set; }
    }
}
