/*
 * Lazily builds a trace switch for the app and writes error messages through
 * System.Diagnostics.Trace. The listeners are replaced by a single console-error writer only on
 * the first read of Loggeador. Errors logged before that read go to whatever listeners Trace
 * already had.
 */
using System.Diagnostics;

namespace RalraVan.Cobranzas.Services
{
    class Logs
    {
        public static TraceLevel NivelLog { get => nivelLog; set => nivelLog = value; }
        public static TraceSwitch Loggeador {
            get
            {
                if (loggeador == null)
                {
                    InicializarLogs();
                }
                return loggeador;
            }
        }

        private static TraceSwitch loggeador = null;

        /// <summary>
        /// This value is read only when the switch is first built, so setting NivelLog afterwards
        /// leaves an existing switch's level unchanged.
        /// </summary>
        private static TraceLevel nivelLog = TraceLevel.Error;


        /// <summary>
        /// Clearing the listeners first leaves only the text writer on the error output, so trace
        /// output goes nowhere else.
        /// </summary>
        private static void InicializarLogs()
        {
            loggeador = new TraceSwitch("Cobranzas", "Logs para la aplicacion de Cobranzas de Contoso.", nivelLog.ToString());
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new TextWriterTraceListener(System.Console.Error));
        }

        public static void LoggearError(string mensaje)
        {
            Trace.TraceError(mensaje);
        }

        public static void LoggearWarning(string mensaje)
        {
        }
    }
}
