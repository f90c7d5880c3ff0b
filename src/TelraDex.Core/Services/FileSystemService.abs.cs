using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TelraDex.Common.Consts;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Service.Media;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Classe abstraite du service de systeme de fichier
    /// Definie les fonctions parametrables pour chaque plateforme
    /// </summary>
    public abstract class FileSystemService
    {
        /// <summary>
        /// Nom des fichiers et dossiers utilises
        /// </summary>
        protected const string NomDatabase = "telradex.db";
        protected const string NomDossierDatabase = "Database";
        protected const string NomDossierLogs = "Logs";
        protected const string NomDossierMedias = "Medias";
        private IMediaService mediaService;

        /// <summary>
        /// Chemin du dossier de l'application
        /// </summary>
        public string DossierApplication { get; protected set; }
        /// <summary>
        /// Chemin du dossier de la base de donnees
        /// </summary>
        public string DossierDatabase { get; protected set; }
        public string DatabaseFilePath => Path.Combine(DossierDatabase, NomDatabase);
        /// <summary>
        /// Chemin du dossier contenant les fichiers de logs de l'application
        /// </summary>
        public string DossierLogs { get; protected set; }
        /// <summary>
        /// Chemin du dossier contenant les fichiers images de l'application
        /// </summary>
        public string DossierMedias { get; protected set; }

        /// <summary>
        /// Created on first use, so the database context and logger provider must be registered by
        /// then.
        /// </summary>
        public IMediaService MediaService => mediaService
                                             ??= new MediaService
                                                     (
                                                         Mvx.IoCProvider.Resolve<TelraDexContext>(),
                                                         Mvx.IoCProvider.Resolve<ILoggerProvider>()
                                                     );

        /// <summary>
        /// Blocks on the async lookup; matching uses the file name only, not its folder.
        /// </summary>
        protected bool IsMediaPresentInDb(string fullPath) => MediaService.GetByFileNameAsync(Path.GetFileName(fullPath))
                                                                          .GetAwaiter().GetResult() != null;

        #region Methodes non parametres

        /// <summary>
        /// Cree (ou remplace) un fichier a partir d'une autre source
        /// </summary>
        /// <param name="cheminActuel">Source</param>
        /// <param name="nouveauChemin">Chemin de stockage du fichier a creer</param>
        public static void CopierFichier(string cheminActuel, string nouveauChemin)
        {
            // The parent folder comes from splitting on '/', so the destination must use forward
            // slashes.
            Directory.CreateDirectory(RecupererCheminDossierParent(nouveauChemin));
            // true overwrites an existing destination file.
            File.Copy(cheminActuel, nouveauChemin, true);
        }

        public void DeleteMedia(MediaDto media)
        {
            // Matches any file whose name starts with NomFichier, whatever the extension.
            string pattern = media.NomFichier + "*.*";
            string[] files = Directory.GetFiles(DossierMedias, pattern);

            // Deletes only when exactly one file matches; with zero or several matches, every file
            // stays.
            if (files.Length == 1)
                File.Delete(files[0]);
        }

        /// <summary>
        /// Sauvegarde sur l'appareil l'image correspondant a la capture
        /// </summary>
        /// <param name="donnees">Contenu de la capture</param>
        /// <param name="nomFichier">Nom qu'aura le fichier</param>
        /// <returns>Vrai : L'enregistrement du fichier a reussi, faux sinon</returns>
        public bool EnregistrerImage(byte[] donnees, string nomFichier)
        {
            // Null data writes nothing and reports failure; an existing file of that name is
            // overwritten.
            if (donnees is null) return false;

            File.WriteAllBytes(Path.Combine(DossierMedias, nomFichier), donnees);
            return true;
        }

        public List<FileInfo> GetMediasFullPathAEnvoyer(List<string> filenames)
        {
            var res = new List<FileInfo>();

            foreach (var item in RecupererCapturesParDate())
            {
                var filename = Path.GetFileName(item.Value);
                // Compared on file name only, so the list must hold names, not paths.
                if (filenames.Contains(filename)) res.Add(new FileInfo(item.Value));
            }
            return res;
        }

        public List<(string nomAnimal, string chemin)> RecupererCapturesParAnimal()
        {
            var res = new List<(string nomAnimal, string chemin)>();
            // Fourteen '?' match the yyyyMMddHHmmss date, then '_' and the animal name.
            var tabCheminImages = Directory.GetFiles(DossierMedias, "??????????????_*.png");
            var tabCheminVideos = Directory.GetFiles(DossierMedias, "??????????????_*.mp4");

            foreach (var chemin in tabCheminImages)
            {
                var nomFicher = Path.GetFileNameWithoutExtension(chemin);
                // The text after the first '_' is the animal: "date_ABC.png" gives "ABC".
                res.Add((nomFicher.Substring(nomFicher.IndexOf('_') + 1), chemin));
            }

            foreach (var chemin in tabCheminVideos)
            {
                var nomFicher = Path.GetFileNameWithoutExtension(chemin);
                res.Add((nomFicher.Substring(nomFicher.IndexOf('_') + 1), chemin));
            }
            //tri par animal par date
            res = res.OrderBy(o => o.nomAnimal)
                     .ThenByDescending(o => o.chemin)
                     .ToList();
            // All paths share one folder and start with the date, so descending path order puts
            // each animal's newest capture first.
            return res;
        }
        public IEnumerable<KeyValuePair<DateTime, string>> RecupererCapturesParDate()
        {
            var res = new List<KeyValuePair<DateTime, string>>();

            var tabCheminImages = Directory.GetFiles(DossierMedias, "??????????????_*.png");
            var tabCheminVideos = Directory.GetFiles(DossierMedias, "??????????????_*.mp4");

            foreach (var chemin in tabCheminImages)
            {
                var nomFicher = Path.GetFileName(chemin);
                // The text before the first '_' must follow FileNameDateFormat, or ParseExact
                // throws and the whole listing fails.
                res.Add(new KeyValuePair<DateTime, string>(RecupererDateDepuisNomFichier(nomFicher.Substring(0, nomFicher.IndexOf('_'))), chemin));
            }

            foreach (var chemin in tabCheminVideos)
            {
                var nomFicher = Path.GetFileName(chemin);
                res.Add(new KeyValuePair<DateTime, string>(RecupererDateDepuisNomFichier(nomFicher.Substring(0, nomFicher.IndexOf('_'))), chemin));
            }
            // Oldest first; images and videos interleave by the date in their names.
            return res.OrderBy(o => o.Key);
        }

        /// <summary>
        /// Recupere le dossier parent d'un fichier ou d'un dossier
        /// </summary>
        /// <param name="chemin">Chemin du dossier cible</param>
        /// <returns>Un string correspondant au chemin du dossier parent</returns>
        public static string RecupererCheminDossierParent(string chemin)
        {
            // Example: "a/b/c.png" gives "a/b/" with a trailing slash; a path with no '/' gives an
            // empty string.
            var tab = chemin.Split('/');
            var aretourner = new StringBuilder();
            for (int i = 0; i < tab.Length - 1; i++)
            {
                aretourner.Append(tab[i]).Append("/");
            }
            return aretourner.ToString();
        }

        /// <summary>
        /// Recupere une date depuis le string de la date contenue dans le nom d'un fichier media
        /// </summary>
        /// <param name="nomFichier">Le string composant le debut du nom d'un fichier media</param>
        public static DateTime RecupererDateDepuisNomFichier(string nomFichier)
        {

            // Exact format in invariant culture; the result has DateTimeKind.Unspecified.
            return DateTime.ParseExact(nomFichier, StaticValues.FileNameDateFormat,
                                       CultureInfo.InvariantCulture
                                      );
        }
        #endregion
        #region Methodes parametres 

        public abstract ObservableCollection<T> GetMedias<T>(bool triParAnimal = false, string numeroOfficiel = null);

        #endregion //Methodes parametres 
    }
}
