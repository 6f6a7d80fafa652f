/*
 * A payment record kept by sqlite-net in the Cobranzas table. It is serialized opt-in, so only
 * members marked JsonProperty go into JSON. The local key, IdCobranza, is not one of them, and
 * neither are DescripcionAbrevTipoComp, IdCtaCteCobrada and the computed flags. Upload state comes
 * only from FechaEnvioWeb.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace RalraVan.Cobranzas.Model
{
    [Table("Cobranzas")]
    [JsonObject(MemberSerialization.OptIn)]
    public class Cobranza
    {
        public Cobranza()
        {
            this.seleccionado = false;
        }

        [PrimaryKey, AutoIncrement]
        public int IdCobranza { get; set; }

		[JsonProperty]
		public int IdSucursal { get; set; }

        [JsonProperty]
        [MaxLength(15)]
        public string IdTipoComprobante { get; set; }

        [MaxLength(10)]
        public string DescripcionAbrevTipoComp { get; set; }

        [JsonProperty]
        [MaxLength(1)]
        public string Letra { get; set; }

        [JsonProperty]
        public int CentroEmisor { get; set; }

        [JsonProperty]
        public long NumeroComprobante { get; set; }

        [JsonProperty]
        public int CuotaNumero { get; set; }

        [JsonProperty]
        public decimal SaldoCuota { get; set; }

        [JsonProperty]
        public decimal ImportePesos { get; set; }

        /// <summary>
        /// The composite index CobranzasClientes covers (IdCliente, FechaCobro) in that order.
        /// </summary>
        [JsonProperty]
        [Indexed("CobranzasClientes", 0)]
        public long IdCliente { get; set; }

        [JsonProperty]
        [Indexed("CobranzasClientes", 1)]
        public DateTime FechaCobro { get; set; }

        [JsonProperty]
        [DefaultValue(null)]
        public DateTime? FechaEnvioWeb { get; set; }

        [JsonProperty]
        [MaxLength(100)]
        public string NombreCliente { get; set; }
        
		[JsonProperty]
		public long CodigoCliente { get; set; }

        [JsonProperty]
        [MaxLength(100)]
        public string Observaciones { get; set; }

        [DefaultValue(null)]
        public int IdCtaCteCobrada { get; set; }

        /// <summary>
        /// Sent means FechaEnvioWeb is set. Modificable is its inverse, so a record is editable
        /// only while this date is null.
        /// </summary>
        [Ignore]
        public bool Enviado { get { return this.FechaEnvioWeb != null; } }

        [Ignore]
        public bool Modificable { get { return !Enviado; } }

        /// <summary>
        /// Returns the instance itself.
        /// </summary>
        [Ignore]
        public Cobranza Data { get { return this; } }

        private bool seleccionado;
        [Ignore]
        public bool Selected { get { return this.seleccionado; } set { this.seleccionado = value; } }

        public override string ToString() {
            // Example: FC, A, 123, cuota 2, 1500.5 gives "FC A - Nº123 / 2 - Importe: $1500.50".
            // The decimal separator follows the current culture.
            return string.Format("{0} {1} - Nº{2} / {3} - Importe: ${4}", 
                    this.DescripcionAbrevTipoComp, 
                    this.Letra,
                    this.NumeroComprobante,
                    this.CuotaNumero,
                    this.ImportePesos.ToString("#0.00"));
        }
        [Ignore]
        public string ResumenDatos { get {
                return ToString();
            } 
        }
    }
}
