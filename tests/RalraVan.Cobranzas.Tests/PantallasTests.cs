/*
 * Runs the app through the console session the way a user would: each test starts it, sends typed
 * commands such as menu, fila, tocar, escribir and si, and checks the text screen that comes back,
 * and sometimes also the stored collections through Datos. Iniciar, Ejecutar, Cobrar, Reiniciar,
 * Datos and sesion come from the base class PruebaApp. Rows are picked by their number on screen,
 * fields by the page's field name, and buttons by their text or, when they have no text, by their
 * image file. While an alert is pending the session accepts only si or no, so many calls open with
 * si. Expected text uses \n line ends, which is what Environment.NewLine is on Linux.
 */
using System;
using System.IO;
using System.Linq;
using RalraVan.Cobranzas.Consola;
using RalraVan.Cobranzas.Controller;
using RalraVan.Cobranzas.Services.Sync;
using RalraVan.Cobranzas.View;
using Xamarin.Forms;
using Xunit;

namespace RalraVan.Cobranzas.Tests
{
    /// <summary>
    /// The screen jobs, driven as from the console. Sample data: client 1 (Ana Gómez) and 2 (Bruno
    /// Díaz) on Sunday, 4 (Daniel Sosa) then 3 (Carla Ruiz) on Monday; Carla owes FC 5003 in three
    /// instalments of 1650 (the third not yet due) and ND 5004 in two of 860.
    /// </summary>
    public class PantallasTests : PruebaApp
    {
        /// <summary>
        /// The weekday name for today, so the expected group headers follow the day the tests run
        /// on.
        /// </summary>
        static string Hoy => App.DescripcionDiaSemana((int)DateTime.Today.DayOfWeek);

        [Fact]
        public void Inicio_muestra_los_clientes_de_hoy_y_el_menu()
        {
            var pantalla = Iniciar();
            Assert.StartsWith("==== Simóvil Cobranzas ====\n2 clientes -> Cobrados: 0\n", pantalla);
            Assert.Contains("-- " + Hoy + " --\n1. [info24.png]", pantalla);
            Assert.Contains("barra: [Cobrados] [No cobrados] [Todos]", pantalla);

            var menu = Ejecutar("menu");
            Assert.Contains("1. Ruta Centro\n2.        Todos\n3.        domingo\n", menu);
            Assert.Contains("10.        Otros\n11. Ruta Norte\n12.        Todos\n13.        lunes\n", menu);
            Assert.EndsWith("16. Resumen Cobranzas\n17. Sincronización\n18. Configuración\n", menu);
        }

        [Fact]
        public void Inicio_sin_datos_muestra_la_lista_vacia()
        {
            var pantalla = Iniciar(conDatos: false);
            Assert.Contains("0 clientes -> Cobrados: 0", pantalla);
            Assert.Contains("No existen clientes a visitar para el día '" + Hoy + "'", pantalla);
            // With no data, the menu page, titled Clientes, keeps only its three fixed rows.
            Assert.EndsWith("==== Clientes ====\n1. Resumen Cobranzas\n2. Sincronización\n3. Configuración\n", Ejecutar("menu"));
        }

        [Fact]
        public void Menu_abre_la_ruta_agrupada_por_dia_en_el_orden_configurado()
        {
            Iniciar();
            var todos = Ejecutar("menu 2");
            Assert.Contains("16 clientes -> Cobrados: 0", todos);
            Assert.Contains("-- lunes --\n3. [info24.png] | Daniel Sosa | Mitre 211 | (redCircle.png)\n4. [info24.png] | Carla Ruiz", todos);
            Assert.Contains("-- Otros --\n15.", todos);

            // Sorting by name puts Carla before Daniel; row 4 is the lunes entry of Ruta Centro,
            // so only its 2 clients are listed.
            Config.ConfigApp.OrdenarClientes = Config.OrdenDeClientes.Nombre;
            var lunes = Ejecutar("menu 4");
            Assert.Contains("2 clientes -> Cobrados: 0\nbusca: «»\n-- lunes --\n1. [info24.png] | Carla Ruiz", lunes);
        }

