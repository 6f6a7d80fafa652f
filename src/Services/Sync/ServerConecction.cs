/*
 * Wraps one HttpClient that fetches client, route-client and current-account JSON from the
 * configured server and posts collected payments. The static ServerAccess property creates the
 * instance on first use and reuses it afterwards, so the device and version headers set in the
 * constructor go on every request. Each GET wraps the response in RespuestaServidor and copies the
 * body into Contenido only on success. The POST returns the wrapped status without reading the
 * body.
 */
using Newtonsoft.Json;
using RalraVan.Cobranzas.Model;
using static RalraVan.Cobranzas.Controller.Config;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RalraVan.Cobranzas.Services.Sync
{
    class ServerConecction
    {
        HttpClient webClient;

        private static ServerConecction serverAccess;

        public static ServerConecction ServerAccess
        {
            get
            {
                if (serverAccess == null)
                {
                    serverAccess = new ServerConecction();
                }
                return serverAccess;
            }
        }

        public ServerConecction()
        {
            webClient = new HttpClient();
            // Caps buffered response bodies at 256000 bytes; a larger body makes GetAsync throw
            // instead of returning a truncated body.
            webClient.MaxResponseContentBufferSize = 256000;
            webClient.DefaultRequestHeaders.Add("DeviceId", App.IdentificacionUnica());
            webClient.DefaultRequestHeaders.Add("Version", "Android: " + App.Version() + "(Build:" + App.Build() + ")");
        }

        public async Task<RespuestaServidor> GetJsonClientesAsync()
        {
            // URLServer is concatenated directly, so it must end with the separator before the
            // resource name; for example, a base ending in "/api/" yields the path
            // "/api/Clientes".
            Uri uri = new Uri(ConfigApp.URLServer + "Clientes");

            HttpResponseMessage msg = await webClient.GetAsync(uri);

            // The wrapper is built before the body is read because, on a failed status, its
            // constructor reads the body itself to parse the server's error, leaving Contenido
            // null.
            RespuestaServidor respuesta = new RespuestaServidor(msg);

            if (msg.IsSuccessStatusCode)
            {
                respuesta.Contenido = await msg.Content.ReadAsStringAsync();
            }

            return respuesta;
        }

        public async Task<RespuestaServidor> GetJsonCuentasCorrientesAsync()
        {
            Uri uri = new Uri(ConfigApp.URLServer + "CuentasCorrientes");

            HttpResponseMessage msg = await webClient.GetAsync(uri);

            RespuestaServidor respuesta = new RespuestaServidor(msg);

            if (msg.IsSuccessStatusCode)
            {
                respuesta.Contenido = await msg.Content.ReadAsStringAsync();
            }

            return respuesta;
        }

        public async Task<RespuestaServidor> GetJsonRutasClientesAsync()
        {
            Uri uri = new Uri(ConfigApp.URLServer + "RutasClientes");

            HttpResponseMessage msg = await webClient.GetAsync(uri);

            RespuestaServidor respuesta = new RespuestaServidor(msg);

            if (msg.IsSuccessStatusCode)
            {
                respuesta.Contenido = await msg.Content.ReadAsStringAsync();
            }

            return respuesta;
        }

        public async Task<RespuestaServidor> EnviarCobranzasAsync(string jsonCobranzas)
        {
            Uri uri = new Uri(ConfigApp.URLServer + "Cobranzas");

            var content = new StringContent(jsonCobranzas, Encoding.UTF8, "application/json");
            HttpResponseMessage msg = await webClient.PostAsync(uri, content);

            return new RespuestaServidor(msg);
        }
    }
}
