/*
 * Manages user accounts through the shared context: saving from a DTO, creating or reactivating an
 * account linked to its cheptels, reading users and storing their Edel credentials. A user counts
 * as deleted when DateSuppression is set, and most reads filter those out. Writes convert DTOs
 * with UtilisateurServiceMapper and, for an existing row, call DetachLocal before Update so the
 * fresh instance can be attached, then save with SaveChangesAsync.
 */
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace TelraDex.Service.Utilisateur
{
    public class UtilisateurService : BaseService, IUtilisateurService
    {
        private static Random random;

        public UtilisateurService(TelraDexContext db,
            ILoggerProvider logProvider) : base(db, typeof(UtilisateurService), logProvider)
        {
        }

        public async Task SaveAsync(UtilisateurDto user)
        {
            // The existence check runs on the database, so the DTO's Id decides between insert and
            // update.
            bool userExists = db.Utilisateurs.Any(o => o.Id == user.Id);
            Entity.Utilisateur userDb = user.ToUtilisateurEntity();
            if (!userExists)
            {
                this.db.Add(userDb);
            }
            else
            {
                this.db.DetachLocal<Entity.Utilisateur>(userDb, userDb.Id);
                // Update marks every property modified, so all columns, DateSuppression included,
                // are overwritten with the DTO's values.
                this.db.Update(userDb);
            }
            await this.db.SaveChangesAsync();
        }
        
        public async Task CreerCompteAsync(CompteModel compte)
        {
            random = new Random();
            Entity.Utilisateur existingUser = await db.Utilisateurs.FirstOrDefaultAsync(o => o.Login  == compte.Login);
            bool userExistsDeleted = existingUser != null  && existingUser.DateSuppression != null;
            // An empty or missing cheptel list is accepted only when reactivating a deleted login.
            if (compte.Cheptels == null || compte.Cheptels?.Count == 0)
            {
                if (!userExistsDeleted)
                {
                    throw new MetierException("Il faut au moins un cheptel.");
                }
            }

            if (compte.Cheptels != null)
            {
                if (compte.Cheptels?.Count != 0)
                {
                    // Codes are compared in lower case and deduplicated: cheptels with "AB", "ab"
                    // and "zz", where only "ab" exists, fail with "Code(s) pays inconnu(s) : zz"
                    // before anything is changed.
                    List<string> codesPaysParam = compte.Cheptels.Select(o => o.CodePays.ToLower()).Distinct().ToList();
                    List<string> codesPaysDb = db.Pays.Select(o => o.Code.ToLower()).ToList();
                    List<string> codesDontPasExistant = new List<string>();
                    foreach (string code in codesPaysParam)
                    {
                        if (!codesPaysDb.Contains(code))
                        {
                            codesDontPasExistant.Add(code);
                        }
                    }
                    if (codesDontPasExistant.Count > 0)
                    {
                        throw new MetierException("Code(s) pays inconnu(s) : " + string.Join(",", codesDontPasExistant));
                    }
                }
            }

            // A deleted user is restored and an unknown login is created, while an active login
            // reaches the else branch and is rejected.
            if (existingUser == null || existingUser.DateSuppression != null)
            {
                Entity.Utilisateur userDb = new Entity.Utilisateur();
                if (userExistsDeleted)
                {
                    // Restoring keeps the stored isVersionLight and admin values; only a new
                    // account takes them from the request.
                    existingUser.DateSuppression = null;
                    existingUser.DateMaj = DateTime.Now;
                    this.db.DetachLocal<Entity.Utilisateur>(existingUser, existingUser.Id);
                    this.db.Update(existingUser);
                    userDb = existingUser;
                }
                else
                {
                    userDb = new Entity.Utilisateur()
                    {
                        DateMaj = DateTime.Now,
                        Login = compte.Login,
                        isVersionLight=compte.isVersionLight,
                        admin=compte.admin
                    };
                    this.db.Add(userDb);
                }
                if (compte.Cheptels != null)
                {
                    foreach (CheptelModel cheptel in compte.Cheptels)
                    {
                        // Cheptels are matched on their number and on a country code compared
                        // without case; a missing one is created under that country, which the
                        // earlier code check ensures exists.
                        Entity.Cheptel cheptelDb = await db.Cheptels.FirstOrDefaultAsync(o => o.Pays.Code.ToLower() == cheptel.CodePays.ToLower() && o.Numero == cheptel.Numero);
                        if (cheptelDb == null)
                        {
                            Entity.Pays paysDb = await db.Pays.FirstOrDefaultAsync(o => o.Code.ToLower() == cheptel.CodePays.ToLower());
                            cheptelDb = new Entity.Cheptel()
                            {
                                DateMaj = DateTime.Now,
                                Numero = cheptel.Numero,
                                PaysId = paysDb.Id
                            };
                            db.Add(cheptelDb);
                        }
                        // The link is added only when this user and cheptel are not already
                        // paired, so reactivating with existing cheptels adds no duplicates.
                        if (!db.CheptelUtilisateurs.Any(o => o.UtilisateurId == userDb.Id && o.CheptelId == cheptelDb.Id))
                        {
                            var cheptelUtilisateur = new Entity.CheptelUtilisateur()
                            {
                                CheptelId = cheptelDb.Id,
                                UtilisateurId = userDb.Id
                            };
                            this.db.Add(cheptelUtilisateur);
                        }
                    }
                }
                // One save commits the user, the new cheptels and the links together.
                await this.db.SaveChangesAsync();
            }
            else
            {
                throw new MetierException("L'utilisateur existe déjà.");
            }
        }
        
        /// <summary>
        /// Returns null for an unknown or deleted login.
        /// </summary>
        public async Task<UtilisateurDto> GetAsync(string login) {
            var u= await db.Utilisateurs.FirstOrDefaultAsync(o => o.Login == login && o.DateSuppression == null);
            return u?.ToUtilisateurDto();
        }

        public async Task<List<Entity.Utilisateur>> GetAllAsync()
        {
            return await db.Utilisateurs.Where(o=> o.DateSuppression == null).ToListAsync();
        }

        /// <summary>
        /// Deleted users are not filtered here, and with no ordering the row returned is the
        /// database's choice.
        /// </summary>
        public async Task<UtilisateurDto> GetFirstAsync()
        {
            var u = await db.Utilisateurs.FirstOrDefaultAsync();
            return u?.ToUtilisateurDto();
        }

        public async Task<List<UtilisateurDto>> GetAllWhoUseEdel()
        {
            // Keeps active, non-light users that have an Edel login set.
            return await db.Utilisateurs
                .Where(o=> o.DateSuppression == null 
                    && o.isVersionLight == false
                    && !string.IsNullOrEmpty(o.LoginEdel)).Select(o => o.ToUtilisateurDto()).ToListAsync();
        }

        public async Task SaveInfosEdel(UtilisateurDto utilisateur, string loginEdel, string mdpEdel, DateTime dateMaj)
        {
            // The entity is rebuilt from the DTO, so apart from the three values set here every
            // column takes the DTO's value when Update writes it.
            Entity.Utilisateur u = utilisateur.ToUtilisateurEntity();
            u.LoginEdel = loginEdel;
            u.MdpEdel = mdpEdel;
            u.DateMaj = dateMaj;
            this.db.DetachLocal<Entity.Utilisateur>(u, u.Id);
            this.db.Update(u);
            await this.db.SaveChangesAsync();
        }
    }
}
