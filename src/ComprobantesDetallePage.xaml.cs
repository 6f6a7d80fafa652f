using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using RalraVan.Cobranzas.Model;

namespace RalraVan.Cobranzas
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComprobantesDetalle : ContentPage
	{
		private int CantidadCuotasMaxima;


		private IEnumerable<Model.CuentaCorriente> ListaComprobantes { get; set; }
		
		private Model.CuentaCorriente CtaCteSeleccionada { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cuentaCorriente">Cuenta corriente.</param>
		/// <param name="listaComprobantes">Lista de comprobantes.</param>
		/// <exception>Excepcion que se produce cuando no puede cargar la información para presentar.</exception>
		public ComprobantesDetalle(Model.CuentaCorriente cuentaCorriente, IEnumerable<Model.CuentaCorriente> listaComprobantes)
		{

			InitializeComponent();
			try
			{
				ListaComprobantes = listaComprobantes;
				CtaCteSeleccionada = cuentaCorriente;

				// The selected installment is the binding context of the page, and each label is
				// also filled in directly below.
				BindingContext = cuentaCorriente;
				Tipo.Text = "Tipo: " + cuentaCorriente.DescripcionAbrevTipoComp;
				Letra.Text = "Letra: " + cuentaCorriente.Letra;
				Emisor.Text = "Emisor: " + cuentaCorriente.CentroEmisor;
				Numero.Text = "Nº: " + cuentaCorriente.NumeroComprobante;
				CuotaNumero.Text = "Cuota Nº: " + cuentaCorriente.CuotaNumero;
				Producto.Text = "Producto: " + cuentaCorriente.NombrePrimerProducto;
				Emision.Text = "Emisión: " + cuentaCorriente.Fecha.ToString("dddd, dd/MM/yyyy");
				Vencimiento.Text = "Vencimiento: " + cuentaCorriente.FechaVencimiento.ToString("dddd, dd/MM/yyyy");
				ImporteCuota.Text = "Importe: " + cuentaCorriente.ImporteCuota.ToString("$ #0.00");
				SaldoCuota.Text = "Saldo: " + cuentaCorriente.SaldoCuota.ToString("$ #0.00");
				//si esta pagado write monto
				if (cuentaCorriente.Pagado == false)
				{
					// An unpaid installment opens with a collected amount of zero, which clears
					// any amount kept from an earlier visit.
					EntPaga.Text = "0";
					cuentaCorriente.CobradoCuota = 0;

				}else{
					// For a paid installment, the amount already collected is shown in the entry.
					EntPaga.Text = cuentaCorriente.CobradoCuota.ToString();
				}
				// The initial count and debt shown cover only installments due up to today.
				var cantidadCuotasPendientes = CantidadDeCuotasAdeudadasVencidasHoyDelComprobante(cuentaCorriente);
				// The maximum counts every unpaid installment, including ones not yet due. The
				// entry below starts with only the overdue count, so the collector can raise it up
				// to this maximum.
				CantidadCuotasMaxima = CantidadDeCuotasAdeudadasAsociadasAlComprobante(CtaCteSeleccionada);
				CantidadCuotasPagar.Text = cantidadCuotasPendientes.ToString();
				Deuda.Text = cantidadCuotasPendientes.ToString() + " / " + MontoDeLasCuotasAdeudadasVencidasHoyDelComprobante(cuentaCorriente).ToString("$ #0.00");

			}
				catch (Exception e)
			{
				
				// The alert is not awaited because a constructor cannot await; any labels assigned
				// before the failure stay filled.
				DisplayAlert("Error", "Error mostrando detalle de comprobante. -> " + e.Message, "OK");
			}
		}

		void OnCantidadCuotasChanged(object sender, TextChangedEventArgs args)
		{

			int cantidadElegida;

			//reviso que se pueda interpretar lo ingresado como un numero
			if (!string.IsNullOrWhiteSpace(args.NewTextValue))
			{
				if (!int.TryParse(args.NewTextValue, out cantidadElegida))
				{
					// Restoring the previous text raises TextChanged again with a valid value.
					// Empty or blank text is not rejected; it falls through and is shown as zero
					// installments.
					CantidadCuotasPagar.Text = args.OldTextValue;
					return;
				}
			}
			
			MostrarMontoSegunSeleccionado();
		}

		/// <summary>
		/// Muestra el monto a pargarse pagar según la cantidad de cuotas seleccionadas
		/// </summary>
		public void MostrarMontoSegunSeleccionado()
		{

			//interpreto el valor ingresado como un Int
			int cantidadSeleccionada = CantidadCuotasIngresada();
			//reviso si la cantidad de cuotas seleccionada es mayor que la permitida
			string mensajeCuotasMaximasAlcanzadas;
			// Only the displayed count and amount are capped here; the entry text keeps the larger
			// value, and OnPagar caps it again.
			if (cantidadSeleccionada > CantidadCuotasMaxima)
			{
				mensajeCuotasMaximasAlcanzadas = " [*]";
				Nota.Text = "* No puede seleccionar más de " + CantidadCuotasMaxima.ToString() + "cuotas";
				cantidadSeleccionada = CantidadCuotasMaxima;
				
			}
			else {
				mensajeCuotasMaximasAlcanzadas = string.Empty;
				Nota.Text = string.Empty;
			}

			//muestro en pantalla el monto total para la cantidad de cuotas seleccionadas
			Pagar.Text = cantidadSeleccionada.ToString() + " / " + MontoDeLasPrimerasCuotasAdeudadasDelComprobante(CtaCteSeleccionada, cantidadSeleccionada).ToString("$ #0.00") + mensajeCuotasMaximasAlcanzadas;
		}

		/// <summary>
		/// Cantidad de cuotas ingresadas como un Int
		/// </summary>
		/// <returns>The cuotas ingresada.</returns>
		private int CantidadCuotasIngresada()
		{
			int CantidadSeleccionada;
			if (int.TryParse(CantidadCuotasPagar.Text, out CantidadSeleccionada))
			{
				return CantidadSeleccionada;
			}
			// Text that cannot be parsed counts as zero installments.
			return 0;
		}

		async void OnPagar(object sender, EventArgs e)
		{
			try
			{
				var continuar = true;

				// obtengo la cantidad de cuotas que esta seleccionada para pagar
				int cantidadCuotasSeleccionadas;
				if (!int.TryParse(CantidadCuotasPagar.Text, out cantidadCuotasSeleccionadas))
				{
					await DisplayAlert("Error", "No se pudo interpretar como número entero el valor " + CantidadCuotasPagar.Text, "OK");
					continuar = false;

				} else if (cantidadCuotasSeleccionadas > CantidadCuotasMaxima){

					continuar = await DisplayAlert("Pagar", "La cantidad de cuotas seleccionadas es mayor a la cantidad de cuotas disponibles (" + CantidadCuotasMaxima.ToString() + "). ¿Desea aplicar el pago unicamente a " + CantidadCuotasMaxima.ToString() + " cuotas?", "Sí", "No");
					// The count is capped even when the user declines; in that case continuar is
					// false, so nothing is marked.
					cantidadCuotasSeleccionadas = CantidadCuotasMaxima;

					if (!continuar)
					{
						await DisplayAlert("Cancelado", "Operación cancelada por el usuario.", "OK");
					}
				}

				if (continuar)
				{

					// This is the second confirmation, shown after any capping, with the amount
					// for the final count.
					if (await DisplayAlert("Pagar", "¿Desea seleccionar las primeras " + cantidadCuotasSeleccionadas.ToString() + " cuotas para pagar? El monto suma $ " + MontoDeLasPrimerasCuotasAdeudadasDelComprobante(CtaCteSeleccionada, cantidadCuotasSeleccionadas).ToString("#0.00"), "Sí", "No"))
					{
						
						// Flags are set on the items of the list passed to the constructor, so the
						// calling page sees the change once this page is popped.
						foreach (var c in PrimerasCuotasAdeudadasDelComprobante(CtaCteSeleccionada, cantidadCuotasSeleccionadas))
						{
							c.Pagado = true;
						}
						await Navigation.PopAsync();
					}
					else
					{
						await DisplayAlert("Cancelado", "Operación cancelada por el usuario.", "OK");
					}
				}

			}
			catch (Exception ex)
			{
				// Errors raised while marking installments or navigating back are reported here
				// instead of escaping the async void handler.
				await DisplayAlert("Error", "Se produjo un error -> " + ex.Message, "OK");
			}

		}


		/// <summary>
		/// Cuotas impagas.
		/// </summary>
		/// <returns>Las cuotas impagas.</returns>
		/// <param name="comprobante">Comprobante de la cuales se esta pagando.</param>
		protected IEnumerable<Model.CuentaCorriente> CuotasImpagas(Model.CuentaCorriente comprobante)
		{
			// Installments of the same receipt share emission center, receipt type, letter and
			// number; only unpaid ones are kept, earliest due date first. The query is deferred,
			// so every caller rereads the current Pagado flags.
			return (from c in ListaComprobantes
											 where c.CentroEmisor == comprobante.CentroEmisor && c.IdTipoComprobante == comprobante.IdTipoComprobante && c.Letra == comprobante.Letra && c.NumeroComprobante == comprobante.NumeroComprobante && c.Pagado == false 
											 orderby c.FechaVencimiento ascending
											 select c);
		}
		protected IEnumerable<Model.CuentaCorriente> CuotaPagas(Model.CuentaCorriente comprobante, int NumeroCuotas)
		{
			return (from c in ListaComprobantes
					where c.CentroEmisor == comprobante.CentroEmisor && c.IdTipoComprobante == comprobante.IdTipoComprobante && c.Letra == comprobante.Letra && c.NumeroComprobante == comprobante.NumeroComprobante && c.Pagado == false && c.CuotaNumero == NumeroCuotas
					select c);
		}

		/// <summary>
		/// Primeras las cuotas impagas del comprobante.
		/// </summary>
		/// <returns>Listado de las primeras cuotas impagas del comprobante.</returns>
		/// <param name="comprobante">Comprobante desde el cual se esta pagando.</param>
		/// <param name="cantidadCuotas">Cantidad de cuotas.</param>
		protected IEnumerable<Model.CuentaCorriente> PrimerasCuotasAdeudadasDelComprobante(Model.CuentaCorriente comprobante, int cantidadCuotas)
		{
			var primerasCuotas = from c in CuotasImpagas(comprobante)
								 select c;
			return primerasCuotas.Take(cantidadCuotas);
		}

		/// <summary>
		/// Cuotas impagas vencidas hoy inclusive.
		/// </summary>
		/// <returns>Cuotas impagas del comprobante.</returns>
		/// <param name="comprobante">Comprobante desde el cual se esta pagando.</param>
		protected IEnumerable<Model.CuentaCorriente> CuotasImpagasVencidasHoy(Model.CuentaCorriente comprobante)
		{
			// Comparing against tomorrow at midnight counts installments due at any time today as
			// overdue.
			return (from c in CuotasImpagas(comprobante)
											 where c.FechaVencimiento < DateTime.Today.AddDays(1)
											 select c);
		}

		/// <summary>
		/// Cantidad de cuotas adeudadas asociadas al comprobante.
		/// </summary>
		/// <returns>Cantidad de cuotas adeudadas.</returns>
		/// <param name="comprobante">Comprobante.</param>
		protected Int32 CantidadDeCuotasAdeudadasAsociadasAlComprobante(Model.CuentaCorriente comprobante)
		{
			return CuotasImpagas(comprobante).Count();
		}

		/// <summary>
		/// Montos de las cuotas adeudadas del comprobante.
		/// </summary>
		/// <returns>El total de la sumatoria de todas las cuotas adeudadas.</returns>
		/// <param name="comprobante">Comprobante desde el cual se esta pagando.</param>
		protected decimal MontoDeLasCuotasAdeudadasDelComprobante(Model.CuentaCorriente comprobante)
		{
			return CuotasImpagas(comprobante).Sum(c => c.SaldoCuota);
		}

		/// <summary>
		/// Montos de las primeras cuotas adeudadas del comprobante.
		/// </summary>
		/// <returns>El total de la sumatoria de todas las cuotas adeudadas.</returns>
		/// <param name="comprobante">Comprobante desde el cual se esta pagando.</param>
		/// <param name="cantidadCuotas">Cantidad de cuotas a sumar para establecer el total de pago.</param>
		protected decimal MontoDeLasPrimerasCuotasAdeudadasDelComprobante(Model.CuentaCorriente comprobante, int cantidadCuotas)
		{
			// Take stops at the available unpaid installments, so a count above that sums fewer of
			// them. A count of zero or below sums none and yields 0.
			return PrimerasCuotasAdeudadasDelComprobante(comprobante, cantidadCuotas).Sum(c => c.SaldoCuota);
		}

		/// <summary>
		/// Cantidad de cuotas impagas del comprobante vencidas inclusive.
		/// </summary>
		/// <returns>Cantidad de cuotas adeudadas vencidas.</returns>
		/// <param name="comprobante">Comprobante.</param>
		protected int CantidadDeCuotasAdeudadasVencidasHoyDelComprobante(Model.CuentaCorriente comprobante)
		{
			return CuotasImpagasVencidasHoy(comprobante).Count();
		}

		/// <summary>
		/// Montos las cuotas impagas del comprobante vencidas inclusive.
		/// </summary>
		/// <returns>El total del monto adeudado.</returns>
		/// <param name="comprobante">Comprobante.</param>
		protected decimal MontoDeLasCuotasAdeudadasVencidasHoyDelComprobante(Model.CuentaCorriente comprobante)
		{
			return CuotasImpagasVencidasHoy(comprobante).Sum(c => c.SaldoCuota);
		}

		private async void BntAplicarPaga_Clicked(object sender, EventArgs e)
		{

			try
			{
				
				// The balance is read back from the label text. This relies on the "Saldo: "
				// prefix and the "$ #0.00" format set in the constructor; for example, a balance
				// of 1500.5 is shown as "Saldo: $ 1500.50" and parses back as 1500.50.
				string SaldoCuotaSinFormato = SaldoCuota.Text.Replace("Saldo: $ ","");
				if (string.IsNullOrEmpty(EntPaga.Text) == true)
				{
					
						await DisplayAlert("Error", "Debe ingresar el monto paga ha aplicar.", "OK");
					
					return;
				
				}


				decimal cuota;
				if (decimal.TryParse(EntPaga.Text, out cuota) == true)
				{
					// The amount is rounded to two decimals before it is compared with the
					// balance; for example, 12.345 rounds to 12.34, since decimal rounding
					// defaults to round-half-to-even.
					decimal CobradoParseado = Math.Round(decimal.Parse(EntPaga.Text),2);
					
					// Zero is rejected first, then amounts above the balance, then negative
					// amounts.
					if (CobradoParseado == 0)
					{
						await DisplayAlert("Paga", "El monto paga debe ser mayor a cero.", "OK");
						return;
					}
					if ( CobradoParseado > decimal.Parse(SaldoCuotaSinFormato))
					{
						await DisplayAlert("Paga", "El monto paga no puede ser mayor al saldo.", "OK");
						return;
					}
					if (CobradoParseado < 0)
					{
						await DisplayAlert("Paga", "El monto paga debe ser mayor a cero.", "OK");
						return;
					}


					if (await DisplayAlert("Pagar", "Desea pagar la cuota con el siguiente monto?  $ " + CobradoParseado.ToString("#0.00"), "Sí", "No"))
					{
						// The installment number is read back from its label, so it depends on the
						// "Cuota Nº: " prefix set in the constructor.
						int CuotaNumero_aux = int.Parse(CuotaNumero.Text.Replace("Cuota Nº: ", ""));

						CtaCteSeleccionada.CobradoCuota = decimal.Parse(EntPaga.Text);

						// Every unpaid entry of this receipt with the same installment number is
						// flagged as paid, not just the selected object.
						foreach (var c in CuotaPagas(CtaCteSeleccionada, CuotaNumero_aux))
						{
							
							c.Pagado = true;
						}
						await Navigation.PopAsync();
					}
					else
					{
						await DisplayAlert("Cancelado", "Operación cancelada por el usuario.", "OK");
					}

				}
				else
				{
					await DisplayAlert("Error", "Debe ingresar un valor numerico " + EntPaga.Text, "OK");
				}
			}
			catch (Exception E)
			{
			
				await DisplayAlert("Error", "Se produjo un error -> " + E.Message, "OK");
			}

		}






	}
}
