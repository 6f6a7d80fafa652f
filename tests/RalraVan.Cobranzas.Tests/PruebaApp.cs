using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Plataforma;
using RalraVan.Cobranzas.Consola;
using RalraVan.Cobranzas.Controller;
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Services.Sqlite;
using RalraVan.Cobranzas.Services.Sync;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalraVan.Cobranzas.Tests
{
    /// <summary>
    /// Each test starts the stand-in server on 127.0.0.1 and the app as consola does, on a database
    /// and settings of its own, and drives it with the console's commands.
    /// </summary>
    public abstract class PruebaApp : IDisposable
    {
        static PruebaApp()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "cobranzas-tests-" + Environment.ProcessId));
            // DependencyService looks for consola's [assembly: Dependency] services among the loaded assemblies.
            _ = typeof(Program).Assembly;
        }

        readonly SynchronizationContext contextoOriginal = SynchronizationContext.Current;
        readonly WebApplication servidor;
        protected readonly string url;
        protected Sesion sesion;

        protected PruebaApp()
        {
            servidor = Servidor.Program.Crear(new[] { "--urls", "http://127.0.0.1:0" });
            servidor.StartAsync().GetAwaiter().GetResult();
            url = servidor.Urls.First() + "/webmovil/api/";
        }

        private protected static SqliteService Datos => SqliteService.DataService;

        /// <summary>
        /// Empties the database, loads the server's sample data as Actualizar Datos does, and
        /// starts the app; returns the first screen.
        /// </summary>
        protected string Iniciar(bool conDatos = true)
        {
            Plataforma.Plataforma.Iniciar();
            Datos.ReiniciarBaseDesdeCero();
            if (conDatos)
            {
                Download.InsertarClientesDesdeJson(Leer("Clientes"));
                Download.InsertarRutasClienteDesdeJson(Leer("RutasClientes"));
                Download.InsertarCuentasCorrientesDesdeJson(Leer("CuentasCorrientes"));
            }
            MenuAplicacion.Menu.RegenerarMenu();
            return Reiniciar();
        }

        /// <summary>
        /// Starts the program again on the same files.
        /// </summary>
        protected string Reiniciar()
        {
            sesion = new Sesion(Program.Iniciar(new[] { url }));
            return sesion.Pantalla();
        }

        static string Leer(string nombre) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos", nombre + ".json"));

        /// <summary>
        /// Runs the commands in order and returns the last screen.
        /// </summary>
        protected string Ejecutar(params string[] comandos)
        {
            string pantalla = null;
            foreach (var comando in comandos)
                pantalla = sesion.Ejecutar(comando);
            return pantalla;
        }

        /// <summary>
        /// A collection of the client's first unpaid instalment, stored as Cerrar Cobranza does.
        /// </summary>
        protected static Cobranza Cobrar(int idCliente, decimal parcial = 0)
        {
            var cliente = Datos.GetCliente(idCliente);
            var cuota = Datos.GetCuentaCorrientesSinPagar(cliente).First();
            cuota.CobradoCuota = parcial;
            Datos.RegistrarPagoCtaCte(cuota, cliente, "");
            return Datos.GetCobranzas().Last();
        }

        public void Dispose()
        {
            if (sesion != null)
            {
                Config.ConfigApp.OrdenarClientes = Config.OrdenClientesPorDefecto;
                Config.ConfigApp.OrdenarComprobantes = Config.OrdenComprobantesPorDefecto;
                Config.ConfigApp.MinutosEntreEjecucionesSubidas = Config.DefaultMinutosEntreEjecucionesSubidas;
                Config.GuardarConfiguracion();
            }
            servidor.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)servidor).Dispose();
            SynchronizationContext.SetSynchronizationContext(contextoOriginal);
        }
    }
}
