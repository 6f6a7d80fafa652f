using SQLite;
using System;
using System.Globalization;

namespace RalraVan.Cobranzas.Model
{
    /// <summary>
    /// Route and day pair, with sentinel day values for "any day" (7) and "all days" (-1).
    /// </summary>
    public class RutaDia
    {
        public const int CualquierDia = 7;
        public const int TodosLosDias = -1;

        [Indexed("RutaDiaOrden", 0)]
        public int IdRuta { get; set; }

        [Indexed("RutaDiaOrden", 1)]
        public int Dia { get; set; }

        [MaxLength(70)]
        public string NombreRuta { get; set; }

        [Ignore]
        public DayOfWeek? DiaSemana { get { return Enum.IsDefined(typeof(DayOfWeek), Dia) ? (DayOfWeek?)Dia : null; } }

        [Ignore]
        public string DescripcionDiaSemana { get {
                // The sentinels are checked first; any other value outside 0 to 6 makes DiaSemana
                // null, .Value throws, and the catch returns the error text. Dia 1 gives "lunes"
                // from the Spanish culture.
                if (Dia == CualquierDia)
                    return "Otros";
                if (Dia == TodosLosDias)
                    return "Todos";
                CultureInfo cultura = new CultureInfo("Es-Es");
                try {
                    return cultura.DateTimeFormat.GetDayName(this.DiaSemana.Value);
                }
                catch (Exception) {
                    return "Error nombre del día [" + Dia + "]";
                }
            } }

        /// <summary>
        /// Indicador de clientes de cualquier día
        /// </summary>
        [Ignore]
        public bool SonClientesDeCualquierDia { get { return Dia == CualquierDia; } }


        /// <summary>
        /// Indicador de filtrar por día
        /// </summary>
        [Ignore]
        public bool FiltraPorDia { get { return Dia != TodosLosDias; } }
    }
}
