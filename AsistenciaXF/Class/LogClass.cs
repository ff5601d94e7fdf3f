/*
 * Writes one message to the local log table on a thread-pool task and stamps it with the current
 * time as a culture-formatted string. It returns an empty string on success and the exception
 * message on failure, so callers check the text rather than catch an exception.
 */
using AsistenciaXF.Models;
using System;
using System.Threading.Tasks;

namespace AsistenciaXF.Class
{
    public static class LogClass
    {
        public static async Task<string> GuardarLogAsync(string Mensaje)
        {
            return await Task.Run(async () =>
            {
                string resultado = "";
                try
                {
                    var db = new DatabaseOperations();
                    TabLog LogReg = new TabLog
                    {
                        FechaLog = DateTime.Now.ToString(),
                        Mensaje = Mensaje
                    };
                    await db.LogInsert(LogReg);
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }
                return resultado;
            });
        }
    }
}
