/*
 * Reports the app's version text and its numeric build.
 */
namespace RalraVan.Cobranzas.Services
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