        [Fact]
        public void Lista_de_clientes_busca_y_filtra()
        {
            Iniciar();
            // Marks Carla Ruiz as collected, so the Cobrados filter further on shows exactly one
            // row.
            Cobrar(3);
            Ejecutar("menu 2");
            // The lower-case search gómez finds Ana Gómez and nothing else, so no second row
            // appears.
            var busqueda = Ejecutar("escribir busca gómez");
            Assert.Contains("1. [info24.png] | Ana Gómez", busqueda);
            Assert.DoesNotContain("2. ", busqueda);

            // escribir with no text empties the search field before the filter buttons are tried;
            // the count line stays at 16 clients whatever the filter.
            Ejecutar("escribir busca");
            var cobrados = Ejecutar("tocar Cobrados");
            Assert.Contains("16 clientes -> Cobrados: 1", cobrados);
            Assert.Contains("1. [info24.png] | Carla Ruiz | Rivadavia 174 | (greenCircle.png)", cobrados);
            Assert.DoesNotContain("2. ", cobrados);
            var noCobrados = Ejecutar("tocar No cobrados");
            Assert.Contains("15. ", noCobrados);
            Assert.DoesNotContain("Carla", noCobrados);
            Assert.Contains("16. ", Ejecutar("tocar Todos"));
        }

        [Fact]
        public void Detalle_del_cliente_desde_el_boton_o_la_accion_de_la_fila()
        {
            Iniciar();
            Ejecutar("menu 2");
            // The info button is an image with no text, so it is named by its file, info24.png;
            // accion taps the row's first context action.
            Assert.Contains("Nombre: Ana Gómez\nCódigo: 1001\nDirección: San Martín 100", Ejecutar("fila 1 info24.png"));
            Ejecutar("atras");
            var detalle = Ejecutar("fila 2 accion");
            Assert.StartsWith("==== Datos del Cliente ====\nNombre: Bruno Díaz", detalle);
            // No ** line means no alert is pending.
            Assert.DoesNotContain("**", detalle);
        }

        [Fact]
        public void Comprobantes_en_orden_con_busqueda_total_y_confirmacion()
        {
            Iniciar();
            var lista = Ejecutar("menu 2", "fila 4");
            Assert.Contains("1. ND A - Nº5004 / 1 - Importe: $860.00 - Vto: 20/09", lista);
            Assert.Contains("2. FC B - Nº5003 / 1 - Importe: $1650.00 - Vto: 10/10", lista);
            Assert.Contains("5. FC B - Nº5003 / 3", lista);

            // Searching 5004 leaves just the two ND instalments.
            var busqueda = Ejecutar("escribir busca 5004");
            Assert.Contains("2. ND A - Nº5004 / 2", busqueda);
            Assert.DoesNotContain("Nº5003", busqueda);
            Ejecutar("escribir busca");

            // Each switch adds or removes a row's balance from the total: 860, then 860 + 1650 =
            // 2510, then 1650 once row 1 is cleared, and 0 once row 2 is cleared, at which point
            // Confirmar refuses.
            Assert.Contains("$ 860.00", Ejecutar("fila 1 switch"));
            Assert.Contains("$ 2510.00", Ejecutar("fila 2 switch"));
            Assert.Contains("$ 1650.00", Ejecutar("fila 1 switch"));
            Ejecutar("fila 2 switch");
            Assert.Contains("** Acción: Seleccione al menos un comprobante para pagar.", Ejecutar("tocar Confirmar"));

            // si answers the pending alert, and leaving and reopening Carla's list applies the
            // emission order, which puts the three FC 5003 instalments first and ND 5004/1 at row
            // 4.
            Config.ConfigApp.OrdenarComprobantes = Config.OrdenDeComprobantes.Emision;
            var porEmision = Ejecutar("si", "atras", "fila 4");
            Assert.Contains("1. FC B - Nº5003 / 1", porEmision);
            Assert.Contains("4. ND A - Nº5004 / 1", porEmision);
        }

