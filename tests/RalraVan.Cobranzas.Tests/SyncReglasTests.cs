/*
 * Checks two sync rules without a server. RespuestaServidor must turn an HTTP error response into
 * a text message for each body shape it accepts, including a body that arrives late. Upload must
 * serialize only the marked members of a Cobranza, in a fixed order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Services.Sync;
using Xunit;

namespace RalraVan.Cobranzas.Tests
{
    public class SyncReglasTests
    {
        static string Error(HttpStatusCode estado, string cuerpo)
        {
            // Clears any context left on this thread, so the response is built with none.
            SynchronizationContext.SetSynchronizationContext(null);
            return new RespuestaServidor(new HttpResponseMessage(estado) { Content = new StringContent(cuerpo) }).ToString();
        }

        [Fact]
        public void RespuestaServidor_lee_las_tres_formas_de_error()
        {
            // A body with CodigoError and MensajeError becomes "MensajeError(Cod: CodigoError)".
            Assert.Equal("Cliente inexistente(Cod: 404)",
                Error(HttpStatusCode.NotFound, "{\"CodigoError\":\"404\",\"MensajeError\":\"Cliente inexistente\"}"));
            // An exception-shaped body is wrapped in "Error no controlado en servidor [[...]]",
            // with ExceptionMessage as the text and ExceptionType as the code.
            Assert.Equal("Error no controlado en servidor [[División por cero(Cod: System.DivideByZeroException)]]",
                Error(HttpStatusCode.InternalServerError, "{\"Message\":\"An error has occurred.\",\"ExceptionMessage\":\"División por cero\",\"ExceptionType\":\"System.DivideByZeroException\",\"StackTrace\":\"at x\"}"));
            // A body that is not JSON falls back to the status text and the enum name.
            Assert.Equal("Bad Gateway(Cod: BadGateway)", Error(HttpStatusCode.BadGateway, "<html>Bad Gateway</html>"));

            // A body that is still arriving is read before the message is built.
            Assert.Equal("Cobranza duplicada(Cod: 409)", new RespuestaServidor(new HttpResponseMessage(HttpStatusCode.Conflict)
                { Content = new CuerpoDemorado("{\"CodigoError\":\"409\",\"MensajeError\":\"Cobranza duplicada\"}") }).ToString());
        }

        /// <summary>
        /// Content that waits 100 ms before writing, so the body is not yet available when reading
        /// begins.
        /// </summary>
        class CuerpoDemorado : StringContent
        {
            public CuerpoDemorado(string cuerpo) : base(cuerpo) { }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                await Task.Delay(100);
                await base.SerializeToStreamAsync(stream, context);
            }
        }

        [Fact]
        public void Upload_envia_solo_los_miembros_marcados()
        {
            // IdCobranza, DescripcionAbrevTipoComp and IdCtaCteCobrada are set but must not appear
            // in the output.
            var json = Upload.ObtenerJsonSubida(new[] { new Cobranza { IdCobranza = 7, DescripcionAbrevTipoComp = "FC", IdCtaCteCobrada = 3, ImportePesos = 10.5m } });
            var campos = JArray.Parse(json)[0].Children<JProperty>().Select(p => p.Name);
            // The names and their order must match exactly, so adding, dropping or reordering a
            // marked member fails this test.
            Assert.Equal(new[] { "IdSucursal", "IdTipoComprobante", "Letra", "CentroEmisor", "NumeroComprobante", "CuotaNumero", "SaldoCuota",
                "ImportePesos", "IdCliente", "FechaCobro", "FechaEnvioWeb", "NombreCliente", "CodigoCliente", "Observaciones" }, campos);
            // The decimal is kept as 10.5 in the JSON.
            Assert.Equal(10.5m, JArray.Parse(json)[0]["ImportePesos"].Value<decimal>());
        }
    }
}
