/*
 * Shows the app version and device ID, and edits three settings: how clients are sorted, how
 * OrdenDeComprobantes items are sorted, and the minutes between upload runs. The constructor fills
 * two pickers from static label-to-enum maps and preselects the entry that matches the current
 * ConfigApp value. Saving maps the chosen labels back through the same maps, writes them into
 * ConfigApp and calls GuardarConfiguracion. Both saving and the back button replace this page with
 * ClientesListPage.
 */
using System;
using System.Collections.Generic;

using static RalraVan.Cobranzas.Controller.Config;
using RalraVan.Cobranzas.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraVan.Cobranzas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfiguracionPage : ContentPage
    {
        /// <summary>
        /// Keys are both the texts shown in the picker and the lookup keys used on save, so editing
        /// a label changes both; picker order follows this map's enumeration order.
        /// </summary>
        static Dictionary<string, OrdenDeClientes> listaOrdenClientes = new Dictionary<string, OrdenDeClientes>(){
                { "Orden de Visita", OrdenDeClientes.Visita },
                { "Nombre", OrdenDeClientes.Nombre },
                { "Dirección", OrdenDeClientes.Direccion }
                };

        static Dictionary<string, OrdenDeComprobantes> listaOrdenComprobantes = new Dictionary<string, OrdenDeComprobantes>(){
                { "Fecha de Vencimiento", OrdenDeComprobantes.Vencimiento },
                { "Fecha de Emisión", OrdenDeComprobantes.Emision }
                };

        public ConfiguracionPage()
        {
            int index = 0, count = 0;

			InitializeComponent();

            try
            {
                VersionApp.Text = "Version App: " + DependencyService.Get<IAppVersion>().GetVersion();
                IdDispositivo.Text = "ID de Dispositivo: " + App.IdentificacionUnica();

                foreach (KeyValuePair<string, OrdenDeClientes> item in listaOrdenClientes)
                {
                    pickerClientes.Items.Add(item.Key);
                    // Remembers the position of the label whose value matches the saved setting;
                    // with no match, index stays 0 and the first label is selected.
                    if (item.Value == ConfigApp.OrdenarClientes)
                        index = count;
                    count++;
                }
                pickerClientes.SelectedIndex = index;

                index = 0; count = 0;
                foreach (KeyValuePair<string, OrdenDeComprobantes> item in listaOrdenComprobantes)
                {
                    pickerComprobantes.Items.Add(item.Key);
                    if (item.Value == ConfigApp.OrdenarComprobantes)
                        index = count;
                    count++;
                }
                pickerComprobantes.SelectedIndex = index;

                MinutosEntreEnvios.Text = ConfigApp.MinutosEntreEjecucionesSubidas.ToString();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error inicializando pantalla de configuración. -> " + ex.Message, "OK");
            }
        }

        void OnMinutosChanged(object sender, TextChangedEventArgs args)
        {
            int val;
            // Empty or whitespace text is let through; anything else that does not parse as an
            // Int32 is rolled back, so typing "12a" over "12" leaves "12".
            if (!string.IsNullOrWhiteSpace(args.NewTextValue) && !Int32.TryParse(args.NewTextValue, out val))
            {
                (sender as Entry).Text = args.OldTextValue;
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Pushing the list first and then removing this page leaves ClientesListPage on
                // top with this page no longer behind it; returning true consumes the back press.
                Navigation.PushAsync(new ClientesListPage());
                Navigation.RemovePage(this);
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error saliendo de la pantalla. -> " + ex.Message, "OK");
                return false;
            }
        }

        void OnGuardarClicked(object sender, EventArgs args)
        {
            try
            {
                int minutos = 0;

                // Maps the label at the selected index back through the same dictionary; a
                // SelectedIndex of -1 would throw and land in the catch.
                ConfigApp.OrdenarComprobantes = listaOrdenComprobantes[pickerComprobantes.Items[pickerComprobantes.SelectedIndex]];
                ConfigApp.OrdenarClientes = listaOrdenClientes[pickerClientes.Items[pickerClientes.SelectedIndex]];

                if (Int32.TryParse(MinutosEntreEnvios.Text, out minutos))
                {
                    // An unparsable entry keeps the old minutes but still saves the picker
                    // choices; the restart notice appears only when the value actually changes.
                    if (ConfigApp.MinutosEntreEjecucionesSubidas != minutos)
                    {
                        DisplayAlert("Aviso", "Deberá reiniciar la aplicación para que el cambio en la cantidad de minutos sea considerado.", "OK");
                        ConfigApp.MinutosEntreEjecucionesSubidas = minutos;
                    }
                }
                else
                {
                    DisplayAlert("Error", "Error en la cantidad de minutos ingresados. Este valor no sera modificado.", "OK");
                }

                GuardarConfiguracion();

                Navigation.PushAsync(new ClientesListPage());
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error al guardar la configuración. -> " + ex.Message, "OK");
            }
        }
    }
}
