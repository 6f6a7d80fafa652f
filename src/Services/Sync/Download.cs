/*
 * Refreshes the local store of clients, route-client links and current accounts from the server.
 * Each Actualizar method awaits a GET on the shared ServerConecction instance. If the status is
 * not a success, it throws with the response's error text; otherwise it hands the JSON body to its
 * Insertar counterpart. That method deserializes the body into a list and passes it to the SQLite
 * service. The returned count is whatever that service's Planchar method reports.
 */
using Newtonsoft.Json;
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Services.Sqlite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalraVan.Cobranzas.Services.Sync
{
    class Download
    {
        public static async Task<int> ActualizarClientes()
        {
            RespuestaServidor respuesta = await ServerConecction.ServerAccess.GetJsonClientesAsync();
            if (respuesta.EsEstadoExitoso)
            {
                return InsertarClientesDesdeJson(respuesta.Contenido);
            }
            else
            {
                // The text comes from RespuestaServidor.ToString, which reports the server's
                // parsed error body when it holds a code or message, and otherwise the reason
                // phrase with the numeric status.
                throw new Exception("Error descargando clientes -> " + respuesta.ToString());
            }
        }

        public static int InsertarClientesDesdeJson(string datosCliente)
        {
            // Accepts any JSON array text, not only a downloaded body; a literal "null" body
            // deserializes to a null list, which is passed on as is.
            List<Cliente> clientes =  JsonConvert.DeserializeObject<List<Cliente>>(datosCliente);
            return SqliteService.DataService.PlancharClientes(clientes);
        }

        public static async Task<int> ActualizarRutasClientes()
        {
            RespuestaServidor respuesta = await ServerConecction.ServerAccess.GetJsonRutasClientesAsync();
            if (respuesta.EsEstadoExitoso)
            {
                return InsertarRutasClienteDesdeJson(respuesta.Contenido);
            }
            else
            {
                throw new Exception("Error descargando rutas/clientes -> " + respuesta.ToString());
            }
        }

        public static int InsertarRutasClienteDesdeJson(string datosRutaCliente)
        {
            List<RutaCliente> rutasCliente = JsonConvert.DeserializeObject<List<RutaCliente>>(datosRutaCliente);
            return SqliteService.DataService.PlancharRutasClientes(rutasCliente);
        }

        public static async Task<int> ActualizarCuentasCorrientes()
        {
            RespuestaServidor respuesta = await ServerConecction.ServerAccess.GetJsonCuentasCorrientesAsync();
            if (respuesta.EsEstadoExitoso)
            {
                return InsertarCuentasCorrientesDesdeJson(respuesta.Contenido);
            }
            else
            {
                throw new Exception("Error descargando cuentas corrientes -> " + respuesta.ToString());
            }
        }

        public static int InsertarCuentasCorrientesDesdeJson(string datosCtaCte)
        {
            List<CuentaCorriente> ctasCtes = JsonConvert.DeserializeObject<List<CuentaCorriente>>(datosCtaCte);
            return SqliteService.DataService.PlancharCuentasCorrientes(ctasCtes);
        }
    }
}
