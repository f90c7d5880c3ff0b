using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using TelraDex.Resources;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment de l'historique d'une vache : ses IA, celles depuis le dernier vêlage, ses médias.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class AnimalHistoriqueFragment : BaseMvxFragment<AnimalHistoriqueViewModel>
    {
        #region Propriétés

        /// <summary>
        /// Layout inflated and bound by the base fragment.
        /// </summary>
        protected override int FragmentId => Resource.Layout.animalHistorique_fragment;

        protected override bool ShowToolBar => true;

        /// <summary>
        /// The title is fixed to the cow record title, whatever the animal.
        /// </summary>
        protected override string Title => AppResources.FicVache_Titre;

        #endregion
    }
}
