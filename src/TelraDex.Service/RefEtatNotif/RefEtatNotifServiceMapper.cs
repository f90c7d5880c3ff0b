/*
 * Copies the Code, CodeTrad and DateMaj of a notification state between entity and DTO in both
 * directions. Null input returns null, so a lookup that finds nothing maps straight through.
 */
using TelraDex.Dto;

namespace TelraDex.Service.RefEtatNotif
{
    public static class RefEtatNotifServiceMapper
    {
        public static RefEtatNotifDto ToRefEtatNotifDto(this TelraDex.Entity.RefEtatNotif refEtatNotif)
        {
            if (refEtatNotif == null)
                return null;

            return new RefEtatNotifDto()
            {
                Code = refEtatNotif.Code,
                CodeTrad = refEtatNotif.CodeTrad,
                DateMaj = refEtatNotif.DateMaj
            };
        }

        public static TelraDex.Entity.RefEtatNotif ToRefEtatNotifEntity(this RefEtatNotifDto refEtatNotif)
        {
            // A null DTO gives a null entity, matching the other direction.
            if (refEtatNotif == null)
                return null;

            return new TelraDex.Entity.RefEtatNotif()
            {
                Code = refEtatNotif.Code,
                CodeTrad = refEtatNotif.CodeTrad,
                DateMaj = refEtatNotif.DateMaj
            };
        }
    }
}
