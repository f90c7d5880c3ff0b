/*
 * Base for the application context. Static members hold the login, the server's public key and a
 * notification list shared by all code, while each instance holds the bindable selected animal and
 * its cheptel plus the loaded Config. URL properties are rebuilt from Configuration on every read,
 * so Configuration must be set before any of them is used. Platform subclasses supply the OS and
 * how the app closes or restarts; SetLocale switches the culture for threads and resource lookups.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TelraDex.Core.Configuration;
using TelraDex.Core.Enums;
using TelraDex.Dto;
using TelraDex.Resources;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Contexte de l'application : configuration, utilisateur connecté, animal sélectionné.
    /// </summary>
    public abstract class ContextService : MvxNotifyPropertyChanged
    {
        #region Champs statiques

        public static string Login { get; set; }

        /// <summary>
        /// Read by EncryptService to encrypt values sent to the server; CryptographyHelper imports
        /// it as PEM.
        /// </summary>
        public static string PublicKey { get; set; }

        public static bool isVersionLight { get; set; }

        /// <summary>
        /// Static, so one list shared by every instance.
        /// </summary>
        public static List<MessageNotif> messages = new List<MessageNotif>();

        #endregion

        #region Champs

        private AnimalDto animalSelected;
        private CheptelDto cheptelAnimalSelected;

        #endregion

        #region Propriétés

        public AnimalDto AnimalSelected
        {
            get => animalSelected;
            set => SetProperty(ref animalSelected, value);
        }

        public CheptelDto CheptelAnimalSelected
        {
            get => cheptelAnimalSelected;
            set => SetProperty(ref cheptelAnimalSelected, value);
        }

        public Config Configuration { get; set; }

        /// <summary>
        /// Flux MJPEG de l'endoscope.
        /// </summary>
        public string EndoscopeUrl => $"http://{Configuration.Endoscope.IPAddress}:{Configuration.Endoscope.MJpegPort}/";

        /// <summary>
        /// Each URL is BaseUrl and a path joined with no separator added, so any slash between them
        /// must come from the configured values.
        /// </summary>
        public string MyTelraDexCreerCompteUrl => Configuration.Authentification.BaseUrl + Configuration.Authentification.RegisterPath;

        public string MyTelraDexLoginUrl => Configuration.Authentification.BaseUrl + Configuration.Authentification.LoginPath;

        public string MyTelraDexMdpOublieUrl => Configuration.Authentification.BaseUrl + Configuration.Authentification.LostPasswordPath;

        public abstract OS OS { get; }

        #endregion

        #region Méthodes

        public abstract Task CloseApp(string message = null, string title = null, string okText = null);

        public abstract void RestartApp();

        /// <summary>
        /// Applique la langue choisie aux textes de l'application.
        /// </summary>
        public virtual void SetLocale(string culture)
        {
            // An unknown culture name makes the CultureInfo constructor throw before anything is
            // changed.
            var cultureInfo = new CultureInfo(culture);
            CultureInfo.CurrentCulture = cultureInfo;
            CultureInfo.CurrentUICulture = cultureInfo;
            // The Current settings affect only the calling thread; the DefaultThread ones cover
            // threads started later, and AppResources.Culture makes resource lookups use the new
            // language.
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            AppResources.Culture = cultureInfo;
        }

        #endregion
    }
}
