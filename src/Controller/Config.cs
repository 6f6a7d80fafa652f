/*
 * Holds the app's settings (client order, document order, server base URL and minutes between
 * upload runs) as one shared instance, saved as JSON in the Xamarin.Forms application properties
 * under the key ConfigApp. The ConfigApp getter loads it on first access through
 * RecuperarConfiguracion, which falls back to a default instance when nothing is stored or the
 * stored text cannot be read. Changes to that instance are written back only when
 * GuardarConfiguracion is called.
 */
using Newtonsoft.Json;
using RalraVan.Cobranzas.Services.Sqlite;
using System;
using Xamarin.Forms;

namespace RalraVan.Cobranzas.Controller
{
    public class Config
    {
        public enum OrdenDeClientes { Visita, Nombre, Direccion }
        public const OrdenDeClientes OrdenClientesPorDefecto = OrdenDeClientes.Visita;

        public enum OrdenDeComprobantes { Vencimiento, Emision }
        public const OrdenDeComprobantes OrdenComprobantesPorDefecto = OrdenDeComprobantes.Vencimiento;

        public OrdenDeClientes OrdenarClientes { get; set; }
        public OrdenDeComprobantes OrdenarComprobantes { get; set; }

        public const string DefaultURLServer = "http://cobros.example/webmovil/api/";
        public const int DefaultMinutosEntreEjecucionesSubidas = 60;

        public string URLServer { get; set; }
        public int MinutosEntreEjecucionesSubidas { get; set; }

        /// <summary>
        /// Json.NET runs this constructor before applying stored JSON, so any property absent from
        /// the saved text keeps these defaults.
        /// </summary>
        public Config()
        {
            OrdenarClientes = OrdenDeClientes.Visita;
            OrdenarComprobantes = OrdenDeComprobantes.Vencimiento;
            URLServer = DefaultURLServer;
            MinutosEntreEjecucionesSubidas = DefaultMinutosEntreEjecucionesSubidas;
        }

        static Config configApp;
        public static Config ConfigApp
        {
            get {
                if (configApp == null)
                    RecuperarConfiguracion();
                return configApp;
            }
        }

        public static void GuardarConfiguracion()
        {
            string jsonString = JsonConvert.SerializeObject(Config.configApp);
            // The key is added on the first save and overwritten afterwards, then Xamarin.Forms is
            // asked to persist the whole dictionary.
            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey("ConfigApp"))
			    Xamarin.Forms.Application.Current.Properties.Add("ConfigApp", jsonString);
			else
				Xamarin.Forms.Application.Current.Properties["ConfigApp"] = jsonString;
			Xamarin.Forms.Application.Current.SavePropertiesAsync();
		}

        public static void RecuperarConfiguracion()
        {
            // En caso de no encontrar ninguna configuracion recuperar la configuración por defecto
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ConfigApp"))
            {
                try {
                    // A stored value that is not a string becomes null through the as cast; that,
                    // like malformed JSON, throws and ends in the default instance below.
                    configApp = JsonConvert.DeserializeObject<Config>(Xamarin.Forms.Application.Current.Properties["ConfigApp"] as string );
                }
                catch (Exception)
                {
                    configApp = new Config();
                }
            } else
            {
                configApp = new Config();
            }
        }
    }


}