        [Fact]
        public void Detalle_del_comprobante_paga_un_monto_parcial_y_las_primeras_cuotas()
        {
            Iniciar();
            // Row 3 is FC 5003/2; once 300.5 is accepted it becomes the list total, shown as $
            // 300.50, while the row keeps showing its 1650.00 balance and is selected.
            var detalle = Ejecutar("menu 2", "fila 4", "fila 3");
            Assert.Contains("Cuota Nº: 2\n", detalle);
            Ejecutar("escribir EntPaga 300.5");
            Assert.Contains("** Pagar: Desea pagar la cuota con el siguiente monto?  $ 300.50", Ejecutar("tocar Aplicar"));
            var lista = Ejecutar("si");
            Assert.Contains(lista.Split('\n'), l => l.StartsWith("3. FC B - Nº5003 / 2 - Importe: $1650.00") && l.EndsWith("| $ 1650.00 | (x)"));
            Assert.Contains("$ 300.50\n[Confirmar]", lista);

            // Only FC 5003/1 is overdue and unpaid; 5003/3 raises the maximum to 2.
            Assert.Contains("Cuotas/Monto adeudado: \n1 / $ 1650.00", Ejecutar("fila 2"));
            // Two instalments of 1650 make 3300.00.
            Assert.Contains("Cuotas/Monto: \n2 / $ 3300.00", Ejecutar("escribir CantidadCuotasPagar 2"));
            Assert.Contains("** Pagar: ¿Desea seleccionar las primeras 2 cuotas para pagar? El monto suma $ 3300.00", Ejecutar("tocar Pagar la cantidad de cuotas seleccionadas"));
            var pagadas = Ejecutar("si");
            // 3600.50 is the earlier 300.50 plus 3300.00.
            Assert.Contains("$ 3600.50\n[Confirmar]", pagadas);
            Assert.Equal(3, pagadas.Split('\n').Count(l => l.Contains("Nº5003") && l.EndsWith("(x)")));
        }

        [Fact]
        public void Detalle_del_comprobante_rechaza_montos_invalidos_y_topa_las_cuotas()
        {
            Iniciar();
            // Row 2 is FC 5003/1 with a balance of 1650, so 1650.01 is one cent too much; each
            // call after this starts with si to dismiss the alert left by the one before.
            Ejecutar("menu 2", "fila 4", "fila 2");
            Assert.Contains("** Paga: El monto paga no puede ser mayor al saldo.", Ejecutar("escribir EntPaga 1650.01", "tocar Aplicar"));
            Assert.Contains("** Paga: El monto paga debe ser mayor a cero.", Ejecutar("si", "escribir EntPaga 0", "tocar Aplicar"));
            Assert.Contains("** Paga: El monto paga debe ser mayor a cero.", Ejecutar("si", "escribir EntPaga -5", "tocar Aplicar"));
            Assert.Contains("** Error: Debe ingresar un valor numerico abc", Ejecutar("si", "escribir EntPaga abc", "tocar Aplicar"));
            Assert.Contains("** Cancelado: Operación cancelada por el usuario.", Ejecutar("si", "escribir EntPaga 100", "tocar Aplicar", "no"));

            // A non-numeric count is not taken: the field shows 2, not abc.
            Assert.Contains("CantidadCuotasPagar: «2»", Ejecutar("si", "escribir CantidadCuotasPagar abc"));
            // 5 is capped at 3, the number of FC 5003 instalments: 3 × 1650 = 4950.00, marked with
            // [*].
            var topado = Ejecutar("escribir CantidadCuotasPagar 5");
            Assert.Contains("3 / $ 4950.00 [*]\n* No puede seleccionar más de 3cuotas", topado);
            Assert.Contains("¿Desea aplicar el pago unicamente a 3 cuotas?", Ejecutar("tocar Pagar la cantidad de cuotas seleccionadas"));
            Assert.Contains("** Cancelado: Operación cancelada por el usuario.", Ejecutar("no"));
            // After the cancellation nothing is selected and the total stays at 0.00.
            var lista = Ejecutar("si", "atras");
            Assert.Contains("$ 0.00\n[Confirmar]", lista);
            Assert.DoesNotContain("(x)", lista);
        }

        [Fact]
        public void Total_de_comprobantes_con_monto_parcial()
        {
            Iniciar();
            // Row 1 adds ND 5004/1 in full (860) and row 3 a partial 300.50 of FC 5003/2, giving
            // 1160.50.
            Ejecutar("menu 2", "fila 4", "fila 1 switch", "fila 3", "escribir EntPaga 300.5", "tocar Aplicar");
            Assert.Contains("$ 1160.50\n[Confirmar]", Ejecutar("si"));
            // Unselecting drops the partial amount; selecting again counts the whole balance.
            Assert.Contains("$ 860.00\n[Confirmar]", Ejecutar("fila 3 switch"));
            // Counting the whole 1650 again gives 860 + 1650 = 2510.
            Assert.Contains("$ 2510.00\n[Confirmar]", Ejecutar("fila 3 switch"));
        }

