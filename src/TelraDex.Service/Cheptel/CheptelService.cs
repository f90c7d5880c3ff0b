/*
 * Reads and writes herd (Cheptel) records through the EF Core context inherited from BaseService,
 * and maps entities to CheptelDto through extension methods. Reads either query Cheptels directly
 * or go through the CheptelUtilisateurs link table filtered by login. Writes either set one field
 * on an existing row, or insert and update a batch and add a link row for each newly inserted
 * herd. Each write method calls SaveChangesAsync itself, so every call commits on its own.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Service.CheptelUtilisateur;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.Cheptel
{
    public class CheptelService : BaseService, ICheptelService
    {
        public CheptelService(TelraDexContext db, ILoggerProvider logProvider)
            : base(db, typeof(CheptelService), logProvider)
        {
        }

        public async Task<List<CheptelDto>> GetAllAsync()
        {
            // Pays is loaded eagerly so that the DTO mapping has the country available.
            var list = await db.Cheptels.Include(o => o.Pays).ToListAsync();
            // An empty table gives null rather than an empty list, so callers must handle null.
            if (list == null || !list.Any())
            {
                return null;
            }
            // The herd numbered "99999999" is removed in memory after the check above, so the
            // result can still be an empty list.
            list.RemoveAll(o => o.Numero == "99999999");
            return list.Select(p => p.ToCheptelDto()).ToList();
        }

        public async Task<List<CheptelDto>> GetAllAsync(string login, DateTime? dateMaj, bool includePays = false)
        {
            // A user flagged isVersionLight gets an empty list before any herd query runs. An
            // unknown login matches no rows and carries on to the queries below.
            if (db.Utilisateurs
                .Where(o => o.Login == login)
                .Select(o => o.isVersionLight)
                .ToList().Any(o => o))
            {
                return new List<CheptelDto>();
            }
            // With no dateMaj, a fixed early date is used, so the DateMaj filter in effect keeps
            // every linked herd.
            var date = dateMaj ?? new DateTime(1950, 1, 1);
            // Both this query and the ones below filter by the same login, so the later in-memory
            // Contains check only drops herds whose link disappeared between the two round trips.
            List<string> userCheptelIds = db.CheptelUtilisateurs
                    .Where(o => o.Utilisateur.Login == login).Select(o => o.CheptelId).ToList();
            if (!includePays)
            {
                // PaysDto is passed to ToCheptelDto as an excluded type, and this branch does not
                // Include Pays.
                var excludedTypes = new[] { typeof(PaysDto) };
                return (await db.CheptelUtilisateurs
                    .Where(o => o.Utilisateur.Login == login && o.Cheptel.DateMaj >= date)
                    .Select(o => o.Cheptel.ToCheptelDto(excludedTypes)).ToListAsync())
                    .Where(o => userCheptelIds.Contains(o.Id)).ToList();
            }
            // This branch includes Pays through the link's Cheptel navigation and maps to DTOs in
            // memory after ToListAsync.
            return (await db.CheptelUtilisateurs
                    .Where(o => o.Utilisateur.Login == login && o.Cheptel.DateMaj >= date)
                    .Select(o => o)
                    .Include(c => c.Cheptel.Pays)
                    .ToListAsync()).Select(o => o.Cheptel.ToCheptelDto())
                    .Where(o => userCheptelIds.Contains(o.Id)).ToList();
        }

        public async Task<List<CheptelUtilisateurDto>> GetAllCheptelUtilisateurAsync(string login)
        {
            // The herd with its country and the user are both loaded, so the link DTO is built
            // only from loaded data.
            var list = await db.CheptelUtilisateurs.Select(o => o)
                .Include(o => o.Cheptel.Pays)
                .Include(o => o.Utilisateur)
                .Where(o => o.Utilisateur.Login == login)
                .ToListAsync();

            return list.Select(o => o.ToCheptelUtilisateurDto()).ToList();
        }

        public async Task<List<CheptelDto>> GetAllCorresponding(string login, List<TelraDex.Model.CheptelModel> models)
        {
            var entities = await db.CheptelUtilisateurs.Where(o => o.Utilisateur.Login == login)
                .Select(o => o.Cheptel)
                .Include(p => p.Pays)
                .ToListAsync();
            List<CheptelDto> result = new List<CheptelDto>();
            if (entities == null)
            {
                return result;
            }
            // The list is filled in the same order as entities, so an index found in entities
            // picks the matching DTO.
            List<CheptelDto> list = new List<CheptelDto>();
            foreach (TelraDex.Entity.Cheptel c in entities)
            {
                list.Add(c.ToCheptelDto());
            }

            // The result follows the order of models. A model that matches no linked herd is
            // skipped, and a repeated model adds the same DTO again: models [A, X, A] with only A
            // linked give [A, A].
            foreach (TelraDex.Model.CheptelModel model in models)
            {
                // A match needs both Numero and Pays.Code to be equal under case-sensitive string
                // comparison, and FindIndex takes the first match.
                int index = entities.FindIndex(item => item.Numero.Equals(model.Numero) && item.Pays.Code.Equals(model.CodePays));
                if (index >= 0)
                {
                    result.Add(list.ElementAt(index));
                }
            }
            return result;
        }

        public async Task<CheptelDto> GetAsync(string id)
        {
            var entity = await db.Cheptels.Include(o => o.Pays)
                .FirstOrDefaultAsync(o => o.Id == id);
            return entity?.ToCheptelDto();
        }

        public async Task<CheptelDto> GetAsync(string codePays, string numero)
        {
            var entity = await this.db.Cheptels.Include(o => o.Pays)
                .FirstOrDefaultAsync(o => o.Pays.Code == codePays && o.Numero == numero);
            return entity?.ToCheptelDto();
        }

        public async Task<CheptelDto> GetCheptelUtilisateurAsync(string cheptelId, string userLogin)
        {
            // Returns null when the herd exists but has no link to this login.
            var entity = await db.CheptelUtilisateurs.Where(o => o.CheptelId == cheptelId && o.Utilisateur.Login == userLogin)
                .Select(o => o.Cheptel).Include(p => p.Pays).FirstOrDefaultAsync();
            return entity?.ToCheptelDto();
        }

        public async Task SaveDateAppelEdel(CheptelDto cheptel)
        {
            // Find looks at tracked entities before querying, and an unknown Id makes the method
            // do nothing.
            var entity = this.db.Cheptels.Find(cheptel.Id);
            if (entity != null)
            {
                //On sauvegarde UNIQUEMENT la DateDernierAppel edel pour ne pas passer par le traitement de sauvegarde post sync
                //qui synchronisera le chpetel en MODE SYNCHRO_OUI (cf TableTriggerConfiguration : NumeroEvenement 220)
                entity.DateDernierAppelEdel = cheptel.DateDernierAppelEdel;
                this.db.Entry(entity).State = EntityState.Modified;
                await this.db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Methode qui permet de sauvegarder une liste de cheptel pour un utilisateur
        /// </summary>
        public async Task SaveRangeWithUtilisateurAsync(List<CheptelDto> cheptels, string login)
        {
            // A null or empty list returns before the user is even checked.
            if (cheptels == null || cheptels.Count == 0)
            {
                return;
            }
            //Recupération de l'utilisateur :
            //Verification existance de l'utilisateur
            var user = await db.Utilisateurs.Where(o => o.Login == login).FirstOrDefaultAsync();
            // The second lookup compares lowercased logins, so it finds a user whose login differs
            // only in case. That case gets its own message, while no match at all gives the
            // generic login error.
            var userBadCase = await db.Utilisateurs.Where(o => o.Login.ToLower() == login.ToLower()).FirstOrDefaultAsync();
            if (user == null && userBadCase != null)
            {
                throw new Common.Exceptions.MetierException("Email incorrect, vérifier la casse (Majuscule/Minuscule)"); //Throw une erreur avec le message spécifique pour ce cas.
            }
            else if (user == null && userBadCase == null)
            {
                throw new Common.Exceptions.MetierException(Resources.AppResources.LoginMdPIncorrect);
            }

            try
            {
                foreach (var item in cheptels)
                {
                    // Find by Id decides, item by item, between inserting and updating.
                    var dbCheptel = db.Cheptels.Find(item.Id);
                    if (dbCheptel == null)
                    {
                        dbCheptel = item.ToCheptelEntity();
                        //Le pays existe déjà : seul son Id est gardé
                        dbCheptel.Pays = null;
                        //On insere le sélectionner :
                        db.Add(dbCheptel);
                        // The link row is added only for new herds and uses dbCheptel.Id as it
                        // stands before saving. An existing herd gets no link to this user.
                        db.Add(new TelraDex.Entity.CheptelUtilisateur
                        {
                            CheptelId = dbCheptel.Id,
                            UtilisateurId = user.Id,
                        }); //Ajout du lien pour suivre l'utilisateur a l'origine de l'insertion
                    }
                    else
                    {
                        // An update copies only Numero and PaysId, and every other DTO field is
                        // ignored.
                        dbCheptel.Numero = item.Numero;
                        dbCheptel.PaysId = item.PaysId;
                        db.Entry(dbCheptel).State = EntityState.Modified;
                    }
                }

                // All inserts and updates go through one SaveChangesAsync, so the batch is
                // committed together.
                await db.SaveChangesAsync();
            }
            catch (DbUpdateException e)
            {
                // Database errors are logged and wrapped with the inner message. Other exceptions
                // are wrapped with a generic save error and are not logged.
                Log.LogError(e, "Erreur SQL");
                throw new Common.Exceptions.MetierException(Resources.AppResources.ErreurSQL + " : " + e.InnerException?.Message, e);
            }
            catch (Exception e)
            {
                throw new Common.Exceptions.MetierException(Resources.AppResources.ErreurSauvegarde, e);
            }
        }

        public async Task SetConsentementAsync(string cheptelId, bool consentement = true)
        {
            var entity = db.Cheptels.Find(cheptelId);
            // Consentement defaults to true, so a call without the flag grants consent.
            entity.Consentement = consentement;
            db.Entry(entity).State = EntityState.Modified;
            await db.SaveChangesAsync();
        }

        public async Task<CheptelDto> GetCheptelLightMode()
        {
            // Looks up one herd by a fixed Id without loading Pays, and returns null if that row
            // is absent.
            return (await db.Cheptels.FirstOrDefaultAsync(o => o.Id == "fc0e3ed4-0444-4232-a410-c3fdce397de6"))?.ToCheptelDto();
        }
    }
}
