/*
 * Runs the sync screen and the automatic upload end to end: each test seeds data through the base
 * class, drives the console with menu and button commands, and then checks both the screen text
 * and the database. Collections are made with Cobrar, bypassing the collection screens. Pointing
 * Config.ConfigApp.URLServer at a path the server lacks is how a server failure is produced.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalraVan.Cobranzas.Controller;
using Xunit;

namespace RalraVan.Cobranzas.Tests
{
    /// <summary>
    /// Sincronización and the automatic upload against the stand-in server on 127.0.0.1.
    /// </summary>
    public class SincronizacionTests : PruebaApp
    {
        [Fact]
        public void Enviar_cobranzas_las_pasa_al_historial()
        {
            Iniciar();
            Cobrar(1, 300.5m);
            var sincronizacion = Ejecutar("menu 17");
            // The device ID shown must match /etc/machine-id, so this test needs that file to
            // exist or File.ReadAllText throws.
            Assert.Contains("ID de Dispositivo: " + File.ReadAllText("/etc/machine-id").Trim(), sincronizacion);
            Assert.Contains("** Información: Se enviaron 1 registros.", Ejecutar("tocar Enviar Cobranzas"));
            Assert.Empty(Datos.GetCobranzas());
            // The leading "si" answers the open message before the button is touched again; with
            // nothing left to send, the app reports it instead of uploading.
            Assert.Contains("** Mensaje: No existen Cobranzas pendientes para enviar al servidor.", Ejecutar("si", "tocar Enviar Cobranzas"));

            // The history row shows the 300.50 paid against the instalment's 1550.00.
            Assert.Contains("1. FC B - Nº5001 / 1 - Importe: $300.50 | $ 1550.00\nTotal", Ejecutar("si", "menu 16", "fila 1"));
            Ejecutar("atras", "menu 17", "tocar Actualizar Datos", "si");
            // After a fresh download the server's balance reflects the sent payment: 1550 - 300.5
            // = 1249.5.
            Assert.Equal(1249.5m, Datos.GetCuentaCorrientesSinPagar(Datos.GetCliente(1)).First().SaldoCuota);
        }

        [Fact]
        public void Actualizar_datos_descarga_y_rehace_el_menu()
        {
            Iniciar(conDatos: false);
            // Without data the menu holds only the fixed entries, so entry 2 is Sincronización.
            Assert.Contains("** Acción: Se descargaron 106 registros.", Ejecutar("menu 2", "tocar Actualizar Datos"));
            var menu = Ejecutar("si", "menu");
            Assert.Contains("1. Ruta Centro\n", menu);
            // After the download the routes come first and Configuración is the 18th entry.
            Assert.Contains("18. Configuración\n", menu);
            Assert.Equal(18, Datos.GetClientes().Count());
        }

        [Fact]
        public void Actualizar_datos_rechazado_con_cobranzas_sin_enviar_o_error_del_servidor()
        {
            Iniciar();
            Cobrar(1);
            Assert.Contains("** Error: Existen cobranzas no enviadas.", Ejecutar("menu 17", "tocar Actualizar Datos"));
            // The pending collection is removed so that the second attempt gets past the local
            // check and reaches the server.
            Datos.EliminarCobranza(Datos.GetCobranzas().Single());

            Config.ConfigApp.URLServer = url + "noexiste/";
            Assert.Contains("** Acción: Error actualizando la base de datos -> Error descargando clientes -> Not Found(Cod: NotFound)", Ejecutar("si", "tocar Actualizar Datos"));
            // The failed update leaves the 18 sample clients in place.
            Assert.Equal(18, Datos.GetClientes().Count());
        }

        [Fact]
        public void Limpiar_rutas_pide_una_confirmacion()
        {
            Iniciar();
            Assert.Contains("** Confirmar: ¿Está seguro que desea eliminar toda información", Ejecutar("menu 17", "tocar Limpiar Rutas"));
            Assert.Contains("** Acción: Se han eliminado todos los registros", Ejecutar("si"));
            // With the routes gone, only the three fixed entries remain.
            Assert.EndsWith("==== Clientes ====\n1. Resumen Cobranzas\n2. Sincronización\n3. Configuración\n", Ejecutar("si", "menu"));
            Assert.Empty(Datos.GetClientes());
        }

        [Fact]
        public void Limpiar_rutas_con_cobranzas_sin_enviar_pide_dos_confirmaciones()
        {
            Iniciar();
            Cobrar(1);
            Assert.Contains("** Confirmar: Existen cobranzas que no fueron enviadas al servidor.", Ejecutar("menu 17", "tocar Limpiar Rutas", "si"));
            Assert.Contains("** Cancelado: Se canceló la operación por el usuario.", Ejecutar("no"));
            Assert.Single(Datos.GetCobranzas());
            // "si" clears the cancel message, then both confirmations are answered.
            Assert.Contains("** Acción: Se han eliminado todos los registros", Ejecutar("si", "tocar Limpiar Rutas", "si", "si"));
            Assert.Empty(Datos.GetCobranzas());
        }

        [Fact]
        public void Envio_automatico_sube_las_pendientes_y_registra_los_fallos()
        {
            Iniciar();
            Cobrar(1);
            // Runs the automatic upload at once instead of waiting for the timer.
            sesion.DispararTemporizadores();
            Assert.Empty(Datos.GetCobranzas());
            Assert.Contains("1. Ana Gómez | 1550 | 1550 | 0", Ejecutar("menu 16"));

            Cobrar(2);
            Config.ConfigApp.URLServer = url + "noexiste/";
            var registro = new StringWriter();
            var oyente = new TextWriterTraceListener(registro);
            Trace.Listeners.Add(oyente);
            try
            {
                // The failure is expected to reach only the trace output, which the listener
                // captures.
                sesion.DispararTemporizadores();
            }
            finally
            {
                // Removing the listener in finally keeps it from collecting output in later tests.
                Trace.Listeners.Remove(oyente);
            }
            Assert.Contains("Error en el envío automático de cobranzas -> Not Found(Cod: NotFound)", registro.ToString());
            // No "**" message appears on screen, so the failure is not shown to the user.
            Assert.DoesNotContain("**", sesion.Pantalla());
            // The failed upload leaves the collection pending.
            Assert.Single(Datos.GetCobranzas());
        }
    }
}
