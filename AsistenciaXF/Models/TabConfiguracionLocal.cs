/*
 * Holds rotation values, which CrearBD seeds as 270 and 0.
 */
namespace AsistenciaXF.Models
{
    public class TabConfiguracionLocal
    {
        public int FotoRotacion { get; set; }
        public int CamaraRotacion { get; set; }
    }
}
