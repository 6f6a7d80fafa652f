/*
 * Shows a customer's unpaid account entries in a list, lets the user filter them, mark entries
 * with a switch, and see a running total to collect. From there they can open one entry's detail
 * page or continue to a save page with the marked entries. The constructor loads the entries once
 * into Comprobantes, and every handler works on those same objects. CambiaSeleccion adjusts
 * montoTotal step by step as switches change. OnAppearing rebuilds the total from the Pagado flags
 * whenever the page is shown, including on return from a pushed page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RalraVan.Cobranzas.Services.Sqlite;
using RalraVan.Cobranzas.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraVan.Cobranzas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprobantesCobrar : ContentPage
    {
        /// <summary>
        /// Running sum of the amounts for marked entries. It is never allowed below zero.
        /// </summary>
        private decimal montoTotal;
        private Cliente clienteEnCobranza;
        public IEnumerable<CuentaCorriente> Comprobantes { get; set; }

        public ComprobantesCobrar(Cliente clienteEnCobranza)
        {
            InitializeComponent();
            try
            {
                this.clienteEnCobranza = clienteEnCobranza;
                // Binding to the page itself lets the XAML resolve properties such as
                // Comprobantes.
                this.BindingContext = this;
                this.GetComprobantes();
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", "Error inicializando pantalla de comprobantes. -> " + ex.Message, "OK");
            }
        }

        void GetComprobantes()
        {
            // The entries returned here are the objects the switches and pushed pages change, so
            // Pagado and CobradoCuota flags persist between handlers.
            this.Comprobantes = SqliteService.DataService.GetCuentaCorrientesSinPagar(this.clienteEnCobranza);
            this.listViewComprobantes.ItemsSource = Comprobantes;

            this.listViewComprobantes.VerticalOptions = LayoutOptions.FillAndExpand;
            this.listViewComprobantes.RowHeight = 100;
        }

        void OnBuscaTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only an exactly empty box restores the full list.
                if (busca.Text == string.Empty)
                    this.listViewComprobantes.ItemsSource = Comprobantes;
                else
                {
                    // Numbers are matched as substrings, so "12" matches entry 3120 or installment
                    // 12. The product name is compared case-insensitively by lowering both sides.
                    this.listViewComprobantes.ItemsSource = Comprobantes.Where(x => x.NumeroComprobante.ToString().Contains(busca.Text) ||
                                                                                    x.CuotaNumero.ToString().Contains(busca.Text) ||
                                                                                    x.NombrePrimerProducto.ToLower().Contains(busca.Text.ToLower()));
                }
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", "Error buscando comprobantes. -> " + ex.Message, "OK");
            }
        }

        async void ConfirmarClicked(object sender, EventArgs e)
        {
            try
            {
                // The filter is lazy; ToList below takes a snapshot of the marked entries at the
                // moment of confirming.
                var comprobantesSeleccionados = this.Comprobantes.Where(c => c.Pagado);

                if (!comprobantesSeleccionados.Any())
                {
                    await this.DisplayAlert("Acción", "Seleccione al menos un comprobante para pagar.", "OK");
                    return;
                }

                await this.Navigation.PushAsync(new ComprobantesGuardar(this.clienteEnCobranza, comprobantesSeleccionados.ToList()));
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Error", "Error abriendo pantalla de finalizacion de cobranza. -> " + ex.Message, "OK");
            }
        }

        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            try
            {
                // The full collection is passed along with the tapped entry, so the detail page
                // works on the same shared objects.
                await this.Navigation.PushAsync(new ComprobantesDetalle((CuentaCorriente)e.Item, this.Comprobantes));
                ((ListView)sender).SelectedItem = null; //cuando se pincha un item, se ilumina. seteo en null pa q vuelva al estado original
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Error", "Error abriendo pantalla de finalizacion de cobranza. -> " + ex.Message, "OK");
            }
        }

        void CambiaSeleccion(object sender, ToggledEventArgs e)
        {
            //muestro pa q el usuario sepa cuanto va a cobrar
            try
            {
                var text = sender as Switch;
                var cuenta = text.BindingContext as CuentaCorriente;

                // The branch follows cuenta.Pagado, so it expects the flag to already hold the
                // switch's new state. With SaldoCuota 500 and no partial amount, on adds 500 and
                // off subtracts 500.
                if (cuenta.Pagado)
                {
                    if (cuenta.CobradoCuota > 0)
                        this.montoTotal += cuenta.CobradoCuota;
                    else
                        this.montoTotal += cuenta.SaldoCuota;
                }
                else if (!cuenta.Pagado)
                {
                    // With a partial CobradoCuota of 200, switching off subtracts 200 and resets
                    // the partial to 0. Switching on again then adds the full SaldoCuota.
                    if (cuenta.CobradoCuota > 0)
                    {
                        cuenta.Pagado = false;
                        this.montoTotal -= cuenta.CobradoCuota;
                        cuenta.CobradoCuota = 0;
                    }
                    else
                    {
                        this.montoTotal -= cuenta.SaldoCuota;
                    }
                }

                // Clamping keeps rounding or mismatched toggles from showing a negative total.
                if (this.montoTotal < 0)
                    this.montoTotal = 0;

                this.TotalACobrar.Text = "$ " + this.montoTotal.ToString("#0.00");
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", "Error calculando el monto a cobrar en base a la última cobranza seleccionada. -> " + ex.Message, "OK");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Recomputed from scratch rather than adjusted, so partial amounts set while another
            // page was on top are counted once.
            this.montoTotal = 0;
            foreach (var cuenta in this.Comprobantes)
            {
                if (cuenta.Pagado)
                {
                    if (cuenta.CobradoCuota > 0)
                        this.montoTotal += cuenta.CobradoCuota; /*cobro parcial*/
                    else
                        this.montoTotal += cuenta.SaldoCuota;
                }
            }

            if (this.montoTotal < 0)
                this.montoTotal = 0;

            this.TotalACobrar.Text = "$ " + this.montoTotal.ToString("#0.00");
        }
    }
}
