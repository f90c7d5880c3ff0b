/*
 * Places the database, log and media folders under the Android app's private files folder, and
 * lists stored media for the gallery. The constructor fills the folder paths inherited from
 * FileSystemService and creates each folder. GetMedias walks captures grouped by animal or by date
 * and keeps those still in the database, and of one animal number if given. It puts a header item
 * before each new group; the casts through object throw at run time unless T accepts a MediaDto.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Android.App;
using TelraDex.Common.Enums;
using TelraDex.Core.Services;
using TelraDex.Dto;

namespace TelraDex.Droid.Services
{
    /// <summary>
    /// Dossiers de l'application sous le dossier des fichiers de l'application Android.
    /// </summary>
    public class FileSystemAndroidService : FileSystemService
    {
        public FileSystemAndroidService()
        {
            DossierApplication = Application.Context.FilesDir.AbsolutePath;
            DossierDatabase = Path.Combine(DossierApplication, NomDossierDatabase);
            DossierLogs = Path.Combine(DossierApplication, NomDossierLogs);
            DossierMedias = Path.Combine(DossierApplication, NomDossierMedias);

            // CreateDirectory does nothing for a folder that already exists, so building the
            // service again keeps existing files.
            Directory.CreateDirectory(DossierDatabase);
            Directory.CreateDirectory(DossierLogs);
            Directory.CreateDirectory(DossierMedias);
        }

        /// <summary>
        /// Médias connus de la base, précédés d'un en-tête par jour (ou par animal), du plus récent au plus ancien.
        /// </summary>
        public override ObservableCollection<T> GetMedias<T>(bool triParAnimal = false, string numeroOfficiel = null)
        {
            var medias = new ObservableCollection<T>();
            // By date, the captures are reversed so the newest comes first, and each date key
            // becomes a dd/MM/yyyy header.
            IEnumerable<(string entete, string chemin)> captures = triParAnimal
                ? RecupererCapturesParAnimal()
                : RecupererCapturesParDate().Reverse().Select(o => (o.Key.ToString("dd/MM/yyyy"), o.Value));

            string enteteCourant = null;
            foreach (var (entete, chemin) in captures)
            {
                var media = new MediaDto
                {
                    NomFichier = Path.GetFileName(chemin),
                    FullPath = chemin,
                    TriParAnimal = triParAnimal,
                    Type = Path.GetExtension(chemin) == ".mp4" ? MediaType.Video : MediaType.Image
                };

                // The filter runs before the header check, so a group whose media are all skipped
                // gets no header.
                if ((numeroOfficiel != null && media.NumeroOfficiel != numeroOfficiel) || !IsMediaPresentInDb(chemin))
                    continue;

                if (entete != enteteCourant)
                {
                    medias.Add((T)(object)new MediaDto { IsHeader = true, NomFichier = entete });
                    enteteCourant = entete;
                }
                medias.Add((T)(object)media);
            }

            return medias;
        }
    }
}
