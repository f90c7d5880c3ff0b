/*
 * Binds token positions 0 to 3 of each parsed inventory line to the department, cheptel number,
 * country code and organisme code properties, in that order.
 */
using TinyCsvParser.Mapping;

namespace TelraDex.Service.RefLienOrganisme
{
    /// <summary>
    /// La liste des colonnes dans l'inventaire
    /// </summary>
    internal class CsvRefLienOrganismeMapping : CsvMapping<RefLienOrganismeInventaire>
    {
        public CsvRefLienOrganismeMapping() : base()
        {
            MapProperty(0, x => x.Departement);
            MapProperty(1, x => x.NumeroCheptel);
            MapProperty(2, x => x.CodePays);
            MapProperty(3, x => x.CodeOrganisme);
        }
    }
}
