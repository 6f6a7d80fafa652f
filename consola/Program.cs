using System;
using RalraVan.Cobranzas.Controller;

namespace RalraVan.Cobranzas.Consola
{
    /// <summary>
    /// Does what the phone's platform project does, on the stand-in platform: init, the services
    /// registered with [assembly: Dependency], and new App(). The first argument is the server URL.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Plataforma.Plataforma.Ejecutar(Iniciar(args), Console.In, Console.Out);
        }

        public static App Iniciar(string[] args)
        {
            Plataforma.Plataforma.Iniciar();
            var app = new App();
            if (args.Length > 0)
            {
                Config.ConfigApp.URLServer = args[0];
                Config.GuardarConfiguracion();
            }
            return app;
        }
    }
}
