/*
 * Shows the collections recorded for one client, with its total, sent and unsent amounts, and lets
 * the user delete one collection. The constructor keeps the client in a field, which is then
 * reread on each refresh. A delete goes through SqliteService, lowers the client's unsent amount,
 * reloads the list and returns to the previous page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalraVan.Cobranzas.Model;
using System.Linq;
using RalraVan.Cobranzas.Services.Sqlite;

namespace RalraVan.Cobranzas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CobrosRealizados : ContentPage
    {
        private ResumenCobranzasCliente cliente;

        public CobrosRealizados(ResumenCobranzasCliente clienteMostrar)
        {
            InitializeComponent();
            this.cliente = clienteMostrar;
            Cliente.Text = clienteMostrar.Nombre;
            RefrescarPantalla();
        }

        public async void EliminarClicked(object sender, EventArgs e)
        {
            var b = (Button)sender;
            try
            {
                // The pressed button's BindingContext must be a Cobranza; any other value makes
                // the cast throw, and the outer catch reports it.
                Cobranza cobranzaEliminar = (Cobranza)b.BindingContext;

                bool deboEliminar = await DisplayAlert("Confirmar", "¿Está seguro que desea eliminar la cobranza " + cobranzaEliminar.ResumenDatos + " de importe: $" + cobranzaEliminar.SaldoCuota.ToString("#0.00"), "Sí", "No");
                if (deboEliminar)
                {
                    try
                    {
                        SqliteService.DataService.EliminarCobranza(cobranzaEliminar);
                        await DisplayAlert("Mensaje", "La cobranza ha sido eliminada.", "OK");
                        // Runs only when the delete did not throw, so the unsent amount drops only
                        // for a removed record.
                        this.cliente.MontoNoEnviado -= cobranzaEliminar.ImportePesos;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Error", "Ocurrió un error eliminando la cobranza -> " + ex.Message, "OK");
                    }
                    // Runs even after a failed delete, and the page still closes afterwards.
                    RefrescarPantalla();

                    // Regreso a la ventana anterior
                    await Navigation.PopAsync();
                }
            }
            catch (Exception er)
            {
                await DisplayAlert("Error", "Error un error general intentando eliminar una cobranza. -> " + er.Message, "OK");
            }
        }

        public void RefrescarPantalla()
        {
            try
            {
                ListaCobranzas.ItemsSource = SqliteService.DataService.GetCobranzasDelCliente(this.cliente).ToList();
                // Formatting to "#0.00" and parsing back rounds to two decimals in the current
                // culture, e.g. 12.346 becomes 12.35; negative or zero amounts are shown as 0.
                var monto = decimal.Parse(this.cliente.MontoTotal.ToString ("#0.00"));
                if (monto <= 0)
                {
                    monto = 0;
                }

                var montoEnviado = decimal.Parse(this.cliente.MontoEnviado.ToString ("#0.00"));
                if (montoEnviado <= 0)
                {
                    montoEnviado = 0;
                }

                var montoNoEnviado = decimal.Parse(this.cliente.MontoNoEnviado.ToString ("#0.00"));
                if (montoNoEnviado <= 0)
                {
                    montoNoEnviado = 0;
                }
                Total.Text = "Total: $ " +
                 monto +
                " (Enviado: $ " + montoEnviado + " - No Enviado: $ " + montoNoEnviado + ")";
            }
            catch (Exception ex)
            {
                // Not awaited, so the method returns before the alert is closed.
                DisplayAlert("Error", "Error refrescando el listado de cobranzas. -> " + ex.Message, "OK");
            }
        }
    }
}