        [Fact]
        public void Confirmacion_guarda_las_cobranzas_y_marca_al_cliente()
        {
            Iniciar();
            // Rows 1 and 2 are ND 5004/1 and FC 5003/1: 860 + 1650 = 2510.
            var confirmacion = Ejecutar("menu 2", "fila 4", "fila 1 switch", "fila 2 switch", "tocar Confirmar");
            Assert.StartsWith("==== Confirmación Cobranza ====\n1. ND A - Nº5004 / 1", confirmacion);
            Assert.Contains("Total a cobrar: $ 2510", confirmacion);

            // 100 letters fill the observation field; the 101st, b, is not kept, and the field
            // shows only the 100.
            string cien = new string('a', 100);
            Ejecutar("escribir Observaciones " + cien);
            Assert.Contains("Observaciones: «" + cien + "»", Ejecutar("escribir Observaciones " + cien + "b"));
            Assert.Contains("** Acción: Se generaron 2 cobranzas correctamente.", Ejecutar("tocar Cerrar Cobranza"));
            var lista = Ejecutar("si");
            Assert.Contains("16 clientes -> Cobrados: 1", lista);
            Assert.Contains("4. [info24.png] | Carla Ruiz | Rivadavia 174 | (greenCircle.png)", lista);
            // The two stored collections hold the two amounts in row order and the full
            // observation text; of Carla's five instalments, three remain unpaid.
            var cobranzas = Datos.GetCobranzas();
            Assert.Equal(new[] { 860m, 1650m }, cobranzas.Select(c => c.ImportePesos));
            Assert.All(cobranzas, c => Assert.Equal(cien, c.Observaciones));
            Assert.Equal(3, Datos.GetCuentaCorrientesSinPagar(Datos.GetCliente(3)).Count());
        }

        [Fact]
        public void Resumen_de_cobranzas_con_totales_abre_las_del_cliente()
        {
            Iniciar();
            // Client 1 pays 300.5 and client 2 pays in full, 1600; summary rows read name,
            // collected, sent and not sent, so the total is 300.5 + 1600 = 1900.50, none of it
            // sent.
            Cobrar(1, 300.5m);
            Cobrar(2);
            var resumen = Ejecutar("menu 16");
            Assert.Contains("1. Ana Gómez | 300.5 | 0 | 300.5\n2. Bruno Díaz | 1600 | 0 | 1600\n", resumen);
            Assert.Contains("Total Cobrado: $ 1900.50\nEnviado: $ 0\nNo Enviado: $ 1900.50", resumen);
            Assert.StartsWith("==== Comprobantes ====\nBruno Díaz\n", Ejecutar("fila 2"));
            Ejecutar("atras");
            Assert.StartsWith("==== Comprobantes ====\nAna Gómez\n", Ejecutar("fila 1 accion"));
        }

        [Fact]
        public void Cobros_realizados_elimina_la_no_enviada_y_la_cuota_vuelve_a_deberse()
        {
            Iniciar();
            // Marking the first collection as sent and moving it to the history leaves only the
            // second one, for instalment 2, unsent; only the unsent row carries a delete button,
            // so asking for one on row 2 fails with !!.
            var enviada = Cobrar(1);
            enviada.FechaEnvioWeb = DateTime.Now;
            Datos.PasarCobranzaAHistorial(enviada);
            Cobrar(1);
            var cobros = Ejecutar("menu 16", "fila 1");
            Assert.Contains("1. FC B - Nº5001 / 2 - Importe: $1550.00 | $ 1550.00 | [delete512.png]\n2. FC B - Nº5001 / 1 - Importe: $1550.00 | $ 1550.00\n", cobros);
            Assert.Contains("Total: $ 3100.00 (Enviado: $ 1550.00 - No Enviado: $ 1550.00)", cobros);
            Assert.Contains("!! No hay «delete512.png» en la fila 2.", Ejecutar("fila 2 delete512.png"));

            // Deleting takes two alerts, a confirmation and then a message, each answered with si;
            // afterwards client 1 shows 1550 collected and all of it sent, no collection waits to
            // be sent, and instalment 2 is owed again.
            Assert.Contains("** Confirmar: ¿Está seguro que desea eliminar la cobranza FC B - Nº5001 / 2", Ejecutar("fila 1 delete512.png"));
            Assert.Contains("** Mensaje: La cobranza ha sido eliminada.", Ejecutar("si"));
            var resumen = Ejecutar("si");
            Assert.Contains("1. Ana Gómez | 1550 | 1550 | 0", resumen);
            Assert.Contains("No Enviado: $ 0", resumen);
            Assert.Empty(Datos.GetCobranzas());
            Assert.Contains(Datos.GetCuentaCorrientesSinPagar(Datos.GetCliente(1)), c => c.CuotaNumero == 2);
        }

