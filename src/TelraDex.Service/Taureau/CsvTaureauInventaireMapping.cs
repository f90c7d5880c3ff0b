/*
 * Maps the seven columns of an inventory import onto TaureauInventaire by position. The country
 * sits in column 2 here, not column 0 as in the external import.
 */
using System.Collections.Generic;
using TinyCsvParser.Mapping;

namespace TelraDex.Service.Taureau
{
    /// <summary>
    /// Mapping pour un import inventaire.
    /// </summary>
    internal class CsvTaureauInventaireMapping : CsvMapping<TaureauInventaire>
    {
        public CsvTaureauInventaireMapping(Dictionary<string, string> paysDictionary)
            : base()
        {
            MapProperty(0, x => x.TypeVSE);
            MapProperty(1, x => x.CodeVSE);
            // This is the only converted column; the converter is built on the dictionary passed
            // in.
            MapProperty(2, x => x.PaysId, new CodeIdConverter(paysDictionary));
            MapProperty(3, x => x.NumeroOfficiel);
            MapProperty(4, x => x.NumeroTravail);
            // Race comes before Nom in this layout, which is the reverse of the external import.
            MapProperty(5, x => x.Race);
            MapProperty(6, x => x.Nom);
        }
    }
}
