/*
 * Builds the menu page and exposes its list so the shell can handle item selection; reading the
 * menu object turns any failure into an alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalraVan.Cobranzas.Controller;

namespace RalraVan.Cobranzas
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MasterPage : ContentPage
	{
		/// <summary>
		/// The shell subscribes to this list's ItemSelected.
		/// </summary>
		public ListView ListView { get { return listView; } }

		public MasterPage ()
		{
			InitializeComponent ();
            try
            {
                MenuAplicacion menu = MenuAplicacion.Menu;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error inicializando menu. -> " + ex.Message, "OK");
            }
		}
	}
}
