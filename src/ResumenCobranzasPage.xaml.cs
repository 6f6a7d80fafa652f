/*
 * Shows per-client collection summaries from the SQLite data service in a list, with a footer of
 * collected, sent and unsent totals. Items is filled once in the constructor and is what the list
 * shows and the totals are summed from. Each time the page appears, the totals are recomputed and
 * a selected client whose total is zero is removed. Tapping a client opens that client's
 * collections page, and the back button replaces this page with the client list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Services.Sqlite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Environment = System.Environment;

namespace RalraVan.Cobranzas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumenCobranzasPage
    {
        public ObservableCollection<ResumenCobranzasCliente> Items { get; set; }
        public ResumenCobranzasPage()
        {
            try
            {
                InitializeComponent();
                // cargar el listado de los cobros realizados
                Items = new ObservableCollection<ResumenCobranzasCliente>(SqliteService.DataService.GetCobranzasPorCliente());
                MyListView.ItemsSource = Items;
                MyListView.ItemsSource = Items;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error inicializando el resumen de cobranzas -> " + ex.Message, "OK");
            }
        }

        private async void Handle_ItemTapped(object sender, EventArgs e)
        {
            // The context menu item also routes here; its click carries no item, so the client is
            // the menu item's BindingContext.
            var item = e is ItemTappedEventArgs tap ? tap.Item : ((BindableObject)sender).BindingContext;
            // A null item means there is no client to open, so nothing is pushed.
            if (item == null)
                return;

            try
            {
                // The client instance from the list is handed to the next page, so OnAppearing
                // later reads its MontoTotal from this same object.
                await Navigation.PushAsync(new CobrosRealizados((ResumenCobranzasCliente)item));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Error ingresando a las cobranzas del cliente -> " + ex.Message, "OK");
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                MostrarTotal();

                // The selection is still set when the page reappears after a tap, so a client
                // whose total is now 0 is dropped. The totals above are unaffected, since that
                // client adds 0 to each sum.
                if (MyListView.SelectedItem != null && ((ResumenCobranzasCliente)MyListView.SelectedItem).MontoTotal == 0)
                {
                    Items.Remove((ResumenCobranzasCliente)MyListView.SelectedItem);
                }
                // Clearing the selection lets the same client be tapped again and keeps the next
                // OnAppearing from re-checking it.
                MyListView.SelectedItem = null;
                MyListView.ItemsSource = Items; 
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error mostrando totales y revisando selección -> " + ex.Message, "OK");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true below consumes the back press, so the default pop does not also
                // run after the client list is pushed and this page is removed.
                Navigation.PushAsync(new ClientesListPage());
                Navigation.RemovePage(this);
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error saliendo de la pantalla -> " + ex.Message, "OK");
                return false;
            }
        }

        void MostrarTotal()
        {
            try
            {
                // Formatting with "#0.00" and parsing back rounds to two decimals, for example
                // 12.344 becomes 12.34. A negative sum such as -5 is shown as 0.
                var sumaTotal = decimal.Parse(Items.Sum(x => x.MontoTotal).ToString("#0.00"));
                if (sumaTotal <= 0) { sumaTotal = 0; }
                var totalEnviado = decimal.Parse(Items.Sum(x => x.MontoEnviado).ToString("#0.00"));
                if (totalEnviado <= 0) { totalEnviado = 0; }
                var totalNoEnviado = decimal.Parse(Items.Sum(x => x.MontoNoEnviado).ToString("#0.00"));
                if (totalNoEnviado <= 0) { totalNoEnviado = 0; }

                TotalCobrado.Text = $"Total Cobrado: $ {sumaTotal}{Environment.NewLine}Enviado: $ {totalEnviado}{Environment.NewLine}No Enviado: $ {totalNoEnviado}";
            }
            catch (Exception ex)
            {
                TotalCobrado.Text = "Error calculando los totales -> " + ex.Message;
            }
        }
    }
}
