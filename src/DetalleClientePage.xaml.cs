/*
 * Fills the detail labels with captioned fields of the given client; if reading any field throws
 * (for example a null client), an alert shows the message instead and labels set before the
 * failure keep their text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Controller;


namespace RalraVan.Cobranzas
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetalleClientePage : ContentPage
	{
		public DetalleClientePage (Cliente cliente)
		{
			InitializeComponent ();
            // Labels are set one by one, so an exception part way leaves the earlier labels filled
            // and the later ones at their markup values.
            try
            {
                Nombre.Text = "Nombre: " + cliente.Nombre;
                Codigo.Text = "Código: " + cliente.CodigoCliente;
                Direccion.Text = "Dirección: " + cliente.Direccion;
                Telefono.Text = "Teléfono: " + cliente.Telefono;
                Celular.Text = "Celular: " + cliente.Celular;
                CUIT.Text = "CUIT: " + cliente.Cuit;
            }
            catch (System.Exception ex)
            {
                // DisplayAlert is not awaited, so the constructor returns without waiting for the
                // alert to close.
                DisplayAlert("Error", "Error mostrando información del cliente. -> " + ex.Message, "OK");
            }            
		}
	}
}
