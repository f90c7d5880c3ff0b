namespace TelraDex.Service.RefRace
{
    /// <summary>
    /// L'objet utilisé à la mapping avec TinyCsvParser pour importer les ref des races
    /// </summary>
    internal class RefRaceInventaire
    {
        /// <summary>
        /// All columns stay text, so parsing a row cannot fail on a value.
        /// </summary>
        public string IdRace { get; set; }
        public string LibelleCourt { get; set; }
        public string Libelle { get; set; }
    }
}
