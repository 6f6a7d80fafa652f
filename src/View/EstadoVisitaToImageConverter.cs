/*
 * Maps a client's visit state to a colored circle image file name for XAML bindings, and maps it
 * back. Cobrado maps to green, NoCobrado to red, and any other state to null.
 */
using RalraVan.Cobranzas.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalraVan.Cobranzas.View
{
    class EstadoVisitaToImageConverter : IValueConverter
    {
        private const string ImagenCobrado = "greenCircle.png";
        private const string ImagenNoCobrado = "redCircle.png";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the binding supplies anything other than an EstadosDeVisita
            // value, including null.
            Cliente.EstadosDeVisita Estado = (Cliente.EstadosDeVisita)value;
            switch (Estado)
            {
                case Cliente.EstadosDeVisita.Cobrado: return ImagenCobrado;
                case Cliente.EstadosDeVisita.NoCobrado: return ImagenNoCobrado;
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string imagen = (string)value;
            switch (imagen)
            {
                case ImagenCobrado: return Cliente.EstadosDeVisita.Cobrado;
                case ImagenNoCobrado: return Cliente.EstadosDeVisita.NoCobrado;
                // Unknown names, including null, map back to null rather than to a state.
                default: return null;
            }
        }
    }
}
