using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Service.Langage;
using TelraDex.Service.RefErreurNotif;

namespace TelraDex.Service.RefLibelleErreurNotif
{
    public static class RefLibelleErreurNotifServiceMapper
    {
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
