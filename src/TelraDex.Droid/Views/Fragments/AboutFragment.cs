/*
 * Shows the about page in the main screen's content frame with a toolbar. On creation, it fills
 * its view model's name from the app_name string resource and its version from the installed
 * package's version name, so both values come from the Android build rather than the view model.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using TelraDex.Core.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.App;
using TelraDex.Droid.Views.Base;
using TelraDex.Core.Services;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment à propos.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class AboutFragment : BaseMvxFragment<AboutViewModel>
    {
        #region Propriétés

        protected override int FragmentId => Resource.Layout.about_fragment;

        /// <inheritdoc/>
        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.About_Titre;

        #endregion

        #region Méthodes de cycle de vie

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The view model is set by the time base.OnCreate returns, so it can be written here
            // before the view binds to it.
            ViewModel.Nom = base.Resources.GetString(Resource.String.app_name);
            // Flags 0 request only the basic package info. VersionName is the versionName declared
            // in the app manifest.
            ViewModel.Version = (Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0)).VersionName;
        }

        #endregion
    }
}
