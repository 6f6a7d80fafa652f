/*
 * Per-client collection totals for display. MontoTotal and InfoMonto are computed from the sent
 * and unsent amounts.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace RalraVan.Cobranzas.Model
{
    public class ResumenCobranzasCliente : INotifyPropertyChanged
    { 
        public ResumenCobranzasCliente() {}

        
        public long IdCliente { get; set; }
        public long CodigoCliente { get; set; }
        public string Nombre { get; set; }
        public decimal MontoEnviado { get; set; }

        private decimal montoNoEnviado;
        public decimal MontoNoEnviado {
            get { return montoNoEnviado; }
            // MontoTotal and InfoMonto depend on this value, so all three are announced. Setting
            // MontoEnviado raises nothing, so it should be set before binding.
            set { montoNoEnviado = value; OnPropertyChanged("MontoNoEnviado"); OnPropertyChanged("MontoTotal"); OnPropertyChanged("InfoMonto"); }
        }

        public decimal MontoTotal { get { return MontoEnviado + MontoNoEnviado; } }

        public string InfoMonto { 
            // Example: sent 100, unsent 50.5 gives "$150.50 (Enviado: $100.00 - No Enviado:
            // $50.50)".
            get { return "$" + MontoTotal.ToString("#0.00") + " (Enviado: $" + MontoEnviado.ToString("#0.00") + " - No Enviado: $" + MontoNoEnviado.ToString("#0.00") + ")"; } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
