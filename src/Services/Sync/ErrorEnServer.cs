using Newtonsoft.Json;
using System;

namespace RalraVan.Cobranzas.Services.Sync
{
    /// <summary>
    /// Matches an error body that already uses the CodigoError and MensajeError field names.
    /// </summary>
    public class ErrorControladoEnServer : ErrorEnServer
    {
        public override String CodigoError { get; set; }
        public override String MensajeError { get; set; }
    }

    public class ErrorEnServer
    {
        /// <summary>
        /// Código de error según el estandar HTTP devuelto por el servidor.
        /// </summary>
        public virtual String CodigoError { get; set; }
        /// <summary>
        /// Mensaje de error en el servidor.
        /// </summary>
        public virtual String MensajeError { get; set; }

        /// <summary>
        /// Devuelve el mensaje de error junto con su código.
        /// </summary>
        /// <returns>Un string con el mensaje y código del error en el servidor.</returns>
        public override string ToString()
        {
            return MensajeError + "(Cod: " + CodigoError + ")";
        }

        /// <summary>
        /// Valida el objeto para determinar si contiene información de errores del servidor.
        /// </summary>
        /// <returns>Verdadero si el objeto es válido.</returns>
        public virtual Boolean EsValido()
        {
            // One filled field is enough; an error with only a message still counts.
            return !String.IsNullOrEmpty(CodigoError) || !String.IsNullOrEmpty(MensajeError);
        }
    }

    /// <summary>
    /// Reads the fields of an unhandled server exception body and reports its type as the code and
    /// its message as the text.
    /// </summary>
    class ErrorNoControladoEnServer : ErrorEnServer
    {
        public String Message { get; set; }
        public String ExceptionMessage { get; set; }
        public String ExceptionType { get; set; }
        public String StackTrace { get; set; }

        public override String CodigoError { get => ExceptionType; set => ExceptionType = value; }
        public override String MensajeError { get => ExceptionMessage; set => ExceptionMessage = value; }

        public override string ToString()
        {
            return "Error no controlado en servidor [[" + base.ToString() + "]]";
        }
    }
}
