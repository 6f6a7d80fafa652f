// Stand-in for the collections web API, which can't be had here. Under /webmovil/api/:
// GET Clientes, RutasClientes and CuentasCorrientes return the lists read at start from the data
// folder (datos/ beside it, or --datos DIR); POST Cobranzas prints each collection and lowers the
// balance of its instalment in memory (a paid one is no longer listed). Nothing is written back.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servidor
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Crear(args).Run();
        }

        public static WebApplication Crear(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            string datos = builder.Configuration["datos"] ?? Path.Combine(AppContext.BaseDirectory, "datos");
            JsonArray Leer(string nombre) => JsonNode.Parse(File.ReadAllText(Path.Combine(datos, nombre + ".json"))).AsArray();
            var clientes = Leer("Clientes");
            var rutas = Leer("RutasClientes");
            var cuentas = Leer("CuentasCorrientes");
            var candado = new object();
            var legible = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            IResult Lista(JsonArray lista)
            {
                lock (candado)
                    return Results.Text(lista.ToJsonString(), "application/json");
            }

            app.MapGet("/webmovil/api/Clientes", () => Lista(clientes));
            app.MapGet("/webmovil/api/RutasClientes", () => Lista(rutas));
            app.MapGet("/webmovil/api/CuentasCorrientes", () => Lista(cuentas));
            app.MapPost("/webmovil/api/Cobranzas", (JsonArray cobranzas) =>
            {
                string[] claves = { "IdSucursal", "IdTipoComprobante", "Letra", "CentroEmisor", "NumeroComprobante", "CuotaNumero" };
                lock (candado)
                {
                    foreach (var cobranza in cobranzas)
                    {
                        Console.WriteLine("Cobranza recibida: " + cobranza.ToJsonString(legible));
                        var cuota = cuentas.FirstOrDefault(c => claves.All(k => c[k]?.ToJsonString() == cobranza[k]?.ToJsonString()));
                        if (cuota == null)
                            continue;
                        decimal saldo = cuota["SaldoCuota"].GetValue<decimal>() - cobranza["ImportePesos"].GetValue<decimal>();
                        if (saldo > 0)
                            cuota["SaldoCuota"] = saldo;
                        else
                            cuentas.Remove(cuota);
                    }
                }
                return Results.Ok();
            });
            return app;
        }
    }
}
