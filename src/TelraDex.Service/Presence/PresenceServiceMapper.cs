/*
 * Maps a Presence, which links an Animal to a Cheptel with entry and exit dates, between entity
 * and DTO in both directions.
 */
using System;
using TelraDex.Dto;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;

namespace TelraDex.Service.Presence
{
    public static class PresenceServiceMapper
    {
        /// <summary>
        /// Nested Animal and Cheptel DTOs are built through excludedTypes.HasType, whose lambdas
        /// forward their argument to the nested mappers. The foreign keys and dates are always
        /// copied.
        /// </summary>
        public static PresenceDto ToPresenceDto(this TelraDex.Entity.Presence presence, params Type[] excludedTypes)
        {
            if (presence == null)
                return null;

            return new PresenceDto
            {
                Animal = excludedTypes.HasType(e => presence.Animal.ToAnimalDto(e)),
                AnimalId = presence.AnimalId,
                Cheptel = excludedTypes.HasType(e => presence.Cheptel.ToCheptelDto(e)),
                CheptelId = presence.CheptelId,
                DateEntree = presence.DateEntree,
                DateSortie = presence.DateSortie,
            };
        }

        public static TelraDex.Entity.Presence ToPresenceEntity(this PresenceDto presence)
        {
            if (presence == null)
                return null;

            return new TelraDex.Entity.Presence
            {
                Animal = presence.Animal?.ToAnimalEntity(),
                AnimalId = presence.AnimalId,
                Cheptel = presence.Cheptel?.ToCheptelEntity(),
                CheptelId = presence.CheptelId,
                DateEntree = presence.DateEntree,
                DateSortie = presence.DateSortie,
            };
        }
    }
}
