using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// La connexion à l'endoscope : son état, les réseaux des endoscopes à portée, connexion et déconnexion.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class WifiScanFragment : BaseMvxFragment<WifiScanViewModel>
    {
        #region Propriétés

        /// <summary>
        /// Lists the endoscope networks in range and connects to or disconnects from them.
        /// </summary>
        protected override int FragmentId => Resource.Layout.wifiScan_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.Parametres_ConnexionEndoscope;

        #endregion
    }
}
