/*
 * Xamarin.Forms page that closes a client's collection. The constructor binds the page to itself
 * and shows the total of the vouchers marked paid. CerrarCobranzaAsync records each voucher in
 * Comprobantes through the SQLite data service together with the Observaciones text, reports the
 * counts, marks the client as collected when at least one voucher succeeded, and leaves the page.
 * OnTextChanged limits the observations editor to 100 characters.
 */
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Services.Sqlite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraVan.Cobranzas
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComprobantesGuardar : ContentPage
	{
		RalraVan.Cobranzas.Model.Cliente clienteEnCobranza;
		public IEnumerable<RalraVan.Cobranzas.Model.CuentaCorriente> Comprobantes { get; set; }
		public ComprobantesGuardar(Cliente clienteEnCobranza, IEnumerable<CuentaCorriente> data)
		{
			try
			{
				this.InitializeComponent();
				this.clienteEnCobranza = clienteEnCobranza;
				Comprobantes = data;
				this.BindingContext = this;
				decimal total = 0;
				foreach(CuentaCorriente comprobante in Comprobantes)
				{
					// For a paid voucher a positive CobradoCuota wins, otherwise the whole
					// SaldoCuota counts; for example CobradoCuota 0 and SaldoCuota 150 add 150.
					if (comprobante.Pagado) 
					{
						if(comprobante.CobradoCuota > 0)
						{
							total += comprobante.CobradoCuota;
						}
						else
						{
							total += comprobante.SaldoCuota;
						}
					}
				}
				// A negative sum is shown as 0.
				if(total < 0)
				{
					total = 0; 
				}
				lblTotal.Text = "Total a cobrar: $ " + total;
			}
			catch (Exception ex) {
				DisplayAlert("Error","Error iniciando pantalla de finalizacion de cobranza. -> "+ex.Message,"OK");
			}
		}

		public async void CerrarCobranzaAsync(System.Object sender , System.EventArgs e)
		{
			try
			{
				int correctos = 0;
				int erroneos = 0;
				foreach (RalraVan.Cobranzas.Model.CuentaCorriente comprobante in Comprobantes)
				{
					// A failure is shown and counted, and the remaining vouchers are still
					// processed.
					try
					{
						SqliteService.DataService.RegistrarPagoCtaCte(comprobante, clienteEnCobranza,Observaciones.Text);
						correctos++;
					}
					catch(Exception ex)
					{
						await DisplayAlert("Acción", "Error guardando la cobranza "+comprobante.DescripcionAbrevTipoComp+"\n"+ex.Message, "OK");
						erroneos++;
					}
						
				}

                var msg = erroneos > 0 ? ", con " + erroneos + " errores" : string.Empty;
                await DisplayAlert("Acción", "Se generaron " + correctos + " cobranzas correctamente" + msg + ".", "OK");
				// The visit state changes only when at least one voucher was recorded.
				if(correctos > 0){
					clienteEnCobranza.EstadoVisita = Cliente.EstadosDeVisita.Cobrado;
				}
				// The loop runs once. It removes the page just below this one, so PopAsync goes
				// back two levels. This needs at least two pages on the stack.
				for (int i = 1; i < 2; i++)
					Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
				
				await Navigation.PopAsync();
			}
			catch (Exception ex) {
				await DisplayAlert("Error","Error general generando la cobranza. -> "+ex.Message,"OK");
			}
		}

		public void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				var entry = (Editor)sender;
				if (entry.Text.Length > 100)
				{
					// The handler is detached while the old text is restored so that the
					// assignment does not re-enter it.
					entry.TextChanged -= OnTextChanged;

					entry.Text = e.OldTextValue;

					entry.TextChanged += OnTextChanged;
				}
			}
			catch (Exception ex) {
				DisplayAlert("Error","Error validando longitud de Observaciones. -> "+ex.Message,"OK");
			}
		}
	}
}
