/*
 * Creates and reads per-country error codes and their per-language labels. AddAsync reuses or adds
 * the RefErreurNotif and adds a RefLibelleErreurNotif only when that language has none. It saves
 * both with one SaveChangesAsync and reports failures as MetierException. GetAsync finds a code by
 * country code, not by Id, and loads the Pays with it.
 */
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.RefErreurNotif
{
    public class RefErreurNotifService : BaseService, IRefErreurNotifService
    {
        public RefErreurNotifService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefErreurNotifService), logProvider)
        {
        }

        public async Task<RefErreurNotifDto> AddAsync(string paysId, string codeErreur, string libelle, string langageCode)
        {
            // The existing error is matched on the exact PaysId, while the country lookup below
            // ignores case.
            var existante = await db.RefErreurNotif.FirstOrDefaultAsync(o => o.Code == codeErreur && o.PaysId == paysId);
            var pays = await db.Pays.FirstOrDefaultAsync(o => o.Id.ToLower() == paysId.ToLower());
            // A new error takes the Id as stored in Pays, so "abc" is saved as "ABC" when that
            // country exists. An unknown Id is kept as given.
            var refErreurNotif = existante ?? new TelraDex.Entity.RefErreurNotif() { Code = codeErreur, DateMaj = DateTime.Now, PaysId = pays?.Id ?? paysId };
            TelraDex.Entity.RefLibelleErreurNotif libelleErreur = null;
            try
            {
                if (existante == null)
                    db.RefErreurNotif.Add(refErreurNotif);
                // FirstAsync throws for an unknown language code, and the general catch turns that
                // into a MetierException.
                var langage = await db.Langages.FirstAsync(o => o.Code == langageCode);
                // The label check goes by error code and language Id only.
                if (!await db.RefLibelleErreurNotif.AnyAsync(o => o.CodeRefErreurNotif == refErreurNotif.Code && o.LangageId == langage.Id))
                {
                    libelleErreur = new TelraDex.Entity.RefLibelleErreurNotif()
                    {
                        RefErreurNotif = refErreurNotif,
                        DateMaj = DateTime.Now,
                        LangageId = langage.Id,
                        Libelle = libelle
                    };
                    db.RefLibelleErreurNotif.Add(libelleErreur);
                }
                await db.SaveChangesAsync();
                return refErreurNotif.ToRefErreurNotifDto();
            }
            catch (DbUpdateException e)
            {
                Log.LogError(e, "Erreur SQL");
                throw new MetierException(AppResources.ErreurSQL + " : " + e.InnerException?.Message, e);
            }
            catch (Exception e)
            {
                // Detaching stops the unsaved entities from being written by a later
                // SaveChangesAsync on this context.
                db.Entry(refErreurNotif).State = EntityState.Detached;
                if (libelleErreur != null)
                    db.Entry(libelleErreur).State = EntityState.Detached;
                throw new MetierException(AppResources.ErreurSauvegarde, e);
            }
        }

        public async Task<RefErreurNotifDto> GetAsync(string codePays, string codeErreur)
        {
            var refErreurNotif = await db.RefErreurNotif.Include(o => o.Pays).FirstOrDefaultAsync(o => o.Pays.Code == codePays && o.Code == codeErreur);

            return refErreurNotif?.ToRefErreurNotifDto();
        }
    }
}
