using Android.Graphics;
using Android.OS;
using Android.Views;
using Google.Android.Material.FloatingActionButton;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using n2jSoft.Iconify.Droid;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using TelraDex.Resources;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment de sélection des vaches : le cheptel, la recherche, les tris, la liste et l'ajout ;
    /// aussi en recherche seule (une vache choisie pour la saisie d'IA ou la galerie).
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class AnimalSelectionFragment : BaseMvxFragment<AnimalSelectionViewModel>
    {
        #region Propriétés

        protected override int FragmentId => Resource.Layout.animalSelection_fragment;

        protected override bool ShowToolBar => true;

        /// <summary>
        /// The view model's title wins; when it is null, the default cow-selection title is shown.
        /// </summary>
        protected override string Title => ViewModel.Title ?? AppResources.Selvache_Titre;

        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base fragment inflates and binds the layout; the button below must already exist
            // in it.
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // The add button's icon is drawn in code, 32 dp and white, replacing any image set in
            // the layout.
            view.FindViewById<FloatingActionButton>(Resource.Id.AnimalSelection_AddButton)
                .SetImageDrawable(new IconDrawable(Activity, "md-add").SizeDp(32).Color(Color.White));
            return view;
        }

        #endregion
    }
}
