using SQLite;
using System;

namespace AsistenciaXF
{
    public static class Constants
    {
        /// <summary>
        /// The file name is combined with the app's local data folder below.
        /// </summary>
        public const string DatabaseFilename = "dbCAsistencia.db3";
        public const SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite | // open the database in read/write mode
            SQLiteOpenFlags.Create | // create the database if it doesn't exist
            SQLiteOpenFlags.SharedCache; // enable multi-threaded database access
        public static string DatabasePath
        {
            get
            {
                // On mobile platforms this folder is private to the app and kept across restarts.
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return System.IO.Path.Combine(basePath, DatabaseFilename);
            }
        }
    }
}
