/*
 * Log rows with an auto-assigned IDLog; FechaLog defaults to the creation time as a
 * culture-formatted string.
 */
using System;

namespace AsistenciaXF.Models
{
    public class TabLog
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDLog { get; set; }
        public string FechaLog { get; set; } = DateTime.Now.ToString();
        public string Mensaje { get; set; }
        public int Procesado { get; set; }
    }
}
