/*
 * The url is the key, so each address is stored once.
 */
namespace AsistenciaXF.Models
{
    public class TabURLApiRest
    {
        [SQLite.PrimaryKey]
        public string url { get; set; }
    }
}
