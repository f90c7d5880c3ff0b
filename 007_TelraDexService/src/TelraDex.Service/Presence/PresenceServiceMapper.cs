using TelraDex.Dto;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;

namespace TelraDex.Service.Presence
{
    public static class PresenceServiceMapper
    {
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
