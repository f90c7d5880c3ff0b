using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using TelraDex.Resources;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment de création d'une vache ou d'un taureau : numéros, nom, pays, race d'un taureau.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class AnimalCreationFragment : BaseMvxFragment<AnimalCreationViewModel>
    {
        #region Propriétés

        /// <summary>
        /// The layout used for both cows and bulls; only the title changes.
        /// </summary>
        protected override int FragmentId => Resource.Layout.animalCreation_fragment;

        protected override bool ShowToolBar => true;

        /// <summary>
        /// The bull title when IsTaureau is true, the cow title otherwise.
        /// </summary>
        protected override string Title => ViewModel.IsTaureau ? AppResources.Creertaureau_Titre : AppResources.Creervache_Titre;

        #endregion
    }
}
