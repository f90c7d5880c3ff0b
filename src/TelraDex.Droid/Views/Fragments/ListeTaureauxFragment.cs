/*
 * Declares only the layout, toolbar and title of a view bound to ListeTaureauxViewModel, shown in
 * the main activity's content frame and added to the back stack; the rest comes from the layout's
 * bindings and the base fragment.
 */
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment des taureaux favoris d'un cheptel.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class ListeTaureauxFragment : BaseMvxFragment<ListeTaureauxViewModel>
    {
        #region Propriétés

        protected override int FragmentId => Resource.Layout.listeTaureaux_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.Liste_taureaux;

        #endregion
    }
}
