/*
 * Drives the synchronization screen, where separate buttons wipe the local database, upload
 * pending payments and download fresh data. The three handlers share operacionEjecutando as a busy
 * flag. A button pressed while another operation is awaiting is refused with a message naming the
 * running operation. The flag and the wait spinner are reset in finally on every exit path.
 * Successful wipes and downloads rebuild the app menu, and the back button replaces this page with
 * the client list.
 */
using RalraVan.Cobranzas.Controller;
using RalraVan.Cobranzas.Services.Sqlite;
using RalraVan.Cobranzas.Services.Sync;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraVan.Cobranzas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SincronizacionPage : ContentPage
    {
        /// <summary>
        /// Null or empty means idle; otherwise it holds the readable name of the running operation,
        /// which is shown in the refusal message.
        /// </summary>
        private string operacionEjecutando = null;

        public SincronizacionPage ()
		{
			InitializeComponent ();
            IdDispositivo.Text = "ID de Dispositivo: " + App.IdentificacionUnica();
        }

        async void OnLimpiarRutasClicked(object sender, EventArgs args)
        {
            // The check and the assignment both happen before the first await, so a second tap
            // arriving during the dialogs sees the flag already set.
            if (String.IsNullOrEmpty(operacionEjecutando))
            {
                operacionEjecutando = "limpieza de rutas";
                // Activamos el circulo de espera 
                Espera.IsVisible = true;
                try
                {
                    // Confirmamos con el usuario borrar la base de datos
                    bool userRes = await DisplayAlert("Confirmar", "¿Está seguro que desea eliminar toda información de la aplicación? Esta acción no puede deshacerse.", "Sí", "No");
                    // When unsent payments exist, both confirmations must be accepted; when there
                    // are none, the first answer alone decides.
                    if (userRes)
                    {
                        if (SqliteService.DataService.ExistenCobranzasNoEnviadas())
                        {
                            userRes = await DisplayAlert("Confirmar", "Existen cobranzas que no fueron enviadas al servidor. ¿Está seguro que desea continuar y eliminarlas? Esas cobranzas se perderán para siempre.", "Sí", "No");
                        }
                        if (userRes)
                        {
                            SqliteService.DataService.ReiniciarBaseDesdeCero();
                            MenuAplicacion.Menu.RegenerarMenu();
                            await DisplayAlert("Acción", "Se han eliminado todos los registros de la base de datos. Deberá actualizar datos para continuar utilizando el sistema.", "OK");
                            // Returning here still runs finally, which clears the flag and hides
                            // the spinner.
                            return;
                        }
                        else
                        {
                            // Only a refusal of the second, unsent-payments dialog reaches this
                            // message; declining the first dialog exits without any alert.
                            await DisplayAlert("Cancelado", "Se canceló la operación por el usuario.", "OK");
                        }
                    }
                }
                catch (Exception e)
                {
                    await DisplayAlert("Acción", "Ocurrió un error inesperado eliminando los registros de la base de datos. -> " + e.Message, "OK");
                }
                finally
                {
                    operacionEjecutando = null;
                    // Desactivamos el circulo de espera 
                    Espera.IsVisible = false;
                }
            } else
            {
                await DisplayAlert("Error", "Se está ejecutando una operación de " + operacionEjecutando + ". Por favor espere que finalice y vuelva a intentar.", "OK");
            }
        }

        async void OnEnviarCobranzasClicked(object sender, EventArgs args)
        {
            if (String.IsNullOrEmpty(operacionEjecutando))
            {
                operacionEjecutando = "envio de cobranzas";
                // Activamos el circulo de espera 
                Espera.IsVisible = true;
                try
                {
                    int totalCobranzasEnviadas = 0;
                    totalCobranzasEnviadas = await Sincronizador.SubirDatos();
                    // A zero count from SubirDatos is treated as nothing pending, not as a
                    // failure; failures arrive as exceptions and are caught below.
                    if (totalCobranzasEnviadas == 0)
                    {
                        await DisplayAlert("Mensaje", "No existen Cobranzas pendientes para enviar al servidor.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Información", "Se enviaron " + totalCobranzasEnviadas + " registros.", "OK");
                    }
                }
                catch (Exception e)
                {
                    await DisplayAlert("Error", "Error enviando las cobranzas -> " + e.Message, "OK");
                }
                finally
                {
                    operacionEjecutando = null;
                    // Desactivamos el circulo de espera 
                    Espera.IsVisible = false;
                }
            }
            else
            {
                await DisplayAlert("Error", "Se está ejecutando una operación de " + operacionEjecutando + ". Por favor espere que finalice y vuelva a intentar.", "OK");
            }
        }

        async void OnActualizarDatosClicked(object sender, EventArgs args)
        {
            if (String.IsNullOrEmpty(operacionEjecutando))
            {
                operacionEjecutando = "actualización de información";
                // Activamos el circulo de espera 
                Espera.IsVisible = true;
                try
                {
                    // Validamos no tener cobranzas que no se enviaron al servidor
                    if (SqliteService.DataService.ExistenCobranzasNoEnviadas())
                    {
                        await DisplayAlert("Error", "Existen cobranzas no enviadas. Envíelas y luego vuelva a intentar actualizar los datos", "OK");
                    }
                    else
                    {
                        int totalRegistrosActualizados = await Sincronizador.ActualizarDatos();
                        await DisplayAlert("Acción", "Se descargaron " + totalRegistrosActualizados + " registros.", "OK");
                        // Runs after the alert is dismissed, so the menu is rebuilt only once the
                        // user has acknowledged the download count.
                        MenuAplicacion.Menu.RegenerarMenu();
                    }
                }
                catch (Exception e)
                {
                    await DisplayAlert("Acción", "Error actualizando la base de datos -> " + e.Message, "OK");
                }
                finally
                {
                    operacionEjecutando = null;
                    // Desactivamos el circulo de espera 
                    Espera.IsVisible = false;
                }
            } else 
            {
                await DisplayAlert("Error", "Se está ejecutando una operación de " + operacionEjecutando + ". Por favor espere que finalice y vuelva a intentar.", "OK");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Pushes the client list and then removes this page, so the back button swaps
                // screens instead of popping back to the previous one. Returning true marks the
                // back press as handled.
                Navigation.PushAsync(new ClientesListPage());
                Navigation.RemovePage(this);
                return true;
            }
            catch (Exception e)
            {
                // The alert is not awaited because this override must return synchronously;
                // returning false lets the default back navigation run.
                DisplayAlert("Error", "Error saliendo de la pantalla -> " + e.Message, "OK");
                return false;
            }
        }
    }
}
