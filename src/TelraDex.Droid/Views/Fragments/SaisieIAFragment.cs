using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using TelraDex.Resources;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment de saisie d'une IA : date, vache, taureau proposé pendant la frappe, sexage, note,
    /// commentaire, état et erreur ; suppression et erreur ignorée par les méthodes du view model.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class SaisieIAFragment : BaseMvxFragment<SaisieIAViewModel>
    {
        #region Propriétés

        /// <summary>
        /// Bound entry form; the bull is suggested while typing.
        /// </summary>
        protected override int FragmentId => Resource.Layout.saisieIA_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => AppResources.SaisieIA_Titre;

        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // Delete and ignore-error are wired by click; their logic is in the view model.
            view.FindViewById<Button>(Resource.Id.SaisieIA_Supprimer).Click += (sender, e) => ViewModel.Delete();
            view.FindViewById<Button>(Resource.Id.SaisieIA_IgnorerErreur).Click += (sender, e) => ViewModel.IgnoreError();
            return view;
        }

        #endregion
    }
}
