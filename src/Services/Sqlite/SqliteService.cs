using System;
using System.Collections.Generic;
using System.Linq;
using RalraVan.Cobranzas.Controller;
using RalraVan.Cobranzas.Model;
using SQLite;
using Xamarin.Forms;

namespace RalraVan.Cobranzas.Services.Sqlite
{
    /// <summary>
    /// Wraps the single SQLite connection of the app; reach it through DataService.
    /// </summary>
    class SqliteService
    {
        private SQLiteConnection _sqlCon;

        private static SqliteService _dataService;
        /// <summary>
        /// Lazy singleton without locking; two threads reaching it first at the same time could
        /// each open a connection.
        /// </summary>
        public static SqliteService DataService
        {
            get
            {
                if (_dataService == null)
                {
                    _dataService = new SqliteService();
                }
                return _dataService;
            }
        }

        public SqliteService()
        {
            // Needs a platform IPathService registered with DependencyService, or PathSrv is null
            // and the next line throws.
            IPathService PathSrv = DependencyService.Get<IPathService>(); //Class created on iOS and Android libraries to fetch the file path
            string path = PathSrv.GetDatabasePath();
            // The second argument makes SQLite-net store DateTime as ticks, which the date range
            // filters in this class compare against.
            _sqlCon = new SQLiteConnection(path, true);
            CreateDatabase();
        }
        //Create the sql lite database with its table
        public void CreateDatabase()
        {
            try
            {
                _sqlCon.CreateTable<Cliente>();
                _sqlCon.CreateTable<Cobranza>();
                _sqlCon.CreateTable<CobranzaHistorial>();
                _sqlCon.CreateTable<CuentaCorriente>();
                _sqlCon.CreateTable<RutaCliente>();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Borra y crea nuevamente todas las tablas de base de datos
        /// </summary>
        public void ReiniciarBaseDesdeCero()
        {
            _sqlCon.DropTable<RutaCliente>();
            _sqlCon.DropTable<Cobranza>();
            _sqlCon.DropTable<CobranzaHistorial>();
            _sqlCon.DropTable<CuentaCorriente>();
            _sqlCon.DropTable<Cliente>();
            CreateDatabase();
        }


        #region Rutas
        /// <summary>
        /// Obtiene todas las rutas
        /// </summary>
        /// <returns></returns>
        public IEnumerable<RutaDia> GetRutas()
        {
            // DISTINCT collapses one row per client into one per route and day combination.
            return _sqlCon.Query<RutaDia>("SELECT DISTINCT r.IdRuta, r.Dia, r.NombreRuta FROM [RutasClientes] As r Order By r.IdRuta, r.Dia");//devuelve las combinaciones para usar en el spinner de selección
        }

        public RutaDia GetAnyRuta()
        {
            // Returns a RutaCliente typed as RutaDia; null when no routes are downloaded.
            return _sqlCon.Table<RutaCliente>().FirstOrDefault();
        }

        /// <summary>
        /// Inserta todas las rutas nuevas con sus días y elimina en vía rápida las viejas 
        /// </summary>
        public int PlancharRutasClientes(List<RutaCliente> rutasClientes)
        {
            _sqlCon.DropTable<RutaCliente>();
            _sqlCon.CreateTable<RutaCliente>();
            // True wraps the inserts in one transaction; returns the number of rows inserted.
            return _sqlCon.InsertAll(rutasClientes, true);
        }
        #endregion

        #region Clientes
        /// <summary>
        /// Select a join de Clientes-Rutas para retornar la lista de clientes.
        /// Se utilizan enums con int por conversión implícita en el where
        /// </summary>
        /// <param name="ruta">Puede contener el día a seleccionar si es el día correcto para esta ruta</param>
        /// <returns></returns>
        public IEnumerable<Cliente> GetClientes()
        {
            return _sqlCon.Table<Cliente>();
        }
        /// <summary>
        /// Issues one client query and two payment queries per route entry, so cost grows with
        /// route size.
        /// </summary>
        public IEnumerable<Cliente> GetClientes(RutaDia ruta)
        {//Se modificó esta query con linq para devolver por parámetro el día de la ruta y su orden. Tarda un poco más pro se hacen varios queries de a uno.
            List<Cliente> result = new List<Cliente>();
            try
            {
                // When FiltraPorDia is false every day of the route is returned, ordered by day
                // and then by position.
                var rutas = _sqlCon.Table<RutaCliente>().Where(rd => rd.IdRuta == ruta.IdRuta && (!ruta.FiltraPorDia || rd.Dia == ruta.Dia)).OrderBy(rd => rd.IdRuta).ThenBy(rd => rd.Dia).ThenBy(rd => rd.Orden);
                DateTime fechaDesde = DateTime.Today;
                // Today runs from midnight to the next midnight exclusive, e.g. a payment at 23:59
                // counts and one at 00:00 tomorrow does not.
                DateTime fechaHasta = fechaDesde.AddDays(1);
                foreach (RutaCliente ruCli in rutas)
                {
                    // First throws if a route entry names a client that is not downloaded.
                    Cliente cliente = _sqlCon.Table<Cliente>().Where(cli => cli.IdCliente == ruCli.IdCliente).First();
                    // Dia and Orden come from the route entry, so a client on several days appears
                    // once per day with different values.
                    cliente.Dia = ruCli.Dia;
                    cliente.Orden = ruCli.Orden;
                    // A payment today counts whether it is still pending or already uploaded.
                    if (_sqlCon.Table<Cobranza>().Where(c => c.IdCliente == ruCli.IdCliente && c.FechaCobro >= fechaDesde && c.FechaCobro < fechaHasta).Any() || _sqlCon.Table<CobranzaHistorial>().Where(c => c.IdCliente == ruCli.IdCliente && c.FechaCobro >= fechaDesde && c.FechaCobro < fechaHasta).Any())
                    {//Si encuentra cobranza de este cliente para el día de hoy o en historial para hoy, está visitado
                        cliente.EstadoVisita = Cliente.EstadosDeVisita.Cobrado;
                    }
                    else
                    {
                        cliente.EstadoVisita = Cliente.EstadosDeVisita.NoCobrado;
                    }
                    result.Add(cliente);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public Cliente GetCliente(int id)
        {
            return _sqlCon.Table<Cliente>().Where(i => i.IdCliente == id).FirstOrDefault();
        }

        /// <summary>
        /// Inserta todas los clientes nuevos y elimina en vía rápida las viejas 
        /// </summary>
        public int PlancharClientes(List<Cliente> clientes)
        {
            _sqlCon.DropTable<Cliente>();
            _sqlCon.CreateTable<Cliente>();
            return _sqlCon.InsertAll(clientes, true);
        }
        #endregion

        #region Cobranza y Clientes

        /// <summary>
        /// Registra el pago de la cuota asociada a la cuenta corriente y cliente pasados por parámetros. Realiza el movimiento del registro
        /// al parámetro cuentaPagada a true y crea un registro de Cobranza por la deuda de la cuota saldada.
        /// </summary>
        /// <param name="cuentaPagada"></param>
        /// <param name="clientePaga"></param>
        /// <returns></returns>
        public bool RegistrarPagoCtaCte(CuentaCorriente cuentaPagada, Cliente clientePaga, string observaciones)
        {
            _sqlCon.BeginTransaction();
            try
            {
                cuentaPagada.Pagado = true;
                // A count other than 1 means the instalment row was not found; the transaction is
                // rolled back and false returned.
                if (_sqlCon.Update(cuentaPagada) == 1)
                {
                    decimal mtoCobrado;
                    // A positive CobradoCuota is the amount actually collected; zero or less falls
                    // back to the full remaining balance, e.g. CobradoCuota 0 and SaldoCuota 1500
                    // records 1500.
                    if (cuentaPagada.CobradoCuota > 0)
                    {
                        mtoCobrado = cuentaPagada.CobradoCuota;
                    }
                    else {
                        mtoCobrado = cuentaPagada.SaldoCuota;
                    }
                    Cobranza cobro = new Cobranza()
                    {
                        CentroEmisor = cuentaPagada.CentroEmisor,
                        CuotaNumero = cuentaPagada.CuotaNumero,
                        FechaCobro = DateTime.Now,
                        IdCliente = cuentaPagada.IdCliente,
                        IdSucursal = cuentaPagada.IdSucursal,
                        IdTipoComprobante = cuentaPagada.IdTipoComprobante,
                        DescripcionAbrevTipoComp = cuentaPagada.DescripcionAbrevTipoComp,
                        ImportePesos = mtoCobrado,
                        Letra = cuentaPagada.Letra,
                        NumeroComprobante = cuentaPagada.NumeroComprobante,
                        SaldoCuota = cuentaPagada.SaldoCuota,
                        IdCtaCteCobrada = cuentaPagada.IdCtaCte,
                        NombreCliente = clientePaga.Nombre,
                        CodigoCliente = clientePaga.CodigoCliente,
                        Observaciones = observaciones
                    };
                    if (_sqlCon.Insert(cobro) == 1)
                    {
                        _sqlCon.Commit();
                        return true;
                    }
                }
                _sqlCon.Rollback();
                return false;
            }
            catch (Exception ex)
            {
                _sqlCon.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Historiza la cobranza pasada por parámetro eliminandola de la tabla de SqLite de Cobranza e insertandola en
        /// CobranzaHistorial. El ID de la cobranza se mantiene en ambas tablas (actúa como PK)
        /// </summary>
        public void PasarCobranzaAHistorial(Cobranza cobro)
        {
            _sqlCon.Delete<Cobranza>(cobro.IdCobranza);
            CobranzaHistorial ch = new CobranzaHistorial()
            {
                CentroEmisor = cobro.CentroEmisor,
                CuotaNumero = cobro.CuotaNumero,
                FechaEnvioWeb = cobro.FechaEnvioWeb,
                FechaCobro = cobro.FechaCobro,
                IdCliente = cobro.IdCliente,
                IdCobranza = cobro.IdCobranza,
                IdSucursal = cobro.IdSucursal,
                IdTipoComprobante = cobro.IdTipoComprobante,
                DescripcionAbrevTipoComp = cobro.DescripcionAbrevTipoComp,
                ImportePesos = cobro.ImportePesos,
                Letra = cobro.Letra,
                NumeroComprobante = cobro.NumeroComprobante,
                SaldoCuota = cobro.SaldoCuota,
                IdCtaCteCobrada = cobro.IdCtaCteCobrada,
                NombreCliente = cobro.NombreCliente,
                CodigoCliente = cobro.CodigoCliente,
                Observaciones = cobro.Observaciones
            };
            _sqlCon.Insert(ch);
        }

        public int SaveCobranza(Cobranza cobranza)
        {
            // A zero id means a new row; any other id is updated, and Update returns 0 if that row
            // no longer exists.
            if (cobranza.IdCobranza != 0)
            {
                return _sqlCon.Update(cobranza);
            }
            else
            {
                return _sqlCon.Insert(cobranza);
            }
        }
        #endregion

        #region Cuentas Corrientes
        /// <summary>
        /// Inserta todas las cuentas corrientes nuevas y elimina en vía rápida las viejas 
        /// </summary>
        public int PlancharCuentasCorrientes(List<CuentaCorriente> cuentasCorrientes)
        {
            _sqlCon.DropTable<CuentaCorriente>();
            _sqlCon.CreateTable<CuentaCorriente>();
            return _sqlCon.InsertAll(cuentasCorrientes, true);
        }

        /// <summary>
        /// Busca la cuenta corriente que coincida con el id de cuenta corriente. Retorna nulo sino.
        /// </summary>
        /// <param name="IdCtaCte"></param>
        /// <returns></returns>
        public CuentaCorriente GetCuentaCorrienteByID(int IdCtaCte)
        {
            // SingleOrDefault throws if two rows share the id.
            CuentaCorriente resultado = _sqlCon.Table<CuentaCorriente>().SingleOrDefault(c => c.IdCtaCte == IdCtaCte);
            return resultado;
        }

        /// <summary>
        /// Obtiene todas las cuentas corrientes del cliente seleccionado.
        /// </summary>
        /// <returns>Las cuentas corrientes que todavía no han sido pagadas</returns>
        public IEnumerable<CuentaCorriente> GetCuentaCorrientesSinPagar(Cliente cliente)
        {
            //devuelve una IEnumerable que contiene cuentas corrientes no pagadas del cliente
            if (Config.ConfigApp.OrdenarComprobantes == Config.OrdenDeComprobantes.Emision)
            {
                return _sqlCon.Table<CuentaCorriente>().Where(x => x.IdCliente == cliente.IdCliente && x.Pagado == false)
                    .OrderBy(o => o.Fecha).ThenBy(t => t.IdTipoComprobante).ThenBy(t => t.Letra).ThenBy(t => t.CentroEmisor).ThenBy(cbte => cbte.NumeroComprobante).ToList();
            }
            return _sqlCon.Table<CuentaCorriente>().Where(x => x.IdCliente == cliente.IdCliente && x.Pagado == false)
                .OrderBy(o => o.FechaVencimiento).ThenBy(t => t.IdTipoComprobante).ThenBy(t => t.Letra).ThenBy(t => t.CentroEmisor).ThenBy(cbte => cbte.NumeroComprobante).ToList();

        }
        
        /// <summary>
        /// Unpaid instalments of the same voucher, across all clients, earliest due date first.
        /// </summary>
        public IEnumerable<CuentaCorriente> CuotasImpagas(CuentaCorriente comprobante)
        {
            return _sqlCon.Table<CuentaCorriente>().Where(c => c.CentroEmisor == comprobante.CentroEmisor && c.IdTipoComprobante == comprobante.IdTipoComprobante && c.Letra == comprobante.Letra && c.NumeroComprobante == comprobante.NumeroComprobante && c.Pagado == false).OrderBy(o => o.FechaVencimiento);
        }

        /// <summary>
        /// At most cantidadCuotas rows; zero or less yields none and a sum of 0.
        /// </summary>
        public IEnumerable<CuentaCorriente> PrimerasCuotasAdeudadasDelComprobante(CuentaCorriente comprobante, int cantidadCuotas)
        {
            return CuotasImpagas(comprobante).Take(cantidadCuotas);
        }

        public IEnumerable<CuentaCorriente> CuotasImpagasVencidasHoy(CuentaCorriente comprobante)
        {
            // Before tomorrow's midnight, so instalments due today count as overdue.
            return CuotasImpagas(comprobante).Where(c => c.FechaVencimiento < DateTime.Today.AddDays(1));
        }

        public int CantidadDeCuotasAdeudadasAsociadasAlComprobante(CuentaCorriente comprobante)
        {
            return CuotasImpagas(comprobante).Count();
        }

        public decimal MontoDeLasCuotasAdeudadasDelComprobante(CuentaCorriente comprobante)
        {
            // Sums SaldoCuota, not CobradoCuota; an empty set sums to 0.
            return CuotasImpagas(comprobante).Sum(c => c.SaldoCuota);
        }

        public decimal MontoDeLasPrimerasCuotasAdeudadasDelComprobante(CuentaCorriente comprobante, int cantidadCuotas)
        {
            return PrimerasCuotasAdeudadasDelComprobante(comprobante, cantidadCuotas).Sum(c => c.SaldoCuota);
        }

        public int CantidadDeCuotasAdeudadasVencidasHoyDelComprobante(CuentaCorriente comprobante)
        {
            return CuotasImpagasVencidasHoy(comprobante).Count();
        }

        public decimal MontoDeLasCuotasAdeudadasVencidasHoyDelComprobante(CuentaCorriente comprobante)
        {
            return CuotasImpagasVencidasHoy(comprobante).Sum(c => c.SaldoCuota);
        }

        #endregion

        #region Cobranzas
        public List<Cobranza> GetCobranzas()
        {
            return _sqlCon.Table<Cobranza>().ToList();
        }

        public IEnumerable<Cobranza> GetCobranzasDelCliente(ResumenCobranzasCliente cliente)
        {
            IEnumerable<Cobranza> cobsNoEnviadas = _sqlCon.Table<Cobranza>().Where(i => i.IdCliente == cliente.IdCliente);
            IEnumerable<Cobranza> cobsHistoricas = _sqlCon.Table<CobranzaHistorial>().Where(i => i.IdCliente == cliente.IdCliente);
            // Union compares the objects by reference, so a pending and a history row for the same
            // payment both appear.
            IEnumerable<Cobranza> cobs = cobsNoEnviadas.Union(cobsHistoricas);
            return cobs.ToList();
        }

        public bool ExistenCobranzasNoEnviadas()
        {
            // Only pending payments are in this table; uploaded ones live in CobranzaHistorial.
            return _sqlCon.Table<Cobranza>().Any();
        }
        public IEnumerable<Cobranza> GetCobranzasNoEnviadasDelCliente(Cliente cliente)
        {
            return _sqlCon.Table<Cobranza>().Where(i => i.IdCliente == cliente.IdCliente).ToList();
        }
        public IEnumerable<CobranzaHistorial> GetCobranzasEnviadasDelCliente(Cliente cliente)
        {
            return _sqlCon.Table<CobranzaHistorial>().Where(i => i.IdCliente == cliente.IdCliente).ToList();
        }

        public IEnumerable<ResumenCobranzasCliente> GetCobranzasPorCliente()
        {//devuelve todas las cobranzas agrupadas por cliente
          //Trae en una enumerable los códigos de cliente, el monto enviado y el monto no enviado
            List<ResumenCobranzasCliente> result = new List<ResumenCobranzasCliente>();
            // The group takes code and name from its first payment, so a client renamed between
            // payments shows the first stored name.
            var queryResult =
                _sqlCon.Table<Cobranza>().Union(_sqlCon.Table<CobranzaHistorial>())
                .GroupBy(co => co.IdCliente)
                .Select(g => new
                {
                    IdCliente = g.Key,
                    CodigoCliente = g.First().CodigoCliente,
                    NombreCliente = g.First().NombreCliente,
                    MontoEnviado = g.Where(f => f.Enviado == true).Sum(x => x.ImportePesos),
                    MontoNoEnviado = g.Where(f => f.Enviado == false).Sum(x => x.ImportePesos)
                });
            foreach (var x in queryResult)
            {
                ResumenCobranzasCliente ccc = new ResumenCobranzasCliente
                {
                    IdCliente = x.IdCliente,
                    CodigoCliente = x.CodigoCliente,
                    Nombre = x.NombreCliente,
                    MontoEnviado = x.MontoEnviado,
                    MontoNoEnviado = x.MontoNoEnviado
                };
                result.Add(ccc);
            }
            return result;
        }

        /// <summary>
        /// Undoes an unsent payment: marks its instalment unpaid and deletes the payment, in one
        /// transaction.
        /// </summary>
        public void EliminarCobranza(Cobranza cobranzaEliminar)
        {
            if (Sync.Sincronizador.Subiendo)
            {
                throw new Exception("Existe un proceso de envío de cobranzas en ejecución. Aguarde unos instantes y vuelva a intentarlo.");
            }
            if (Sync.Sincronizador.SubidaBloqueada)
            {
                throw new Exception("Existe un proceso asociado al envío de cobranzas en ejecución. Aguarde unos instantes y vuelva a intentarlo.");
            }
            _sqlCon.BeginTransaction();
            // Blocks uploads while the undo runs; cleared in finally, even after failure.
            Sync.Sincronizador.SubidaBloqueada = true;
            try
            {
                CuentaCorriente ctaCteDeCobranza = GetCuentaCorrienteByID(cobranzaEliminar.IdCtaCteCobrada);
                bool actualizacionCtaCte;//condición local para simplificar el código y avanzar con eliminación de cobranza si no hay registros para esa cuenta corriente en sqlite
                // The instalment may be gone after a current accounts download replaced the table;
                // the payment is still deleted.
                if (ctaCteDeCobranza == null)//si NO encuentra la cuenta corriente en sqlite la operación respecto a la cuenta corriente se devuelve como exitosa
                {
                    actualizacionCtaCte = true;
                }
                else
                {
                    ctaCteDeCobranza.Pagado = false;
                    actualizacionCtaCte = _sqlCon.Update(ctaCteDeCobranza) == 1;
                }
                if (actualizacionCtaCte)
                {
                    // Zero rows deleted means the payment was already moved to history by an
                    // upload, so the undo is rolled back.
                    if (_sqlCon.Delete<Cobranza>(cobranzaEliminar.IdCobranza) != 1)
                    {
                        throw new Exception("No se pudo eliminar la cobranza seleccionada. Posiblemente fue enviada recientemente por un proceso en segundo plano.");
                    }
                }
                else
                {
                    throw new Exception("No se pudo actualizar la cuenta corriente asociada a la cobranza");
                }
                _sqlCon.Commit();

            }
            catch (Exception ex)
            {
                // Rollback also restores the Pagado flag updated above.
                _sqlCon.Rollback();
                throw ex;
            }
            finally
            {
                Sync.Sincronizador.SubidaBloqueada = false;
            }
        }
        #endregion

        private static object collisionLock = new object();
    }
}
