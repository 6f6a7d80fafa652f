/*
 * Contract for an object that closes the running application.
 */
namespace RalraVan.Cobranzas.Controller
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
