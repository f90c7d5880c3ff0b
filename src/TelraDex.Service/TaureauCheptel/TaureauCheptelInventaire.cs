using System;

namespace TelraDex.Service.TaureauCheptel
{
    /// <summary>
    /// L'objet utilisé à la mapping avec TinyCsvParser pour importer les liens taureau / cheptel
    /// </summary>
    internal class TaureauCheptelInventaire
    {
        public string IdTaureau { get; set; }
        public string IdCheptel { get; set; }
        /// <summary>
        /// Being typed, these two columns fail the row when their text does not parse.
        /// </summary>
        public DateTime DateMaj { get; set; }
        public bool IsFavori { get; set; }
    }
}
