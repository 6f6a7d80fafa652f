/*
 * Shows the clients of one route day as a list grouped by weekday, narrowed by search text and
 * visit state, and sorted as the app configuration says. Inicializar loads the clients once into a
 * field. Listar re-filters that in-memory sequence each time the search text or a state filter
 * changes. MostrarTotal writes the counts into the bindable HeaderText each time the page appears.
 * Tapping a row opens ComprobantesCobrar, a details button opens DetalleClientePage, and the back
 * button asks a platform service to close the app.
 */
using RalraVan.Cobranzas.Controller;
using RalraVan.Cobranzas.Model;
using static RalraVan.Cobranzas.Controller.Config;
using RalraVan.Cobranzas.Services.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraVan.Cobranzas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientesListPage : ContentPage
    {
        /// <summary>
        /// Bindable header text, two-way by default and starting as "0"; MostrarTotal overwrites it
        /// with the client counts.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty =
             BindableProperty.Create(
                 "HeaderText",
                 typeof(string),
                 typeof(ClientesListPage),
                 "0",
                 BindingMode.TwoWay,
                 null);

        /// <summary>
        /// Loaded once in Inicializar; Listar and MostrarTotal both read this same sequence rather
        /// than querying the data service again.
        /// </summary>
        IEnumerable<Cliente> clientes;
        /// <summary>
        /// Null means no visit-state filter; the three OnFiltrar handlers set it.
        /// </summary>
        Cliente.EstadosDeVisita? estadoVisitaFiltro;
        RutaDia rutaFiltro;

        public ClientesListPage()
        {
            try
            {
                // With no route stored, a placeholder route with IdRuta 0 is used; either way the
                // day is today's DayOfWeek number, where Sunday is 0 and Saturday is 6.
                var ruta = SqliteService.DataService.GetAnyRuta();
                if (ruta == null)
                    rutaFiltro = new RutaDia { IdRuta = 0, NombreRuta = "No select", Dia = (int)DateTime.Today.DayOfWeek };
                else
                    rutaFiltro = new RutaDia
                    { IdRuta = ruta.IdRuta, NombreRuta = ruta.NombreRuta, Dia = (int)DateTime.Today.DayOfWeek };
                // Runs only after rutaFiltro is set, because Inicializar loads the clients for
                // that route.
                Inicializar();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error preparando pantalla de clientes. -> " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Has no try block of its own; Inicializar catches and reports its own errors.
        /// </summary>
        public ClientesListPage(RutaDia ruta)
        {
            rutaFiltro = ruta;
            Inicializar();

        }
        public void Inicializar()
        {
            try
            {
                // Has to come first, since the lines after it use the XAML elements busca,
                // MyListView and MensajeListaVacia.
                InitializeComponent();
                clientes = SqliteService.DataService.GetClientes(rutaFiltro);
                busca.TextChanged += Busca_TextChanged;
                Listar();
                // The selection is cleared after the push, so the tapped row does not stay
                // highlighted.
                MyListView.ItemTapped += async (sender, args) =>
                {
                    if (args.Item == null)
                        return;
                    await Navigation.PushAsync(new ComprobantesCobrar((Cliente)args.Item));
                    MyListView.SelectedItem = null;
                };
                Content = MyListView;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error inicializando pantalla de clientes. -> " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Counts are recomputed on every appearance, not just at construction.
        /// </summary>
        protected override void OnAppearing()
        {
            MostrarTotal();
        }

        public void DatosClicked(object sender, EventArgs e)
        {
            try
            {
                // The sender is the control inside a row, and its BindingContext is that row's
                // Cliente.
                BindableObject context = (BindableObject)sender;
                Navigation.PushAsync(new DetalleClientePage((Cliente)context.BindingContext));
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error inicializando detalles del cliente. -> " + ex.Message, "OK");
            }
        }

        private void Busca_TextChanged(object sender, TextChangedEventArgs e)
        {
            Listar();
        }

        void OnFiltrarCobrado(object sender, object e)
        {
            estadoVisitaFiltro = Cliente.EstadosDeVisita.Cobrado;
            Listar();
        }
        void OnFiltrarNoCobrado(object sender, object e)
        {
            estadoVisitaFiltro = Cliente.EstadosDeVisita.NoCobrado;
            Listar();
        }
        void OnFiltrarSinTipoCobrado(object sender, object e)
        {
            estadoVisitaFiltro = null;
            Listar();
        }

        /// <summary>
        /// Filters are combined. For example, search text "SOL" with the Cobrado filter keeps only
        /// Cobrado clients whose Nombre or Direccion contains "sol", ignoring case.
        /// </summary>
        public void Listar()
        {
            try
            {
                var query = clientes;
                if (!string.IsNullOrEmpty(busca.Text))
                {
                    query = query.Where(
                            l => l.Nombre.ToLower().Contains(busca.Text.ToLower()) ||
                            l.Direccion.ToLower().Contains(busca.Text.ToLower()));
                }
                if (estadoVisitaFiltro.HasValue)
                {
                    query = query.Where(
                            x => x.EstadoVisita == estadoVisitaFiltro.Value);
                }

                // Every ordering sorts by Dia first, so the groups come out in day order; Nombre
                // or Direccion only breaks ties, and any other setting falls back to Orden.
                if (ConfigApp.OrdenarClientes == OrdenDeClientes.Nombre)
                    query = query.OrderBy(c => c.Dia)
                        .ThenBy(c => c.Nombre);
                else
                    if (ConfigApp.OrdenarClientes == OrdenDeClientes.Direccion)
                    query = query.OrderBy(c => c.Dia)
                        .ThenBy(c => c.Direccion);
                else
                    query = query.OrderBy(c => c.Dia)
                        .ThenBy(c => c.Orden);

                // Groups are keyed by the day's description text, and each group keeps the sorted
                // order of its clients. The query is deferred, so it runs again whenever the list
                // or Any enumerates it.
                var lstGrouping = query
                    .GroupBy(
                        livro => App.DescripcionDiaSemana(livro.Dia))
                    .Select(grupos =>
                        new Group<string, Cliente>(grupos.Key, grupos)
                    );

                MyListView.ItemsSource = lstGrouping;

                if (lstGrouping.Any())
                {
                    MensajeListaVacia.IsVisible = false;
                }
                else
                {
                    // The message names rutaFiltro's day, even when a filter is what emptied the
                    // list.
                    MensajeListaVacia.Text = "No existen clientes a visitar para el día '" + rutaFiltro.DescripcionDiaSemana + "' y los filtros seleccionados.";
                    MensajeListaVacia.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error listando los cliente. -> " + ex.Message, "OK");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                ICloseApplication closer = null;
                closer = DependencyService.Get<ICloseApplication>();
                // When no platform service is registered, only the default back handling runs.
                if (closer != null)
                {
                    closer.closeApplication();
                }
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error saliendo de la pantalla. -> " + ex.Message, "OK");
                // Returning false leaves the back press to the default handling.
                return false;
            }
        }

        public void MostrarTotal()
        {
            try
            {
                // For example, 10 clients with 3 marked Cobrado give "10 clientes -> Cobrados: 3".
                HeaderText = (clientes.Count()).ToString() + " clientes -> Cobrados: " + clientes.Count(x => x.EstadoVisita == Cliente.EstadosDeVisita.Cobrado);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error mostrando total de clientes. -> " + ex.Message, "OK");
            }
        }

        public string HeaderText
        {
            get
            {
                return (string)GetValue(HeaderTextProperty);
            }
            set
            {
                SetValue(HeaderTextProperty, value);
            }
        }
    }
}
