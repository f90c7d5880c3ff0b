using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Les paramètres avancés de l'endoscope : adresse IP, port MJPEG, masque SSID et port TCP.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class ParametresAvancesFragment : BaseMvxFragment<ParametresAvancesViewModel>
    {
        #region Propriétés

        /// <summary>
        /// Endoscope network settings, reached from the settings screen.
        /// </summary>
        protected override int FragmentId => Resource.Layout.parametresAvances_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.Parametres_Avances;

        #endregion
    }
}
