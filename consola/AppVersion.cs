using RalraVan.Cobranzas.Services;

[assembly: Xamarin.Forms.Dependency(typeof(RalraVan.Cobranzas.Consola.AppVersion))]
namespace RalraVan.Cobranzas.Consola
{
    /// <summary>
    /// Version (major.minor.build) and build number (revision) of this program's assembly.
    /// </summary>
    public class AppVersion : IAppVersion
    {
        public string GetVersion()
        {
            return typeof(AppVersion).Assembly.GetName().Version.ToString(3);
        }

        public int GetBuild()
        {
            return typeof(AppVersion).Assembly.GetName().Version.Revision;
        }
    }
}
