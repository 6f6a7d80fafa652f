using RalraVan.Cobranzas.Services.Sqlite;
using System;
using System.Collections.Generic;
using RalraVan.Cobranzas.Model;
using System.ComponentModel;

namespace RalraVan.Cobranzas.Controller
{
    class MenuAplicacion : INotifyPropertyChanged
    {
        static MenuAplicacion menu;

        private List<MasterPageItem> _itemsMenuaAplicacion;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public static MenuAplicacion Menu
        {
            get
            {
                // The first access creates the instance and fills it right away, so callers always
                // get a built list, even if the database read failed.
                if (menu == null)
                {
                    menu = new MenuAplicacion();
                    menu.RegenerarMenu();
                }
                return menu;
            }
        }

        public MenuAplicacion() { }

        public List<MasterPageItem> ItemsMenuAplicacion
        {
            get { return _itemsMenuaAplicacion; }
            set { _itemsMenuaAplicacion = value; }
        }

        /// <summary>
        /// Returns true only when every row was added. The list is replaced at the start, so a
        /// failed call never keeps the previous menu.
        /// </summary>
        public bool RegenerarMenu()
        {
            bool generadoRutasClientes = false;
            _itemsMenuaAplicacion = new List<MasterPageItem>();
            try
            {
                RutaDia rutaDiaAnterior = null;
                foreach (RutaDia ruta in SqliteService.DataService.GetRutas())
                {
                    if (rutaDiaAnterior == null || ruta.IdRuta != rutaDiaAnterior.IdRuta)
                    {
                        // A title row has no TargetType, so it opens no page.
                        _itemsMenuaAplicacion.Add(new MasterPageItem { Title = ruta.NombreRuta, TargetType = null });
                        _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "       " + "Todos", TargetType = typeof(ClientesListPage),
                            Args=new object[]{ new RutaDia() { IdRuta = ruta.IdRuta, NombreRuta = ruta.NombreRuta, Dia = RutaDia.TodosLosDias } } });
                        rutaDiaAnterior = ruta;
                    }

                    _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "       " + ruta.DescripcionDiaSemana, TargetType = typeof(ClientesListPage), Args = new object[] { ruta } });
                }
                generadoRutasClientes = true;

                _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "Resumen Cobranzas", TargetType = typeof(ResumenCobranzasPage), Args = null });
                _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "Sincronización", TargetType = typeof(SincronizacionPage), Args = null });
                _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "Configuración", TargetType = typeof(ConfiguracionPage), Args = null });
                OnPropertyChanged("ItemsMenuAplicacion");

                return true; // generado correctamente

            } catch (Exception) {
                // If reading the routes failed, the rows added so far are kept and the fixed pages
                // are still appended, so navigation stays usable. A failure after that point
                // returns false without notifying.
                if (!generadoRutasClientes) {
                    _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "Resumen Cobranzas", TargetType = typeof(ResumenCobranzasPage), Args = null });
                    _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "Sincronización", TargetType = typeof(SincronizacionPage), Args = null });
                    _itemsMenuaAplicacion.Add(new MasterPageItem { Title = "Configuración", TargetType = typeof(ConfiguracionPage), Args = null });
                    OnPropertyChanged("ItemsMenuAplicacion");
					return false; // retorno false, ya que el menu no se pudo generar al 100% por una excepcion
				}
				else
					return false;
            }
        }
    }
}
