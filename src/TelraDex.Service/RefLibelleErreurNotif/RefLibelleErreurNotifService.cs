/*
 * Reads and stores per-language labels for notification errors, each identified by error code,
 * country Id and language.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.RefLibelleErreurNotif
{
    public class RefLibelleErreurNotifService : BaseService, IRefLibelleErreurNotifService
    {
        public RefLibelleErreurNotifService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefLibelleErreurNotifService), logProvider)
        {
        }

        public async Task<RefLibelleErreurNotifDto> GetAsync(RefErreurNotifDto erreur, string codeLangage)
        {
            // erreur must be non-null. The match uses its Code and PaysId, plus the language's
            // Code through the Langage navigation.
            var t = await db.RefLibelleErreurNotif.FirstOrDefaultAsync(o => o.CodeRefErreurNotif == erreur.Code && o.PaysIdRefErreurNotif == erreur.PaysId && o.Langage.Code == codeLangage);

            // A missing label maps to null; RefErreurNotifDto is passed to the mapper as an
            // excluded type.
            return t.ToRefLibelleErreurNotifDto(new[] { typeof(RefErreurNotifDto) });
        }

        public async Task SaveAsync(RefLibelleErreurNotifDto libelle)
        {
            // A label already stored for the same code, country and language is left unchanged, so
            // a repeated save writes nothing.
            var existingRef = await db.RefLibelleErreurNotif.FirstOrDefaultAsync(o => o.CodeRefErreurNotif == libelle.CodeRefErreurNotif && o.PaysIdRefErreurNotif == libelle.PaysIdRefErreurNotif && o.LangageId == libelle.LangageId);
            if (existingRef != null)
                return;
            var t = libelle.ToRefLibelleErreurNotifEntity();
            db.Add(t);
            await db.SaveChangesAsync();
        }
    }
}
