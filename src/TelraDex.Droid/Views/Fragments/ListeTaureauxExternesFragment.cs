using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment de tous les taureaux, par pages, à ajouter aux favoris d'un cheptel.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class ListeTaureauxExternesFragment : BaseMvxFragment<ListeTaureauxExternesViewModel>
    {
        #region Propriétés

        /// <summary>
        /// Paged list of all bulls, from which favourites are added.
        /// </summary>
        protected override int FragmentId => Resource.Layout.listeTaureauxExternes_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.Autres_Taureaux;

        #endregion
    }
}
