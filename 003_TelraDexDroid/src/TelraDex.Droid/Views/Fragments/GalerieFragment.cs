using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Adapters;
using TelraDex.Droid.Views.Base;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Represente le fragment de la galerie : les médias par le MediaAdapter.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class GalerieFragment : BaseMvxFragment<GalerieViewModel>
    {
        #region champs privés

        private MediaAdapter mediaAdapter;

        #endregion

        #region Propriétés

        protected override int FragmentId => Resource.Layout.galerie_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.Galerie_Titre;

        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            ViewModel.RecupererMedias();
            mediaAdapter = new MediaAdapter(Activity, ViewModel, Resources.DisplayMetrics.WidthPixels, false);
            mediaAdapter.ItemClick += onItemClick;
            mediaAdapter.ItemLongClick += onItemLongClick;
            view.FindViewById<RecyclerView>(Resource.Id.Galerie_RecyclerView).SetAdapter(mediaAdapter);

            // Après une suppression, on relit les médias
            ViewModel.NeedRefresh += () => Activity.RunOnUiThread(() =>
            {
                ViewModel.RecupererMedias();
                mediaAdapter.NotifyDataSetChanged();
            });
            return view;
        }

        #endregion

        #region Méthodes privées

        // En sélection multiple, un appui coche ou décoche le média ; sinon il l'ouvre
        private void onItemClick(object sender, MediaAdapterClickEventArgs e)
        {
            var media = ViewModel.Medias[e.Position];
            if (ViewModel.MultiSelectionMode)
            {
                media.Selected = !media.Selected;
                mediaAdapter.NotifyItemChanged(e.Position);
            }
            else
            {
                ViewModel.MediaSelectedCommand.Execute(media);
            }
        }

        // Un appui long passe en sélection multiple
        private void onItemLongClick(object sender, MediaAdapterClickEventArgs e)
        {
            ViewModel.MultiSelectionMode = true;
            mediaAdapter.SetSelectionMode(true);
            mediaAdapter.NotifyDataSetChanged();
        }

        #endregion
    }
}
