// Stand-in for the Xamarin.Forms Android platform, which can't be had here. It plays only the
// platform's part: one main thread (a queue with its SynchronizationContext), real timers, named
// font sizes, Application.Properties kept in a file, IsPlatformEnabled and Appearing/Disappearing on
// the page on screen, alerts, and a text screen driven by typed commands (README, "Comandos").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Plataforma
{
    public static class Plataforma
    {
        internal static readonly ServiciosPlataforma Servicios = new ServiciosPlataforma();

        /// <summary>
        /// Lo que hace Forms.Init en el teléfono: el hilo actual pasa a ser el hilo principal.
        /// </summary>
        public static void Iniciar()
        {
            Servicios.DetenerTemporizadores();
            Servicios.Principal = new HiloPrincipal();
            SynchronizationContext.SetSynchronizationContext(Servicios.Principal);
            Device.PlatformServices = Servicios;
            DependencyService.Register<RecursosSistema>();
            DependencyService.Register<Propiedades>();
            // El registro del sistema (logcat) es la salida de errores.
            if (!System.Diagnostics.Trace.Listeners.OfType<System.Diagnostics.ConsoleTraceListener>().Any())
                System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true));
        }

        /// <summary>
        /// Carga la app y ejecuta una orden por línea de la entrada, imprimiendo la pantalla tras cada una.
        /// </summary>
        public static void Ejecutar(Application app, TextReader entrada, TextWriter salida)
        {
            var sesion = new Sesion(app);
            salida.Write(sesion.Pantalla());
            var lineas = new BlockingCollection<string>();
            var principal = Servicios.Principal;
            new Thread(() =>
            {
                string linea;
                while ((linea = entrada.ReadLine()) != null)
                {
                    lineas.Add(linea);
                    principal.Despertar();
                }
                lineas.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!sesion.Terminada)
            {
                sesion.Bombear();
                if (lineas.TryTake(out string linea, 50))
                {
                    salida.WriteLine("> " + linea);
                    salida.Write(sesion.Ejecutar(linea));
                }
                else if (lineas.IsCompleted)
                    break;
            }
        }
    }

    /// <summary>
    /// El hilo principal: una cola de llamadas que el bucle principal ejecuta. Cuenta los métodos
    /// async void que empezaron en él y aún no terminaron.
    /// </summary>
    public class HiloPrincipal : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback llamada, object estado)> cola = new Queue<(SendOrPostCallback, object)>();
        int operaciones;

        public Thread Hilo { get; } = Thread.CurrentThread;
        public int Operaciones => Volatile.Read(ref operaciones);
        public bool ColaVacia { get { lock (cola) return cola.Count == 0; } }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (cola)
            {
                cola.Enqueue((d, state));
                Monitor.PulseAll(cola);
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operaciones);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operaciones);
            Despertar();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Despertar()
        {
            lock (cola) Monitor.PulseAll(cola);
        }

        /// <summary>
        /// Ejecuta la siguiente llamada; si la cola está vacía espera hasta esperaMs una llamada o un aviso.
        /// </summary>
        public bool EjecutarSiguiente(int esperaMs)
        {
            (SendOrPostCallback llamada, object estado) item;
            lock (cola)
            {
                if (cola.Count == 0 && esperaMs > 0)
                    Monitor.Wait(cola, esperaMs);
                if (cola.Count == 0)
                    return false;
                item = cola.Dequeue();
            }
            item.llamada(item.estado);
            return true;
        }
    }

    class Temporizador
    {
        public Timer Reloj;
        public Func<bool> Llamada;
        public bool Activo = true;

        public void Disparar()
        {
            if (Activo && !Llamada())
                Detener();
        }

        public void Detener()
        {
            Activo = false;
            Reloj.Dispose();
        }
    }

    class ServiciosPlataforma : IPlatformServices
    {
        public HiloPrincipal Principal;
        public Action AlSalir;
        public readonly List<Temporizador> Temporizadores = new List<Temporizador>();

        public bool IsInvokeRequired => Thread.CurrentThread != Principal.Hilo;
        /// <summary>
        /// Always Unspecified here, whereas the Android platform reports the device's light or dark
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The action waits in the queue and runs only while Sesion pumps it, not on an Android
        /// looper that runs by itself.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => Principal.Post(_ => action(), null);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Always a zero size here, whereas Android measures the element's native view, so views
        /// that size to their content measure as zero.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        /// <summary>
        /// Only runs the action that Sesion set, which marks the session ended; on Android,
        /// Application.Quit finishes the activity.
        /// </summary>
        public void QuitApplication() => AlSalir?.Invoke();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: case NamedSize.Header: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 18;
                default: return 14;
            }
        }

        /// <summary>
        /// Each tick is posted to the main queue and runs only when the queue is pumped, so ticks
        /// that fall due while nothing pumps pile up and run one after another later; on Android
        /// each tick runs on the UI thread when it falls due.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var temporizador = new Temporizador { Llamada = callback };
            var principal = Principal;
            temporizador.Reloj = new Timer(_ => principal.Post(__ => temporizador.Disparar(), null), null, interval, interval);
            lock (Temporizadores) Temporizadores.Add(temporizador);
        }

        public void DetenerTemporizadores()
        {
            lock (Temporizadores)
            {
                foreach (var temporizador in Temporizadores)
                    temporizador.Detener();
                Temporizadores.Clear();
            }
        }

        // Lo que la app no usa.
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
    }

    class RecursosSistema : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, without the Device.Styles entries that the Android provider
        /// fills in.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Application.Properties en un archivo de la carpeta de datos de la app.
    /// </summary>
    class Propiedades : IDeserializer
    {
        static string Archivo => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            Application.Current.GetType().Assembly.GetName().Name, "Propiedades.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            // Json.NET reads numbers back as long or double and nested objects as JObject, so a
            // value can come back with a different type than the one stored; the Android store
            // writes its values with DataContractSerializer.
            IDictionary<string, object> propiedades = File.Exists(Archivo)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Archivo))
                : new Dictionary<string, object>();
            return Task.FromResult(propiedades);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Archivo));
            File.WriteAllText(Archivo, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// La app cargada: la página en pantalla, las alertas y las órdenes escritas.
    /// </summary>
    public class Sesion
    {
        static Sesion actual;
        readonly Application app;
        readonly HiloPrincipal principal;
        readonly List<AlertArguments> alertas = new List<AlertArguments>();
        Page enPantalla;

        public bool Terminada { get; private set; }

        public Sesion(Application app)
        {
            if (actual != null)
                MessagingCenter.Unsubscribe<Page, AlertArguments>(actual, Page.AlertSignalName);
            actual = this;
            this.app = app;
            principal = Plataforma.Servicios.Principal;
            Plataforma.Servicios.AlSalir = () => Terminada = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (pagina, alerta) => alertas.Add(alerta));
            Actualizar();
            app.SendStart();
            Bombear();
        }

        bool Ocioso => principal.ColaVacia && principal.Operaciones <= alertas.Count;

        /// <summary>
        /// Ejecuta el hilo principal hasta que la app queda ociosa: la cola vacía y cada manejador
        /// que sigue corriendo espera una alerta.
        /// </summary>
        public void Bombear()
        {
            SynchronizationContext.SetSynchronizationContext(principal);
            var limite = DateTime.UtcNow.AddSeconds(60);
            while (!Terminada && DateTime.UtcNow < limite)
            {
                try
                {
                    if (!principal.EjecutarSiguiente(Ocioso ? 0 : 50))
                    {
                        if (Ocioso)
                            return;
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Excepción no controlada: " + ex);
                }
                Actualizar();
            }
        }

        /// <summary>
        /// Dispara ya los temporizadores activos, como si hubiera pasado su intervalo.
        /// </summary>
        public void DispararTemporizadores()
        {
            lock (Plataforma.Servicios.Temporizadores)
                foreach (var temporizador in Plataforma.Servicios.Temporizadores)
                    principal.Post(_ => temporizador.Disparar(), null);
            Bombear();
        }

        /// <summary>
        /// Ejecuta una orden y devuelve la pantalla que queda.
        /// </summary>
        public string Ejecutar(string linea)
        {
            SynchronizationContext.SetSynchronizationContext(principal);
            string error;
            try
            {
                error = Interpretar(linea.Trim());
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            Actualizar();
            Bombear();
            return (error == null ? "" : "!! " + error + Environment.NewLine) + (Terminada ? "(la app se cerró)" + Environment.NewLine : Pantalla());
        }

        void Actualizar()
        {
            // Only the innermost page gets Appearing and Disappearing here; on Android the
            // containing MasterDetailPage and NavigationPage get these events too and pass them
            // on.
            if (app.MainPage == null)
                return;
            Habilitar(app.MainPage);
            var hoja = Hoja(app.MainPage);
            if (hoja != enPantalla)
            {
                enPantalla?.SendDisappearing();
                enPantalla = hoja;
                hoja.SendAppearing();
            }
        }

        static void Habilitar(Page pagina)
        {
            // Set by hand here as each page in the chain is reached; on Android the platform sets
            // it when it creates the page's renderer.
            pagina.IsPlatformEnabled = true;
            if (pagina is MasterDetailPage md)
            {
                Habilitar(md.Master);
                Habilitar(md.Detail);
            }
            else if (pagina is NavigationPage np && np.CurrentPage != null)
                Habilitar(np.CurrentPage);
        }

        static Page Hoja(Page pagina)
        {
            if (pagina is MasterDetailPage md)
                return Hoja(md.Detail);
            if (pagina is NavigationPage np)
                return Hoja(np.CurrentPage);
            return pagina;
        }

        /// <summary>
        /// La página que se ve: el menú lateral si está abierto, si no la del detalle.
        /// </summary>
        Page Visible => app.MainPage is MasterDetailPage md && md.IsPresented ? md.Master : enPantalla;

        string Interpretar(string linea)
        {
            var partes = linea.Split(new[] { ' ' }, 2);
            string orden = partes[0], resto = partes.Length > 1 ? partes[1].Trim() : "";
            if (alertas.Count > 0)
            {
                if (orden != "si" && orden != "no")
                    return "Responda la alerta con si o no.";
                var alerta = alertas[0];
                alertas.RemoveAt(0);
                alerta.SetResult(orden == "si");
                return null;
            }
            var pagina = Visible;
            switch (orden)
            {
                case "":
                    return null;
                case "menu":
                    if (!(app.MainPage is MasterDetailPage md))
                        return "No hay menú lateral.";
                    md.IsPresented = true;
                    return resto == "" ? null : TocarFila(md.Master, resto);
                case "tocar":
                    var boton = Elementos(pagina).OfType<Button>().FirstOrDefault(b => Texto(b) == resto);
                    if (boton != null)
                    {
                        boton.SendClicked();
                        return null;
                    }
                    var item = pagina.ToolbarItems.FirstOrDefault(t => t.Text == resto);
                    if (item == null)
                        return "No hay botón «" + resto + "».";
                    ((IMenuItemController)item).Activate();
                    return null;
                case "fila":
                    return TocarFila(pagina, resto);
                case "escribir":
                    var campo = resto.Split(new[] { ' ' }, 2);
                    if (!(PorNombre(pagina, campo[0]) is InputView entrada))
                        return "No hay campo «" + campo[0] + "».";
                    entrada.Text = campo.Length > 1 ? campo[1] : "";
                    return null;
                case "elegir":
                    var eleccion = resto.Split(' ');
                    if (!(PorNombre(pagina, eleccion[0]) is Picker selector) || eleccion.Length < 2 || !int.TryParse(eleccion[1], out int opcion))
                        return "No hay selector «" + resto + "».";
                    selector.SelectedIndex = opcion - 1;
                    return null;
                case "atras":
                    if (app.MainPage is MasterDetailPage menu && menu.IsPresented)
                        menu.IsPresented = false;
                    else if (!app.MainPage.SendBackButtonPressed())
                        app.Quit();
                    return null;
                case "salir":
                    Terminada = true;
                    return null;
                default:
                    return "Orden desconocida: " + orden;
            }
        }

        string TocarFila(Page pagina, string argumentos)
        {
            var partes = argumentos.Split(new[] { ' ' }, 2);
            var lista = Elementos(pagina).OfType<ListView>().FirstOrDefault();
            if (lista == null || !int.TryParse(partes[0], out int numero) || numero < 1)
                return "No hay fila " + argumentos + ".";
            var fila = Filas(lista).Where(f => f.Celda != null).ElementAtOrDefault(numero - 1);
            if (fila.Celda == null)
                return "No hay fila " + numero + ".";
            string que = partes.Length > 1 ? partes[1].Trim() : null;
            var elementos = fila.Celda is ViewCell vc ? Elementos(vc.View).ToList() : new List<Element>();
            if (que == null)
            {
                if (lista.IsGroupingEnabled)
                    lista.NotifyRowTapped(fila.Grupo, fila.Indice, fila.Celda);
                else
                    lista.NotifyRowTapped(fila.Indice, fila.Celda);
            }
            else if (que == "switch" && elementos.OfType<Switch>().FirstOrDefault() is Switch interruptor)
                interruptor.IsToggled = !interruptor.IsToggled;
            else if (que == "accion" && fila.Celda.ContextActions.Count > 0)
                ((IMenuItemController)fila.Celda.ContextActions[0]).Activate();
            else if (elementos.OfType<Button>().FirstOrDefault(b => Texto(b) == que) is Button boton)
                boton.SendClicked();
            else
                return "No hay «" + que + "» en la fila " + numero + ".";
            return null;
        }

        /// <summary>
        /// Las filas de la lista en orden; con grupos, cada encabezado va con Celda nula antes de sus filas.
        /// </summary>
        static IEnumerable<(Cell Celda, int Grupo, int Indice, string Encabezado)> Filas(ListView lista)
        {
            var items = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            if (!lista.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++)
                    yield return (items[i], 0, i, null);
                yield break;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var grupo = items.GetGroup(g);
                yield return (null, g, -1, TextoCelda(grupo.HeaderContent));
                for (int i = 0; i < grupo.Count; i++)
                    yield return (grupo[i], g, i, null);
            }
        }

        /// <summary>
        /// Los elementos visibles en orden; una lista va después de su encabezado.
        /// </summary>
        static IEnumerable<Element> Elementos(Element elemento)
        {
            if (elemento == null || elemento is VisualElement ve && !ve.IsVisible)
                yield break;
            if (!(elemento is ListView))
                yield return elemento;
            IEnumerable<Element> hijos = elemento is Page pagina ? ((IPageController)pagina).InternalChildren
                : elemento is ILayoutController layout ? layout.Children
                : elemento is ListView lv && lv.Header is Element encabezado ? new[] { encabezado }
                : Enumerable.Empty<Element>();
            foreach (var hijo in hijos.ToList())
                foreach (var descendiente in Elementos(hijo))
                    yield return descendiente;
            if (elemento is ListView)
                yield return elemento;
        }

        static Element PorNombre(Page pagina, string nombre) =>
            pagina.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(pagina) as Element;

        static string Texto(Button boton) =>
            string.IsNullOrWhiteSpace(boton.Text) ? (boton.ImageSource as FileImageSource)?.File : boton.Text.Trim();

        static string TextoCelda(Cell celda)
        {
            if (celda is TextCell tc)
                return string.IsNullOrEmpty(tc.Detail) ? tc.Text : tc.Text + " | " + tc.Detail;
            if (celda is ViewCell vc)
                return string.Join(" | ", Elementos(vc.View).Select(e => Describir(e, null)).Where(t => t != null));
            return "";
        }

        static string Describir(Element elemento, IDictionary<Element, string> nombres)
        {
            string nombre = nombres != null && nombres.TryGetValue(elemento, out var n) ? n : elemento.GetType().Name;
            switch (elemento)
            {
                case Label etiqueta:
                    return string.IsNullOrEmpty(etiqueta.Text) ? null : etiqueta.Text;
                case Button boton:
                    return "[" + Texto(boton) + "]";
                case InputView entrada:
                    return nombre + ": «" + entrada.Text + "»";
                case Switch interruptor:
                    return interruptor.IsToggled ? "(x)" : "( )";
                case Picker selector:
                    return nombre + ": " + string.Join(" | ", selector.Items.Select((o, i) => (i + 1) + ") " + o))
                        + " => «" + (selector.SelectedIndex >= 0 ? selector.Items[selector.SelectedIndex] : "") + "»";
                case Image imagen when imagen.Source is FileImageSource archivo:
                    return "(" + archivo.File + ")";
                default:
                    return null;
            }
        }

        /// <summary>
        /// La pantalla como texto: el título, los elementos visibles, la barra y la alerta pendiente.
        /// </summary>
        public string Pantalla()
        {
            var texto = new StringBuilder();
            var pagina = Visible;
            texto.AppendLine("==== " + pagina.Title + " ====");
            var nombres = new Dictionary<Element, string>();
            foreach (var campo in pagina.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (campo.GetValue(pagina) is Element elemento && !nombres.ContainsKey(elemento))
                    nombres[elemento] = campo.Name;
            foreach (var elemento in Elementos(pagina))
            {
                if (elemento is ListView lista)
                {
                    int numero = 0;
                    foreach (var fila in Filas(lista))
                        texto.AppendLine(fila.Celda == null ? "-- " + fila.Encabezado + " --" : ++numero + ". " + TextoCelda(fila.Celda));
                }
                else if (Describir(elemento, nombres) is string linea)
                    texto.AppendLine(linea);
            }
            if (pagina.ToolbarItems.Count > 0)
                texto.AppendLine("barra: " + string.Join(" ", pagina.ToolbarItems.Select(t => "[" + t.Text + "]")));
            if (alertas.Count > 0)
            {
                var alerta = alertas[0];
                texto.AppendLine("** " + alerta.Title + ": " + alerta.Message
                    + (alerta.Accept != null ? " [" + alerta.Accept + "]" : "") + " [" + alerta.Cancel + "]");
            }
            return texto.ToString();
        }
    }
}
