/*
 * Client-to-route-day row in RutasClientes; Orden completes the RutaDiaOrden index.
 */
using SQLite;

namespace RalraVan.Cobranzas.Model
{
    [Table("RutasClientes")]
    public class RutaCliente : RutaDia
    {
        public RutaCliente() { }

        [Indexed("RutaDiaOrden", 2)]
        public int Orden { get; set; }

        public long IdCliente { get; set; }
    }
}
