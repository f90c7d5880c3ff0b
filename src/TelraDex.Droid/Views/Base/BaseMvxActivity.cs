using System;
using System.Collections.Generic;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Service.Autofill;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.Snackbar;
using MvvmCross.DroidX.RecyclerView;
using TelraDex.Core.Services;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.AppBar;
using Java.IO;
using Android.App;
using MvvmCross;
using Android.OS.Storage;
using System.IO;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace TelraDex.Droid.Views.Base
{
    /// <summary>
    /// The base of every activity. It records the current activity and screen width, applies full
    /// screen and keep-screen-on, and reads the theme's primary color.
    /// </summary>
    public abstract class BaseMvxActivity : MvvmCross.Platforms.Android.Views.MvxActivity
    {
        #region Propriétés

        /// <summary>
        /// Gets or sets the current activity (top of the stack).
        /// </summary>
        /// <value>The current activity.</value>
        public static BaseMvxActivity CurrentActivity { get; set; }

        public virtual bool IsFullScreen { get; set; } = false;
        public static Type CurrentViewModelType { get; set; }
        protected Android.Graphics.Color colorPrimary;

        /// <summary>
        /// Dimension de l'affichage actuel.
        /// </summary>
        protected Int32 ScreenWidth;

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// The file is copied into "partage" under the app folder so the FileProvider with
        /// authority package name + ".fileprovider" can serve it. That folder must be declared in
        /// the provider's paths.
        /// </summary>
        public void EnvoyerFichier(string cheminFichier)
        {
            //On lie le context d'execution et l'emplacement du fichier afin de permettre son partage.

            var _fileSystemService = Mvx.IoCProvider.Resolve<FileSystemService>();

            var dossierPartage = _fileSystemService.DossierApplication;
            var nomFichier = Path.GetFileName(cheminFichier);

            //On copie le fichier dans le répertoire privé partagé de l'application.
            String pathFichierDupplique = dossierPartage + "/partage/" + nomFichier;
            FileSystemService.CopierFichier(cheminFichier, pathFichierDupplique);


            Android.Net.Uri contentUri = FileProvider.GetUriForFile(this, ApplicationContext.PackageName + ".fileprovider", new Java.IO.File(pathFichierDupplique));
            Intent shareIntent = new Intent(Intent.ActionSend);
            // Lets the receiving app read the content URI without any storage permission.
            shareIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
            shareIntent.PutExtra(Intent.ExtraStream, contentUri);
            // indiquer quel type de fichier l'on souhaite partager
            shareIntent.SetType("*/*"); // ici, pour partager des images on met le type="images/*", pour des videos on met type="video/*", pour des audios, type="audio/*", pour des fichiers généraux, type="*/*"
            StartActivity(shareIntent);
        }

        public bool EssayerObtenirPermission(string permission, int codeRequete)
        {
            if ((int)Build.VERSION.SdkInt < 23) // Si la version du SDK < 23, alors la permission est automotiquement donnée à l'installation
            { // La vérification de permission retourne toujours PERMISSION_DENIED sur les versions antérieures à la v23
                return true;
            }
            
            return obtenirPermission(permission, codeRequete);
        }

        public bool EssayerObtenirPermissions(string[] permissions, int codeRequete)
        {
            if ((int)Build.VERSION.SdkInt < 23) // Si la version du SDK < 23, alors la permission est automotiquement donnée à l'installation
            { // La vérification de permission retourne toujours PERMISSION_DENIED sur les versions antérieures à la v23
                return true;
            }

            return obtenirPermissions(permissions, codeRequete);
        }

        #endregion

        #region Méthodes de cycle de vie

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set before anything else, so services resolved afterwards can use this activity.
            CurrentActivity = this;

            //Pour sauvegarder les dimensions de l'affichage actuel.
            DisplayMetrics metrics = new DisplayMetrics();
            // GetRealMetrics includes the system bars, so ScreenWidth is the full physical width
            // in pixels.
            WindowManager.DefaultDisplay.GetRealMetrics(metrics);
            ScreenWidth = metrics.WidthPixels;

            if (IsFullScreen) // Si on veut afficher en plein ecran
            {
                Window.AddFlags(WindowManagerFlags.Fullscreen); // on le masque par default.
            }
            else
            {
                Window.ClearFlags(WindowManagerFlags.Fullscreen);
            }

            Window.AddFlags(WindowManagerFlags.KeepScreenOn); // On désactive la mise en veille de l'écran

            TypedValue typedValue = new TypedValue();
            Theme.ResolveAttribute(Android.Resource.Attribute.ColorPrimary, typedValue, true);
            Android.Graphics.Drawables.Drawable colorDrawable = Android.App.Application.Context.GetDrawable(typedValue.ResourceId);
            // The theme's colorPrimary must resolve to a plain color for this cast to hold.
            colorPrimary = ((Android.Graphics.Drawables.ColorDrawable)colorDrawable).Color;
        }

        // L'application n'est en arrière-plan que si aucune de ses activités n'est au premier plan
        protected override void OnResume()
        {
            base.OnResume();
            // Android pauses the old activity before resuming the new one, so switching screens
            // leaves the flag at false.
            Xamarin.Essentials.Preferences.Set("IsInBackground", false);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Xamarin.Essentials.Preferences.Set("IsInBackground", true);
        }

        #endregion

        #region Méthodes privées

        private bool obtenirPermission(string permission, int codeRequete)
        {
            if (CheckSelfPermission(permission) != Permission.Granted)
            {
                base.RequestPermissions(new string[] { permission }, codeRequete);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only permissions not yet granted are requested. False means a request is pending, and
        /// its result arrives in OnRequestPermissionsResult.
        /// </summary>
        private bool obtenirPermissions(string[] permissions, int codeRequete)
        {
            List<String> permissionsVacantes = new List<string>();

            foreach (string permission in permissions)
            {
                if (CheckSelfPermission(permission) != Permission.Granted)
                {
                    permissionsVacantes.Add(permission);
                }
            }

            if (permissionsVacantes.Count == 0)
            {
                return true;
            }
            else
            {
                base.RequestPermissions(permissionsVacantes.ToArray(), codeRequete);
                return false;
            }
        }

        private string recupererTypeIntentDepuisNomFichier(string nomFichier)
        {
            String extension = Path.GetExtension(nomFichier);
            switch (extension)
            {
                case ".png":
                    {
                        return "image/png";
                    }
                case ".mp4":
                    {
                        return "video/mp4";
                    }
                default:
                    {
                        return "text/plain";
                    }
            }
        }        
        #endregion
    }

    public abstract class BaseMvxActivity<TViewModel> : BaseMvxActivity, IMvxAndroidView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        #region Propriétés

        public new TViewModel ViewModel
        {
            // The cast throws if the view model attached to the activity is not a TViewModel.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        #endregion

        #region Méthodes publiques

        public MvxFluentBindingDescriptionSet<IMvxAndroidView<TViewModel>, TViewModel> CreateBindingSet()
        {
            return MvxBindingContextOwnerExtensions.CreateBindingSet<IMvxAndroidView<TViewModel>, TViewModel>(this);
        }

        #endregion
    }
}
