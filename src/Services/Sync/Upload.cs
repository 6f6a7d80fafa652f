/*
 * Serializes a set of collections into the single JSON string that the upload sends to the server.
 */
using RalraVan.Cobranzas.Model;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalraVan.Cobranzas.Services.Sync
{
    class Upload
    {
        public static string ObtenerJsonSubida(IEnumerable<Cobranza> cobranzas)
        {
            string cobranzasSer = JsonConvert.SerializeObject(cobranzas);
            return cobranzasSer;
        }
    }
}
