/*
 * Binds positions 0 to 3 of a taureau–cheptel CSV line to IdTaureau, IdCheptel, DateMaj and
 * IsFavori, and reads the last field through TinyCsvParser's BooleanConverter.
 */
using TinyCsvParser.Mapping;
using TinyCsvParser.TypeConverter;

namespace TelraDex.Service.TaureauCheptel
{
    /// <summary>
    /// La liste des colonnes dans un csv
    /// </summary>
    internal class CsvTaureauCheptelExternalMapping : CsvMapping<TelraDex.Entity.TaureauCheptel>
    {
        public CsvTaureauCheptelExternalMapping() : base()
        {
            MapProperty(0, x => x.IdTaureau);
            MapProperty(1, x => x.IdCheptel);
            MapProperty(2, x => x.DateMaj); 
            MapProperty(3, x => x.IsFavori, new BooleanConverter());
        }
    }
}
