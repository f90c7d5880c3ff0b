/*
 * Converts Taureau entities to TaureauDto and back, field by field, and hands the two nested
 * country objects to the Pays mappers. Both directions return null for null input. Both copy the
 * same eleven values: each country id travels next to its nested object.
 */
using TelraDex.Dto;
using TelraDex.Service.Pays;

namespace TelraDex.Service.Taureau
{
    public static class TaureauServiceMapper
    {
        /// <summary>
        /// Méthode d'extension permettant
        /// de convertir un objet taureau en TaureauDto.
        /// </summary>
        /// <param name="taureau">Taureau entité.</param>
        /// <returns>TaureauDto.</returns>
        public static TaureauDto ToTaureauDto(this Entity.Taureau taureau)
        {
            // A null entity gives a null DTO instead of throwing, so callers that map optional
            // results must still check for null.
            if (taureau == null)
            {
                return null;
            }

            // Pays and PaysUtilisation are converted as nested objects, and their ids are copied
            // as well, so the DTO carries both forms.
            return new TaureauDto
            {
                DateMaj = taureau.DateMaj,
                Nom = taureau.Nom,
                NumeroOfficiel = taureau.NumeroOfficiel,
                NumeroTravail = taureau.NumeroTravail,
                Pays = taureau.Pays.ToPaysDto(),
                PaysId = taureau.PaysId,
                PaysUtilisation = taureau.PaysUtilisation.ToPaysDto(),
                PaysUtilisationId = taureau.PaysUtilisationId,
                Race = taureau.Race,
                Id = taureau.Id,
                Local = taureau.Local
            };
        }

        /// <summary>
        /// Méthode d'extension permettant
        /// de convertir un TaureauDto en Taureau.
        /// </summary>
        /// <param name="taureau">Taureau.</param>
        /// <returns>Taureau entité.</returns>
        public static Entity.Taureau ToTaureauEntity(this TaureauDto taureau)
        {
            if (taureau == null)
            {
                return null;
            }

            // This mirrors ToTaureauDto field for field, so a property added to one method must be
            // added to the other.
            return new Entity.Taureau
            {
                Nom = taureau.Nom,
                NumeroOfficiel = taureau.NumeroOfficiel,
                NumeroTravail = taureau.NumeroTravail,
                Pays = taureau.Pays.ToPaysEntity(),
                PaysId = taureau.PaysId,
                PaysUtilisation = taureau.PaysUtilisation.ToPaysEntity(),
                PaysUtilisationId = taureau.PaysUtilisationId,
                Race = taureau.Race,
                DateMaj = taureau.DateMaj,
                Id = taureau.Id,
                Local = taureau.Local
            };
        }
    }
}
