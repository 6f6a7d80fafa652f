/*
 * One instalment of a client's account statement, stored by sqlite-net in CuentasCorrientes.
 * CobradoCuota and Pagado raise PropertyChanged so bound views refresh when an amount is collected
 * or the instalment is marked paid. The other fields are plain values from the document and its
 * due date.
 */
using System.ComponentModel;
using SQLite;
using Xamarin.Forms;
using System;

namespace RalraVan.Cobranzas.Model
{
    [Table("CuentasCorrientes")]
    public class CuentaCorriente : INotifyPropertyChanged
    {
        public CuentaCorriente()
        {

		}

        [PrimaryKey, AutoIncrement]
        public int IdCtaCte { get; set; }
		public int IdSucursal { get; set; }

		[MaxLength(15)]
        public string IdTipoComprobante { get; set; }

        [MaxLength(1)]
        public string Letra { get; set; }

        public int CentroEmisor { get; set; }
        public long NumeroComprobante { get; set; }

        public int CuotaNumero { get; set; }

        [MaxLength(10)]
        public string DescripcionAbrevTipoComp { get; set; }

        public DateTime Fecha { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public decimal ImporteCuota { get; set; }
        public decimal SaldoCuota { get; set; }

        private decimal _cobradoCuota;

        /// <summary>
        /// The getter rounds to two decimals using banker's rounding, so a stored 10.005 reads as
        /// 10.00 and 10.015 reads as 10.02. The field keeps full precision, but every read,
        /// including bindings, sees the rounded value.
        /// </summary>
        public decimal CobradoCuota
        {
            get
            {
                return Math.Round(_cobradoCuota, 2); }
            set
            {
                this._cobradoCuota = value;
                OnPropertyChanged("CobradoCuota");
            }
        }

        [MaxLength(60)]
        public string NombrePrimerProducto { get; set; }

        /// <summary>
        /// The composite index CtaCteClientes covers (IdCliente, Pagado), which fits lookups of one
        /// client's instalments by paid state.
        /// </summary>
        [Indexed("CtaCteClientes", 0)]
        public long IdCliente { get; set; }

        bool pagado;
        [Indexed("CtaCteClientes", 1)]
        [DefaultValue(false)]
        public bool Pagado
        {
            get { return pagado; }
            set
            {
                pagado = value;
                OnPropertyChanged("Pagado");
            }
        }

        public override string ToString() { 
            // Example: FC A 123, cuota 1, 200, due 5 March, product X gives "FC A - Nº123 / 1 -
            // Importe: $200.00 - Vto: 05/03 / X".
            return string.Format("{0} {1} - Nº{2} / {3} - Importe: ${4} - Vto: {5} / {6}", 
                    this.DescripcionAbrevTipoComp, 
                    this.Letra,
                    this.NumeroComprobante,
                    this.CuotaNumero,
                    this.ImporteCuota.ToString("#0.00"),
                    this.FechaVencimiento.ToString("dd/MM"),
                    this.NombrePrimerProducto);
        }

        [Ignore]
        public string ResumenDatos { get {
            return ToString(); 
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
