/*
 * Same columns as Cobranza, stored in the CobranzasHistorial table.
 */
using RalraVan.Cobranzas.Model;
using Newtonsoft.Json;

namespace RalraVan.Cobranzas.Model
{
    [SQLite.Table("CobranzasHistorial")]
    public class CobranzaHistorial : Cobranza
    {
		public CobranzaHistorial()
		{}
    }
}
