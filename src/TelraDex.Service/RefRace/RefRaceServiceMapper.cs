/*
 * Extension methods copy the four race fields between the RefRace entity and RefRaceDto in either
 * direction, returning null for null input so calls can be chained without a prior check.
 */
using TelraDex.Dto;
using TelraDex.Entity;

namespace TelraDex.Service.RefRace
{
    /// <summary>
    /// Classe d'extension pour transformer une entité en Dto et inversement
    /// </summary>
	public static class RefRaceServiceMapper
	{

        /// <summary>
        /// Builds a new DTO each time, so later changes to it leave the entity untouched.
        /// </summary>
        public static RefRaceDto ToRefRaceDto(this TelraDex.Entity.RefRace refRace)
        {
            if (refRace == null)
            {
                return null;
            }
            return new RefRaceDto
            {
                IdRace = refRace.IdRace,
                Libelle = refRace.Libelle,
                LibelleCourt = refRace.LibelleCourt,
                DateMaj = refRace.DateMaj,
            };
        }

        /// <summary>
        /// Creates a fresh entity that no context tracks until it is attached or added.
        /// </summary>
        public static TelraDex.Entity.RefRace ToRefRaceEntity(this RefRaceDto refRace)
        {
            if (refRace == null)
            {
                return null;
            }
            return new TelraDex.Entity.RefRace
            {
                IdRace = refRace.IdRace,
                Libelle = refRace.Libelle,
                LibelleCourt = refRace.LibelleCourt,
                DateMaj = refRace.DateMaj,
            };
        }
    }
}
