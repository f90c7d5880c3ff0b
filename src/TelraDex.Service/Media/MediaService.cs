/*
 * Stores and queries media records through the EF Core context inherited from BaseService, mapping
 * between MediaDto and the Media entity. Writes are saved immediately, and failures are rethrown
 * as MetierException. Suppression works as a state flag: null is a live record, 'S' a logical
 * delete and 'M' a note change on a record already sent. Envoye false marks a record as still to
 * send, and the delete and note methods reset it. GetAllForCheptelAsync pairs each record with a
 * file found on disk under the configured media root.
 */
using TelraDex.Common;
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Model;
using TelraDex.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.Media
{
    public class MediaService : BaseService, IMediaService
    {
        /// <summary>
        /// Optional, and read only by getMediaPath, which takes the media root from the
        /// Directories:medias key.
        /// </summary>
        public readonly IConfiguration Config;

        public MediaService(TelraDexContext db, ILoggerProvider logProvider, IConfiguration config = null) : base(db, typeof(MediaService), logProvider)
        {
            Config = config;
        }

        public async Task<MediaDto> AddAsync(MediaDto media)
        {
            Entity.Media mediaDb = media.ToMediaEntity();

            // The mapped entity is checked rather than the dto, so a null mapping result is
            // rejected before anything is tracked.
            if (mediaDb == null)
            {
                throw new MetierException(AppResources.MediaNull);
            }

            try
            {
                db.Medias.Add(mediaDb);

                await db.SaveChangesAsync();

                return mediaDb.ToMediaDto();
            }
            catch (DbUpdateException Ex)
            {
                Log.LogError(Ex, AppResources.ErreurSQL);

                // The inner exception usually carries the database provider's own message, so it
                // is appended to the resource text.
                throw new MetierException(AppResources.ErreurSQL + " : " + Ex.InnerException?.Message);
            }
            catch (Exception Ex)
            {
                // Detaching stops a later SaveChangesAsync on the same context from retrying the
                // failed insert.
                db.Entry(mediaDb).State = EntityState.Detached;

                Log.LogError(Ex, AppResources.ErreurSauvegarde);

                throw new MetierException(AppResources.ErreurSauvegarde);
            }
        }

        public async Task<MediaDto> SaveAsync(MediaDto media)
        {
            Entity.Media mediaToAddOrUpdate = media.ToMediaEntity();

            try
            {
                // A null or empty Id means a new record. An Id that is not found in the table is
                // also inserted, so callers may supply their own keys.
                if (string.IsNullOrEmpty(mediaToAddOrUpdate.Id))
                {
                    db.Medias.Add(mediaToAddOrUpdate);
                }
                else
                {
                    var existingMedia = db.Medias.Find(mediaToAddOrUpdate.Id);

                    if (existingMedia == null)
                    {
                        db.Medias.Add(mediaToAddOrUpdate);
                    }
                    else
                    {
                        // Find has just made the context track an instance with this key, and EF
                        // Core will not track two instances with one key. The local one is
                        // therefore detached before Update attaches this instance and marks all
                        // its columns modified.
                        db.DetachLocal(mediaToAddOrUpdate, mediaToAddOrUpdate.Id);

                        db.Medias.Update(mediaToAddOrUpdate);
                    }
                }

                await db.SaveChangesAsync();

                return mediaToAddOrUpdate.ToMediaDto();
            }
            catch (DbUpdateException Ex)
            {
                Log.LogError(Ex, "Erreur SQL");

                throw new MetierException(AppResources.ErreurSQL + " : " + Ex.InnerException?.Message, Ex);
            }
            catch (Exception ex)
            {
                db.Entry(mediaToAddOrUpdate).State = EntityState.Detached;

                throw new MetierException(AppResources.ErreurSauvegarde, ex);
            }
        }

        public async Task DeleteAsync(string mediaId, bool logical, bool modified)
        {
            Entity.Media mediaDb = await db.Medias.FindAsync(mediaId);

            if (mediaDb == null)
            {
                throw new MetierException(AppResources.MediaNull);
            }

            if (logical)
            {
                // The 'S' value hides the row from GetAllAsync and GetMediasAEnvoyerAsync and
                // lists it in GetAllIdDeletedAsync. With modified true, Envoye becomes false; with
                // modified false, it becomes true.
                mediaDb.Suppression = 'S';
                mediaDb.Envoye = !modified;

                db.Entry(mediaDb).State = EntityState.Modified;
            }
            else
            {
                // A physical delete removes the row on save.
                db.Entry(mediaDb).State = EntityState.Deleted;
            }

            await db.SaveChangesAsync();
        }

        public async Task<List<MediaDto>> GetAllAsync(string loginUtilisateur)
        {
            // Only rows with a null Suppression are returned, so a media whose note changed after
            // sending ('M') is left out as well as deleted ones.
            return await db.Medias.Include(o => o.Cheptel).ThenInclude(o => o.Pays)
                     .Where(o => o.Suppression == null && o.Cheptel.CheptelUtilisateurs.Any(c => c.Utilisateur.Login == loginUtilisateur))
                     .Select(o => o.ToMediaDto()).ToListAsync();
        }

        public object GetAllForCheptelAsync(CheptelDto cheptel, DateTime dateDebut, DateTime dateFin)
        {
            // The logins are loaded once and reused for every media's path lookup.
            var possibleUsers = getPossibleUsers(cheptel.Id);

            // Runs synchronously and returns anonymous objects. Deleted and modified rows are
            // included here, with Suppression true for both 'S' and 'M'. Both date bounds compare
            // the date part of DateMaj inclusively.
            return db.Medias
                .Where(m => m.CheptelId == cheptel.Id
                        && (m.DateMaj.Date >= dateDebut && m.DateMaj.Date <= dateFin))
                .Select(m => new
                {
                    cheminMedia = getMediaPath(cheptel, m.NomFichier, possibleUsers),
                    m.CodePaysAnimal,
                    m.NumeroOfficielAnimal,
                    m.NomFichier,
                    commentaire = m.Note,
                    dateMedia = ParseNomFichier(m.NomFichier),
                    Suppression = m.Suppression != null ? true : false,
                }).ToList();
        }

        private DateTime ParseNomFichier(string name)
        {
            // The first 14 characters must match yyyyMMddHHmmss. A shorter name throws
            // ArgumentOutOfRangeException, and any other prefix throws FormatException.
            return DateTime.ParseExact(name.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private string getMediaPath(CheptelDto cheptel, string mediaName, List<string> possibleUsers)
        {
            string directory;

            // Logins are tried in order, under root/login/country code plus cheptel number/year
            // from the file name. The first file found wins, and an empty string means no match.
            foreach (string user in possibleUsers)
            {
                directory = Path.Combine(
                    Config.GetValue<string>("Directories:medias"),
                    user,
                    cheptel.Pays.Code + cheptel.Numero,
                    ParseNomFichier(mediaName).Year.ToString()
                    );

                if (Directory.Exists(directory))
                {
                    // The name is used as a search pattern, so any wildcard characters in it would
                    // match other files.
                    string pic = Directory.EnumerateFiles(directory, mediaName)
                        .FirstOrDefault();

                    if (pic != null)
                    {
                        return pic;
                    }
                }
            }

            return "";
        }

        private List<string> getPossibleUsers(string cheptelId)
        {
            // Every user linked to the cheptel is a candidate owner of the media folder.
            return db.CheptelUtilisateurs.Where(o => o.CheptelId == cheptelId)
                .Select(o => o.Utilisateur.Login).ToList();
        }

        public async Task<List<string>> GetAllIdDeletedAsync(string login)
        {
            return await db.Medias.
                          Where(o => o.Suppression == 'S' && o.Cheptel.CheptelUtilisateurs.Any(c => c.Utilisateur.Login == login))
                          .Select(o => o.Id).ToListAsync();
        }

        public async Task<List<string>> GetAllIdModifiedAsync(string login)
        {
            // The 'M' rows are those whose note changed after being sent; see
            // UpdateMediaNoteAsync.
            return await db.Medias.
                          Where(o => o.Suppression == 'M' && o.Cheptel.CheptelUtilisateurs.Any(c => c.Utilisateur.Login == login))
                          .Select(o => o.Id).ToListAsync();
        }

        public async Task<MediaDto> GetByFileNameAsync(string fileName)
        {
            return (await db.Medias.FirstOrDefaultAsync(o => o.NomFichier == fileName)).ToMediaDto();
        }

        public async Task<MediaDto> GetByIdAsync(string id)
        {
            return (await db.Medias.FirstOrDefaultAsync(o => o.Id == id)).ToMediaDto();
        }

        public async Task<List<MediaDto>> GetMediasAEnvoyerAsync(bool includeMedias)
        {
            // When includeMedias is false the whole condition is false, so the result is always
            // empty. Endings are tested without a dot, so a name ending in "xpng" also qualifies.
            return await db.Medias.Where(o => !o.Envoye && o.Suppression == null && ((includeMedias && o.NomFichier.EndsWith("png")) || (includeMedias && o.NomFichier.EndsWith("mp4")))).Select(o => o.ToMediaDto()).ToListAsync();
        }

        public int GetNbMedias(string animalId)
        {
            int nbMedias = 0;

            // Medias are linked to an animal by its country code and official number. 'M' rows
            // count and 'S' rows do not, and an unknown animal gives 0.
            Entity.Animal animal = db.Animaux.Include(o => o.Pays).FirstOrDefault(o => o.Id == animalId);

            if (animal != null)
            {
                nbMedias = db.Medias.Count(o => o.CodePaysAnimal == animal.Pays.Code && o.NumeroOfficielAnimal == animal.NumeroOfficiel && o.Suppression != 'S');
            }

            return nbMedias;
        }

        public async Task SetEnvoyeAsync(string mediaId)
        {
            Entity.Media mediaDb = await db.Medias.FindAsync(mediaId);

            if (mediaDb == null)
            {
                throw new MetierException(AppResources.MediaNull);
            }

            mediaDb.Envoye = true;

            // Setting the Modified state makes the save write every column, not just Envoye.
            db.Entry(mediaDb).State = EntityState.Modified;

            await db.SaveChangesAsync();
        }

        public async Task UpdateMediaNoteAsync(string mediaId, string note)
        {
            Entity.Media mediaDb = await db.Medias.FindAsync(mediaId);

            if (mediaDb == null)
            {
                throw new MetierException(AppResources.MediaNull);
            }

            mediaDb.Note = note;
            // This line must read Envoye before the next line clears it. An already sent media
            // becomes 'M', so it shows up in GetAllIdModifiedAsync. An unsent one keeps its
            // current Suppression and is later picked up again as unsent.
            mediaDb.Suppression = mediaDb.Envoye ? 'M' : mediaDb.Suppression;
            mediaDb.Envoye = false;

            db.Entry(mediaDb).State = EntityState.Modified;

            await db.SaveChangesAsync();
        }
    }
}
