/*
 * Builds the SQLite database path: Cobranzas.db3 inside a folder named after the App assembly,
 * under the user's local application data folder.
 */
using System;
using System.IO;
using RalraVan.Cobranzas.Services.Sqlite;

[assembly: Xamarin.Forms.Dependency(typeof(RalraVan.Cobranzas.Consola.PathService))]
namespace RalraVan.Cobranzas.Consola
{
    /// <summary>
    /// The SQLite file in this user's application data folder.
    /// </summary>
    public class PathService : IPathService
    {
        public string GetDatabasePath()
        {
            string carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), typeof(App).Assembly.GetName().Name);
            // Creates the folder when it is missing and does nothing when it already exists.
            Directory.CreateDirectory(carpeta);
            return Path.Combine(carpeta, "Cobranzas.db3");
        }
    }
}
