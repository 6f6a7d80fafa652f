/*
 * Supplies the file path where the SQLite database lives.
 */
namespace RalraVan.Cobranzas.Services.Sqlite
{
    public interface IPathService
    {
        string GetDatabasePath();
    }
}
