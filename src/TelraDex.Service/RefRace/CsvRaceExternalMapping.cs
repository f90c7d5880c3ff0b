using TinyCsvParser.Mapping;

namespace TelraDex.Service.RefRace
{
    /// <summary>
    /// La liste des colonnes dans le fichier export avec les séparateurs passées en paramètre
    /// </summary>
    internal class CsvRaceExternalMapping : CsvMapping<TelraDex.Entity.RefRace>
    {
        /// <summary>
        /// Column order differs from CsvRaceMapping: here DateMaj comes second and Libelle precedes
        /// LibelleCourt, and rows map straight onto the entity.
        /// </summary>
        public CsvRaceExternalMapping() : base()
        {
            MapProperty(0, x => x.IdRace);
            MapProperty(1, x => x.DateMaj);
            MapProperty(2, x => x.Libelle);
            MapProperty(3, x => x.LibelleCourt);
        }
    }
}
