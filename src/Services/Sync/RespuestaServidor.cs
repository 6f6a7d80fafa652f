using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace RalraVan.Cobranzas.Services.Sync
{
    /// <summary>
    /// Wraps one HTTP reply: status, text body on success, and parsed error details on failure.
    /// </summary>
    class RespuestaServidor
    {
        public Boolean EsEstadoExitoso { get; set; }   //Verdadero si es exitoso.
        public int CodigoEstado { get; set; }   //Corresponde al código de estado HTTP del hosting.
        public String Mensaje { get; set; }   //Corresponde al mensaje del estado HTTP.
        public String Contenido { get; set; }  //Será el json del contenido serializado.
        public ErrorEnServer ErrorRespuesta { get; set; } //Si ocurrió un error en el servidor, lo obtiene del contenido HTTP.

        public RespuestaServidor(HttpResponseMessage fromHttp)
        {
            EsEstadoExitoso = fromHttp.IsSuccessStatusCode;
            CodigoEstado = (int)fromHttp.StatusCode;
            Mensaje = fromHttp.ReasonPhrase;
            CargarErrorRespuesta(fromHttp);
        }

        /// <summary>
        /// Reads the error body before the constructor returns, so ErrorRespuesta is set by the
        /// time ToString is called.
        /// </summary>
        public void CargarErrorRespuesta(HttpResponseMessage fromHttp)
        {
            if (fromHttp.IsSuccessStatusCode)
            {
                ErrorRespuesta = null;
            } else
            {
                try
                {
                    String mensajeError = fromHttp.Content.ReadAsStringAsync().Result;
                    // Error parsing runs from the most specific form to the least: the handled
                    // error shape, then the exception shape, then the bare HTTP status and reason.
                    // The first valid result wins.
                    ErrorRespuesta = JsonConvert.DeserializeObject<ErrorControladoEnServer>(mensajeError);
                    if (ErrorRespuesta == null || !ErrorRespuesta.EsValido())
                    {
                        ErrorRespuesta = JsonConvert.DeserializeObject<ErrorNoControladoEnServer>(mensajeError);
                    }
                    if (ErrorRespuesta == null || !ErrorRespuesta.EsValido())
                    {
                        ErrorRespuesta = new ErrorEnServer() { CodigoError = fromHttp.StatusCode.ToString(), 
                                                                MensajeError = fromHttp.ReasonPhrase};
                    }
                    
                }
                catch(Exception)
                {
                    ErrorRespuesta = new ErrorEnServer() { CodigoError = fromHttp.StatusCode.ToString(),
                        MensajeError = fromHttp.ReasonPhrase };
                }
            }
        }
        public override string ToString()
        {
            // Without valid error details this falls back to the status text, e.g. "Not Found(Cod:
            // 404)".
            if (ErrorRespuesta != null && ErrorRespuesta.EsValido())
            {
                return ErrorRespuesta.ToString();
            } else
            {
                return Mensaje + "(Cod: " + CodigoEstado.ToString() + ")";
            }
        }
    }
}