        [Fact]
        public void Eliminar_cobranza_se_rechaza_mientras_se_envian()
        {
            Iniciar();
            Cobrar(1);
            // Sincronizador.Subiendo is static, so finally puts it back even if an assertion
            // fails, and later tests do not see an upload in progress.
            Sincronizador.Subiendo = true;
            try
            {
                Ejecutar("menu 16", "fila 1", "fila 1 delete512.png");
                Assert.Contains("** Error: Ocurrió un error eliminando la cobranza -> Existe un proceso de envío de cobranzas en ejecución.", Ejecutar("si"));
            }
            finally
            {
                Sincronizador.Subiendo = false;
            }
            // The refused deletion leaves the collection stored and instalment 1 still paid.
            Assert.Single(Datos.GetCobranzas());
            Assert.DoesNotContain(Datos.GetCuentaCorrientesSinPagar(Datos.GetCliente(1)), c => c.CuotaNumero == 1);
        }

        [Fact]
        public void Configuracion_guarda_y_sobrevive_un_reinicio()
        {
            Iniciar();
            var configuracion = Ejecutar("menu 18");
            Assert.Contains("Version App: " + new AppVersion().GetVersion(), configuracion);
            // The device id shown is the content of /etc/machine-id, which CrossDeviceInfo reads
            // here.
            Assert.Contains("ID de Dispositivo: " + File.ReadAllText("/etc/machine-id").Trim(), configuracion);
            // A non-numeric value leaves the minutes at 60.
            Assert.Contains("MinutosEntreEnvios: «60»", Ejecutar("escribir MinutosEntreEnvios abc"));

            // elegir takes 1-based positions, so option 2 of each picker is index 1: Nombre for
            // clients and Fecha de Emisión for documents.
            Ejecutar("escribir MinutosEntreEnvios 5", "elegir pickerClientes 2", "elegir pickerComprobantes 2");
            var guardado = Ejecutar("tocar Guardar");
            Assert.StartsWith("==== Simóvil Cobranzas ====", guardado);
            Assert.Contains("** Aviso: Deberá reiniciar la aplicación", guardado);

            Ejecutar("si");
            Reiniciar();
            // After the restart the settings are read back with Config.RecuperarConfiguracion
            // before they are checked.
            Config.RecuperarConfiguracion();
            var reiniciada = Ejecutar("menu 18");
            Assert.Contains("MinutosEntreEnvios: «5»", reiniciada);
            Assert.Contains("=> «Nombre»", reiniciada);
            Assert.Contains("=> «Fecha de Emisión»", reiniciada);
        }

        [Fact]
        public void Atras_vuelve_a_los_clientes_y_desde_ahi_cierra_la_app()
        {
            Iniciar();
            // atras from each of the three menu pages goes back to the client list; the list
            // itself does not handle atras, so the session quits the app and returns only the
            // closed notice.
            foreach (var item in new[] { "menu 16", "menu 17", "menu 18" })
            {
                Ejecutar(item);
                Assert.StartsWith("==== Simóvil Cobranzas ====\n2 clientes", Ejecutar("atras"));
            }
            Assert.Equal("(la app se cerró)\n", Ejecutar("atras"));
            Assert.True(sesion.Terminada);
        }

        [Fact]
        public void MaskedBehavior_formatea_el_texto_a_su_mascara()
        {
            // Only the platform is started, with no app or session, since the behavior is tried on
            // a bare Entry.
            Plataforma.Plataforma.Iniciar();
            var entrada = new Entry();
            entrada.Behaviors.Add(new MaskedBehavior { Mask = "XX-XX" });
            // With mask XX-XX, 123 becomes 12-3, with the dash put in after two characters, and
            // 12-345 is cut to the mask's five characters, 12-34.
            entrada.Text = "123";
            Assert.Equal("12-3", entrada.Text);
            entrada.Text = "12-345";
            Assert.Equal("12-34", entrada.Text);
        }
    }
}
