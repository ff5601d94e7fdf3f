using System;
using System.Threading;
using Android.App;
using Android.Content;
using AsistenciaXF;

namespace Asistencia
{
    /// <summary>
    /// Background service started by MainActivity once the database exists: refreshes the
    /// configuration, employees and overtime reasons, uploads pending marks and sends pending log
    /// rows, on start and then on a timer.
    /// </summary>
    [Service]
    public class sTareas : Service
    {
        static readonly TimeSpan Intervalo = TimeSpan.FromMinutes(5);
        Timer timer;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (timer == null)
                timer = new Timer(_ => EjecutarTareas(), null, TimeSpan.Zero, Intervalo);
            return StartCommandResult.Sticky;
        }

        static void EjecutarTareas()
        {
            MelletiaLibREST.SrConfiguracion();
            MelletiaLibREST.SrEmpleados();
            MelletiaLibREST.SrMotivoHExtrasListar();
            MelletiaLibREST.SrSincronizarMarcaciones();
            MelletiaLibREST.EnviarLogAsync();
        }
    }
}
