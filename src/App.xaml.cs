using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalraVan.Cobranzas.Controller;
using RalraVan.Cobranzas.Services;
using RalraVan.Cobranzas.Services.Sync;
using System.Globalization;

namespace RalraVan.Cobranzas
{
    public partial class App : Application
    {
        public App()
        {
            // This loads the XAML resources before MainPage is built.
            InitializeComponent();
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
            // Sends the pending collections every MinutosEntreEjecucionesSubidas minutes while the
            // app runs; a changed value takes effect on the next start.
            Device.StartTimer(TimeSpan.FromMinutes(Config.ConfigApp.MinutosEntreEjecucionesSubidas), () =>
            {
                SubirCobranzasPendientes();
                return true;
            });
        }

        /// <summary>
        /// No user asked for this upload, so a failure is logged instead of shown.
        /// </summary>
        static async void SubirCobranzasPendientes()
        {
            try
            {
                await Sincronizador.SubirDatos();
            }
            catch (Exception ex)
            {
                Logs.LoggearError("Error en el envío automático de cobranzas -> " + ex.Message);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Retorna Descripción del Día de la Semana
        /// </summary>
        /// <param name="dia">Número de Día 0 a 7</param>
        /// <returns>Nombre del Día</returns>
        public static string DescripcionDiaSemana(int dia)
        {
            // 7 and -1 are checked before the cast to DayOfWeek, which only covers 0 (Sunday) to 6
            // (Saturday).
            if (dia == 7)
                return "Otros";

            if (dia == -1)
                return "Todos";

            // Culture names are case-insensitive, so "Es-Es" resolves to Spanish (Spain).
            CultureInfo ci = new CultureInfo("Es-Es");
            try
            {
                // Any value outside -1 to 7 makes GetDayName throw; the catch turns that into a
                // readable error string instead.
                return ci.DateTimeFormat.GetDayName((DayOfWeek)dia);
            }
            catch (Exception ex)
            {
                return "Error nombre del día [" + dia +"]";
            }
        }

        /// <summary>
        /// Identificador único del Dispositivo para esta Aplicación
        /// </summary>
        /// <returns>Cadena con identificación del Dispositivo</returns>
        public static string IdentificacionUnica()
        {
            return Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
        }

        /// <summary>
        /// Retorna Versión de la Aplicación
        /// </summary>
        /// <returns>Cadena de Versión de la Aplicación</returns>
        public static string Version()
        {
            // Each platform project must register an IAppVersion implementation, or Get returns
            // null and this call throws.
            return DependencyService.Get<IAppVersion>().GetVersion();
        }

        /// <summary>
        /// Retorna el Nº de Compilación de la Aplicación
        /// </summary>
        /// <returns>Nº Compilación</returns>
        public static int Build()
        {
            // This needs the same IAppVersion registration as Version().
            return DependencyService.Get<IAppVersion>().GetBuild();
        }

    }
}
