using TinyCsvParser.Mapping;

namespace TelraDex.Service.RefRace
{
    /// <summary>
    /// La liste des colonnes dans l'inventaire
    /// </summary>
    internal class CsvRaceMapping : CsvMapping<RefRaceInventaire>
    {
        public CsvRaceMapping() : base()
        {
            // Unlike the export mapping, the inventory has no DateMaj column and puts LibelleCourt
            // before Libelle.
            MapProperty(0, x => x.IdRace);
            MapProperty(1, x => x.LibelleCourt);
            MapProperty(2, x => x.Libelle); 
        }
    }
}
