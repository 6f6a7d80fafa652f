/*
 * Client record mapped by sqlite-net to the Clientes table and read from JSON. Contact and
 * identity fields are persisted. Visit state, day and order are marked Ignore and exist only in
 * memory. Only EstadoVisita raises PropertyChanged.
 */
using Newtonsoft.Json;
using RalraVan.Cobranzas.Controller;
using SQLite;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Plugin.DeviceInfo;

namespace RalraVan.Cobranzas.Model
{
    [Table("Clientes")]
    public class Cliente : INotifyPropertyChanged
    {
        public Cliente() { }
        
        private long _idCliente;
        [PrimaryKey]
        public long IdCliente {
            get { return _idCliente; }
            set { this._idCliente = value; }
        }

        private long _codigoCliente;
        public long CodigoCliente
        {
            get { return _codigoCliente; }
            set { _codigoCliente = value; }
        }

        private string _nombre;
        /// <summary>
        /// The same name, NombreCliente, is used for both the JSON key and the table column, while
        /// the property is called Nombre.
        /// </summary>
        [JsonProperty("NombreCliente")]
        [Column("NombreCliente")]
        [MaxLength(100)]
        public string Nombre {
            get { return _nombre; }
            set { _nombre = value; }
        }

        private string _direccion;
        [MaxLength(50)]
        public string Direccion {
            get { return _direccion; }
            set { _direccion = value; }
        }

        [MaxLength(50)]
        public string Localidad { get; set; }
        [MaxLength(100)]
        public string Telefono { get; set; }
        [MaxLength(100)]
        public string Celular { get; set; }
        [MaxLength(13)]
        public string Cuit { get; set; }
        [MaxLength(100)]
        public string NombreVendedor { get; set; }

        /// <summary>
        /// Not stored, so every client loaded from the table starts as NoCobrado until code sets
        /// the state.
        /// </summary>
        private EstadosDeVisita _estadoVisita = EstadosDeVisita.NoCobrado;
        [Ignore]
        public EstadosDeVisita EstadoVisita
        {
            get { return this._estadoVisita; }
            set { this._estadoVisita = value; OnPropertyChanged("EstadoVisita"); }
        }

        /// <summary>
        /// Dia and Orden are not columns here and must be filled by whoever loads the client.
        /// </summary>
        [Ignore]
        public int Dia { get; set; }

        [Ignore]
        public int Orden { get; set; }

        [Ignore]
        public string InfoFull { get
            {
                // Null fields become empty text after their labels, e.g. "Telefono: " followed by
                // a line break.
                return "Nombre: " + Nombre + Environment.NewLine + "Direccion: " + Direccion + Environment.NewLine + "Telefono: " + Telefono + Environment.NewLine + "Celular: " + Celular;
            } }

        public enum EstadosDeVisita
        {
            Cobrado = 0,
            NoCobrado = 1
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
