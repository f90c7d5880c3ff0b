/*
 * Converts error labels between entity and DTO, copying the text, language Id, update date and the
 * error's code and country keys. Toward the DTO, the nested language and error go through
 * excludedTypes.HasType. Toward the entity, they are converted only when present.
 */
using System;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Service.Langage;
using TelraDex.Service.RefErreurNotif;

namespace TelraDex.Service.RefLibelleErreurNotif
{
    public static class RefLibelleErreurNotifServiceMapper
    {
        public static RefLibelleErreurNotifDto ToRefLibelleErreurNotifDto(this TelraDex.Entity.RefLibelleErreurNotif refLibelleErreurNotif, params Type[] excludedTypes)
        {
            if (refLibelleErreurNotif == null)
                return null;

            return new RefLibelleErreurNotifDto()
            {
                Langage = excludedTypes.HasType(() => refLibelleErreurNotif.Langage.ToLangageDto()),
                LangageId = refLibelleErreurNotif.LangageId,
                Libelle = refLibelleErreurNotif.Libelle,
                RefErreurNotif = excludedTypes.HasType(e => refLibelleErreurNotif.RefErreurNotif.ToRefErreurNotifDto(e)),
                DateMaj = refLibelleErreurNotif.DateMaj,
                CodeRefErreurNotif = refLibelleErreurNotif.CodeRefErreurNotif,
                PaysIdRefErreurNotif = refLibelleErreurNotif.PaysIdRefErreurNotif,
            };
        }

        public static TelraDex.Entity.RefLibelleErreurNotif ToRefLibelleErreurNotifEntity(this RefLibelleErreurNotifDto refLibelleErreurNotif)
        {
            if (refLibelleErreurNotif == null)
                return null;

            return new TelraDex.Entity.RefLibelleErreurNotif()
            {
                Langage = refLibelleErreurNotif.Langage?.ToLangageEntity(),
                LangageId = refLibelleErreurNotif.LangageId,
                Libelle = refLibelleErreurNotif.Libelle,
                RefErreurNotif = refLibelleErreurNotif.RefErreurNotif?.ToRefErreurNotifEntity(),
                DateMaj = refLibelleErreurNotif.DateMaj,
                CodeRefErreurNotif = refLibelleErreurNotif.CodeRefErreurNotif,
                PaysIdRefErreurNotif = refLibelleErreurNotif.PaysIdRefErreurNotif,
            };
        }
    }
}
