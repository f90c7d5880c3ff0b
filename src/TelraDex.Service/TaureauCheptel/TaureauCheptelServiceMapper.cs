/*
 * Extension methods convert a taureau–cheptel link between entity and DTO. They copy its keys,
 * DateMaj and IsFavori, and pass the linked Taureau and Cheptel through their own mappers. Null
 * input yields null in both directions.
 */
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Service.Cheptel;
using TelraDex.Service.Taureau;

namespace TelraDex.Service.TaureauCheptel
{
    /// <summary>
    ///  Transforme un DTO en entité et inversement 
    /// </summary>
    public static class TaureauCheptelServiceMapper
    {
        /// <summary>
        /// Convertit une entité en Dto
        /// </summary>
        /// <param name="taureauCheptel"></param>
        /// <returns></returns>
        public static TaureauCheptelDto ToTaureauCheptelDto(this TelraDex.Entity.TaureauCheptel taureauCheptel)
        {
            if (taureauCheptel == null)
            {
                return null;
            }
            // Taureau and Cheptel are handed to their mappers as they are, so a navigation that
            // was not loaded reaches ToTaureauDto or ToCheptelDto as null; calling an extension
            // method on null does not throw by itself.
            return new TaureauCheptelDto
            {
                IdCheptel = taureauCheptel.IdCheptel,
                DateMaj = taureauCheptel.DateMaj,
                IdTaureau = taureauCheptel.IdTaureau,
                IsFavori = taureauCheptel.IsFavori,
                Taureau = taureauCheptel.Taureau.ToTaureauDto(),
                Cheptel = taureauCheptel.Cheptel.ToCheptelDto()
            };
        }

        /// <summary>
        /// Converti un dto en entité
        /// </summary>
        /// <param name="taureauCheptel"></param>
        /// <returns></returns>
        public static TelraDex.Entity.TaureauCheptel ToTaureauCheptelEntity(this TaureauCheptelDto taureauCheptel)
        {
            if (taureauCheptel == null)
            {
                return null;
            }
            // The reverse direction also nests Taureau and Cheptel, so the entity carries whatever
            // ToTaureauEntity and ToCheptelEntity build alongside the copied keys IdTaureau and
            // IdCheptel.
            return new TelraDex.Entity.TaureauCheptel
            {
                IdCheptel = taureauCheptel.IdCheptel,
                DateMaj = taureauCheptel.DateMaj,
                IdTaureau = taureauCheptel.IdTaureau,
                IsFavori = taureauCheptel.IsFavori,
                Taureau = taureauCheptel.Taureau.ToTaureauEntity(),
                Cheptel = taureauCheptel.Cheptel.ToCheptelEntity()
            };
        }
    }
}
