/*
 * Binds positions 0 to 3 of an inventory line to the same four link fields, with the default
 * converters reading DateMaj and IsFavori.
 */
using TinyCsvParser.Mapping;

namespace TelraDex.Service.TaureauCheptel
{
    /// <summary>
    /// La liste des colonnes dans l'inventaire
    /// </summary>
    internal class CsvTaureauCheptelMapping : CsvMapping<TaureauCheptelInventaire>
    {
        public CsvTaureauCheptelMapping() : base()
        {
            MapProperty(0, x => x.IdTaureau);
            MapProperty(1, x => x.IdCheptel);
            MapProperty(2, x => x.DateMaj);
            MapProperty(3, x => x.IsFavori);
        }
    }
}
