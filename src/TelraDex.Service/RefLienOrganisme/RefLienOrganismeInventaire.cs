namespace TelraDex.Service.RefLienOrganisme
{
    /// <summary>
    /// L'objet utilisé à la mapping avec TinyCsvParser pour importer les correspondances cheptel / organisme
    /// </summary>
    internal class RefLienOrganismeInventaire
    {
        /// <summary>
        /// Every field stays text, so no conversion can fail while reading a row.
        /// </summary>
        public string Departement { get; set; }
        public string NumeroCheptel { get;set; }
        public string CodePays { get; set; }
        public string CodeOrganisme { get; set; }
    }
}
