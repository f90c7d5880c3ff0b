/*
 * Shows one gallery media in the main activity's content frame, added to the back stack as the
 * presentation attribute asks, under a toolbar. After the base builds the view, the comment and
 * delete buttons call the view model's Comment and Delete methods directly.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment d'un média de la galerie : la photo ou la vidéo, son commentaire et sa suppression.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class GalerieMediaFragment : BaseMvxFragment<GalerieMediaViewModel>
    {
        #region Propriétés

        protected override int FragmentId => Resource.Layout.galerieMedia_fragment;

        protected override bool ShowToolBar => true;

        /// <summary>
        /// Same title as the gallery list, so the toolbar title doesn't change when a media opens
        /// from it.
        /// </summary>
        protected override string Title => TelraDex.Resources.AppResources.Galerie_Titre;

        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            view.FindViewById<Button>(Resource.Id.GalerieMedia_Commenter).Click += (sender, e) => ViewModel.Comment();
            view.FindViewById<Button>(Resource.Id.GalerieMedia_Supprimer).Click += (sender, e) => ViewModel.Delete();
            return view;
        }

        #endregion
    }
}
