/*
 * Declares an empty internal class with no members or behavior.
 */
namespace AsistenciaXF.Class
{
    class SettingModel
    {
    }
}
