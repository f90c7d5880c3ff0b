namespace TelraDex.Service.Taureau
{
    /// <summary>
    /// Représentation d'un taureau.
    /// </summary>
    internal class TaureauInventaire
    {
        /// <summary>
        /// Every field stays a string, even PaysId, which holds what CodeIdConverter produces.
        /// </summary>
        public string CodeVSE { get; set; }
        public string Nom { get; set; }
        public string NumeroOfficiel { get; set; }
        public string NumeroTravail { get; set; }
        /// <summary>
        /// Id du paysSemence.
        /// </summary>
        public string PaysId { get; set; }
        public string Race { get; set; }
        public string TypeVSE { get; set; }
    }
}
