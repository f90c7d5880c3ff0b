/*
 * Maps RefErreurNotif between entity and DTO. The code, PaysId and DateMaj are copied, and the
 * nested country goes through the Pays mappers.
 */
using System;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Service.Pays;
using TelraDex.Service.RefLibelleErreurNotif;

namespace TelraDex.Service.RefErreurNotif
{
    public static class RefErreurNotifServiceMapper
    {
        /// <summary>
        /// The nested Pays DTO is built through excludedTypes.HasType with the list passed in; the
        /// scalar fields are always copied.
        /// </summary>
        public static RefErreurNotifDto ToRefErreurNotifDto(this TelraDex.Entity.RefErreurNotif refErreurNotif, params Type[] excludedTypes)
        {
            if (refErreurNotif == null)
                return null;

            return new RefErreurNotifDto()
            {
                Code = refErreurNotif.Code,
                Pays = excludedTypes.HasType(() => refErreurNotif.Pays.ToPaysDto()),
                PaysId = refErreurNotif.PaysId,
                DateMaj = refErreurNotif.DateMaj
            };
        }

        public static TelraDex.Entity.RefErreurNotif ToRefErreurNotifEntity(this RefErreurNotifDto refErreurNotif)
        {
            if (refErreurNotif == null)
                return null;

            return new TelraDex.Entity.RefErreurNotif()
            {
                Code = refErreurNotif.Code,
                Pays = refErreurNotif.Pays.ToPaysEntity(),
                PaysId = refErreurNotif.PaysId,
                DateMaj = refErreurNotif.DateMaj
            };
        }
    }
}
