/*
 * Runs the master-detail shell, swapping the detail pane for a new page whenever a menu item in
 * the master page's list is selected. Each page is built by reflection from the item's target
 * type, with the item's arguments when it has any, then wrapped in a navigation page. Errors
 * during start-up or page creation are shown as alerts rather than thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraVan.Cobranzas
{
	public partial class MainPage : MasterDetailPage
	{
        public MainPage()
        {
            try
            {
                InitializeComponent();
                masterPage.ListView.ItemSelected += OnItemSelected;                
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Error iniciando Master Page. -> " + ex.Message, "OK");
            }
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {            
            var item = e.SelectedItem as MasterPageItem;
            // Clearing the selection raises ItemSelected again with a null item, which this check
            // ignores.
            if (item != null && item.TargetType != null)
            {
                try {
                    if(item.Args == null)
                    {
                        Detail = new NavigationPage((Page) Activator.CreateInstance(item.TargetType));                    
                        // Only argument-less items are deselected, so selecting an item with
                        // arguments again fires no new event until another item is chosen.
                        masterPage.ListView.SelectedItem = null;
                    }
                    else
                    {
                        // Needs a constructor that matches Args; otherwise the exception is shown
                        // as an alert.
                        Detail = new NavigationPage((Page) Activator.CreateInstance(item.TargetType, item.Args));
                    }                
                    // Hides the menu so the new page is visible.
                    IsPresented = false;
                }
	            catch (Exception ex)
	            {
                    DisplayAlert("Error", "Error inicializando pantalla asociada al item de menu. -> " + ex.Message, "OK");
                }
			}
        }
	}
}
