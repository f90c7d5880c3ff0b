/*
 * Reads, saves, validates and deletes IA records through the TelraDexContext passed to
 * BaseService, and maps entities to IADto with IAServiceMapper. A record's progress is held in the
 * CodeEtat string code: the sync queries pick records by code, Validate sets it to EN_Valide, and
 * SaveAsync leaves a stored record alone once it is EN_Valide. Each write method calls
 * SaveChangesAsync itself, so callers need no separate commit step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Resources;
using TelraDex.Service.RefLibelleErreurNotif;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace TelraDex.Service.IA
{
    public class IAService : BaseService, IIAService
    {
        public IAService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(IAService), logProvider)
        {
        }

        /// <summary>
        /// Throws MetierException when no record has this id; otherwise marks the entity Deleted
        /// and saves at once.
        /// </summary>
        public async Task DeleteAsync(string iaId)
        {
            var ia = await db.IAs.FindAsync(iaId);

            if (ia == null)
            {
                throw new MetierException(AppResources.IANull);
            }

            db.Entry(ia).State = EntityState.Deleted;

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Returns records waiting to be sent (EN_EnAttente, EN_Renvoyer), plus EN_Deporte and
        /// EN_Envoye ones only when getDeported is true.
        /// </summary>
        public async Task<List<IADto>> GetAllASynchroniserAsync(bool withCheptel, bool getDeported)
        {
            // DTO types listed here are passed to the mapper to be skipped; CheptelDto joins them
            // unless withCheptel is true, and in that case Cheptel and its Pays are eager-loaded.
            var excludedTypes = new List<Type>() {typeof(RefErreurNotifDto), typeof(RefEtatNotifDto), typeof(RefSexageDto) };

            if (!withCheptel)
            {
                excludedTypes.Add(typeof(CheptelDto));
            }

            return await db.IAs.Where(o => o.CodeEtat == "EN_EnAttente" || o.CodeEtat == "EN_Renvoyer" || (getDeported && o.CodeEtat == "EN_Deporte") || (getDeported && o.CodeEtat == "EN_Envoye"))
                .If(withCheptel, q => q.Include(c => c.Cheptel).ThenInclude(p=>p.Pays)).Select(o => IAServiceMapper.ToIADto(o, excludedTypes.ToArray()))
                .ToListAsync();
        }

        /// <summary>
        /// Does nothing if the id is unknown, so a missing record is not reported to the caller.
        /// </summary>
        public async Task Validate(IADto ia)
        {
            var iaToAdd = db.Find<Entity.IA>(ia.Id);

            if (iaToAdd != null)
            {
                iaToAdd.CodeEtat = "EN_Valide";
                // Stamped with local time, which GetAllTraiteesAsync later compares against
                // dateMaj.
                iaToAdd.DateMaj = DateTime.Now;
                db.Entry(iaToAdd).State = EntityState.Modified;

                await db.SaveChangesAsync();
            }
        }

        public async Task<IADto> GetAsync(string id)
        {
            var query = await db.FindAsync<Entity.IA>(id);
            return IAServiceMapper.ToIADto(query);
        }

        public async Task<List<IADto>> GetAllTraiteesAsync(string login, DateTime? dateMaj)
        {
            // If any user with this login has isVersionLight set, no records are returned at all.
            var isSyncLight = db.Utilisateurs.Where(o => o.Login == login).Select(o => o.isVersionLight).ToList().Any(o => o);

            if (isSyncLight)
            {
                return new List<IADto>();
            }

            // A null dateMaj becomes 1950-01-01, which in practice returns every matching record.
            var date = dateMaj ?? new DateTime(1950, 1, 1);
            var userCheptelIds = db.CheptelUtilisateurs.Where(o => o.Utilisateur.Login == login).Select(o => o.CheptelId).ToList();

            // Keeps records of herds linked to the login, updated after the date and not in a send
            // or resend state, newest IA first.
            var list = await db.IAs
                .Include(o => o.Erreur)
                .Include(o => o.Etat)
                .Include(o => o.Sexage).Where(o => o.Cheptel.CheptelUtilisateurs.Any(c => c.Utilisateur.Login == login) && o.DateMaj > date && o.CodeEtat != "EN_Envoye" && o.CodeEtat != "EN_Renvoyer" && o.CodeEtat != "EN_Deporte")
                .OrderByDescending(o => o.DateIA)
                .Select(o => IAServiceMapper.ToIADto(o)).ToListAsync();

            var excludedTypes = new[] { typeof(RefErreurNotifDto) };
            // Loads the error labels for each record in error by error code and country, which
            // costs one extra query per such record.
            foreach (var ia in list)
            {
                if (ia.Erreur != null)
                {
                    ia.Erreur.RefLibelleErreurNotifs = db.RefLibelleErreurNotif.Where(o =>
                            o.CodeRefErreurNotif == ia.Erreur.Code && o.PaysIdRefErreurNotif == ia.Erreur.PaysId)
                        .Select(o => RefLibelleErreurNotifServiceMapper.ToRefLibelleErreurNotifDto(o, excludedTypes))
                        .ToList();
                }
            }

            // Keeps only records whose CheptelId is among the herd ids read for this login.
            list = list.Where(o => userCheptelIds.Contains(o.CheptelId)).ToList();

            return list;
        }

        /// <summary>
        /// Each flag adds a filter only when true, and the filters combine with AND; for example
        /// lastMonth and inError both true give records from the last month that are in EN_Erreur.
        /// </summary>
        public async Task<List<IADto>> GetIAsAsync(string cheptelId, bool lastMonth = false, bool inError = false, bool noTransfered = false)
        {
            DateTime dernierMois = DateTime.Now.AddMonths(-1);
            return await db.IAs
                .Include(o => o.Cheptel)
                .Include(o => o.Erreur)
                .Include(o => o.Etat)
                .Include(o => o.Sexage).Where(o => o.CheptelId == cheptelId && (!lastMonth || o.DateIA >= dernierMois) && (!inError || o.CodeEtat == "EN_Erreur") && (!noTransfered || (o.CodeEtat != "EN_Envoye" && o.CodeEtat != "EN_Valide")))
                .OrderByDescending(o => o.DateIA)
                .Select(o => IAServiceMapper.ToIADto(o)).ToListAsync();
        }

        /// <summary>
        /// Runs synchronously despite its name and returns a list of anonymous objects holding only
        /// the listed columns, newest first.
        /// </summary>
        public object GetIAsForListAsync(string cheptelId)
        {
            return db.IAs
                .Where(o => o.CheptelId == cheptelId)
                .OrderByDescending(o => o.DateIA)
                .Select(o => new
                {
                    o.Id,
                    o.DateIA,
                    o.CodePaysAnimal,
                    o.NumeroOfficielAnimal,
                    o.NumeroTravailAnimal,
                    o.NomAnimal,
                    o.CodePaysTaureau,
                    o.NumeroOfficielTaureau,
                    o.NomTaureau,
                    o.CodeSexage,
                    o.CodeEtat,
                    o.Note,
                    o.Commentaire,
                }).ToList();
        }

        public async Task<List<IADto>> GetIAsVacheAsync(string codePays, string numeroOfficiel)
        {
            return await db.IAs
                .Include(o => o.Etat)
                .Include(o => o.Sexage).Where(o => o.CodePaysAnimal == codePays && o.NumeroOfficielAnimal == numeroOfficiel)
                .OrderByDescending(o => o.DateIA)
                .Select(o => IAServiceMapper.ToIADto(o)).ToListAsync();
        }

        public async Task<int> NumberAIToSend()
        {
            // Counts EN_EnAttente and EN_Erreur records across all herds.
            return await db.IAs.Select(o => o).Where(o => o.CodeEtat == "EN_EnAttente" || o.CodeEtat == "EN_Erreur").CountAsync();
        }

        /// <summary>
        /// An empty or unknown Id is inserted, a stored record not yet EN_Valide is replaced, and
        /// an EN_Valide record stays unchanged while the mapped input is still returned.
        /// </summary>
        public async Task<IADto> SaveAsync(IADto ia)
        {
            var iaToAddOrUpdate = IAServiceMapper.ToIAEntity(ia);

            try
            {
                if (string.IsNullOrEmpty(iaToAddOrUpdate.Id))
                {
                    db.IAs.Add(iaToAddOrUpdate);
                }
                else
                {
                    var iaEntity = db.IAs.Find(iaToAddOrUpdate.Id);

                    if (iaEntity == null)
                    {
                        db.IAs.Add(iaToAddOrUpdate);
                    }
                    else
                    {
                        if (iaEntity.CodeEtat != "EN_Valide")
                        {
                            // Find above left an entity with this key tracked, and EF Core cannot
                            // track a second instance with the same key, so this runs before
                            // Update.
                            db.DetachLocal<Entity.IA>(iaToAddOrUpdate, iaToAddOrUpdate.Id);
                            db.IAs.Update(iaToAddOrUpdate);
                        }
                    }
                }

                await db.SaveChangesAsync();

                return IAServiceMapper.ToIADto(iaToAddOrUpdate);
            }
            catch (DbUpdateException ex)
            {
                Log.LogError(ex, "Erreur SQL");
                // Detaching the failed entity keeps it from being written again by a later
                // SaveChanges on the same context.
                db.Entry(iaToAddOrUpdate).State = EntityState.Detached;
                throw new MetierException($"{AppResources.ErreurSQL} : {ex.InnerException?.Message}", ex);
            }
            catch (Exception ex)
            {
                db.Entry(iaToAddOrUpdate).State = EntityState.Detached;

                throw new MetierException(AppResources.ErreurSauvegarde, ex);
            }
        }
    }
}
