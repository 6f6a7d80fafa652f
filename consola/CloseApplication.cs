using RalraVan.Cobranzas.Controller;

[assembly: Xamarin.Forms.Dependency(typeof(RalraVan.Cobranzas.Consola.CloseApplication))]
namespace RalraVan.Cobranzas.Consola
{
    /// <summary>
    /// Closes the app, which ends the program.
    /// </summary>
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            Xamarin.Forms.Application.Current.Quit();
        }
    }
}
