using System.ComponentModel;
using System.Linq;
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

        /// <summary>
        /// Created per view in OnCreateView and tied to the current view model.
        /// </summary>
        private MediaAdapter mediaAdapter;
        private View selection;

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

            // Items are sized from the screen width in pixels.
            mediaAdapter = new MediaAdapter(Activity, ViewModel, Resources.DisplayMetrics.WidthPixels, false);
            mediaAdapter.ItemClick += onItemClick;
            mediaAdapter.ItemLongClick += onItemLongClick;
            view.FindViewById<RecyclerView>(Resource.Id.Galerie_RecyclerView).SetAdapter(mediaAdapter);
            selection = view.FindViewById(Resource.Id.Galerie_Selection);
            // The selection bar stays hidden until a long press turns on multi-selection.
            selection.Visibility = ViewStates.Gone;

            // Après une suppression, le tri ou le choix d'une vache, on relit les médias
            ViewModel.NeedRefresh += relireMedias;
            ViewModel.PropertyChanged += surProprieteModifiee;
            return view;
        }

        // La vue détruite (fragment remplacé ou détaché), on ne suit plus le view model, qui peut lui survivre
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.NeedRefresh -= relireMedias;
            ViewModel.PropertyChanged -= surProprieteModifiee;
        }

        // À l'affichage, et au retour d'un média (qui a pu être supprimé), on relit les médias
        public override void OnResume()
        {
            base.OnResume();
            relireMedias();
        }

        #endregion

        #region Méthodes privées

        // En sélection multiple, un appui coche ou décoche le média ; sinon il l'ouvre
        private void onItemClick(object sender, MediaAdapterClickEventArgs e)
        {
            // Position indexes ViewModel.Medias, the list the adapter displays.
            var media = ViewModel.Medias[e.Position];
            if (ViewModel.MultiSelectionMode)
            {
                media.Selected = !media.Selected;
                mediaAdapter.NotifyItemChanged(e.Position);
                compterSelection();
            }
            else
            {
                ViewModel.MediaSelectedCommand.Execute(media);
            }
        }

        // Un appui long passe en sélection multiple
        private void onItemLongClick(object sender, MediaAdapterClickEventArgs e)
        {
            // The long-pressed item is not selected itself; the mode is only switched on, and
            // every item is redrawn in it.
            ViewModel.MultiSelectionMode = true;
            selection.Visibility = ViewStates.Visible;
            mediaAdapter.SetSelectionMode(true);
            mediaAdapter.NotifyDataSetChanged();
        }

        private void surProprieteModifiee(object sender, PropertyChangedEventArgs e)
        {
            // Only the sort and the official-number filter trigger a reload; other property
            // changes are ignored.
            if (e.PropertyName == nameof(ViewModel.TriParAnimal) || e.PropertyName == nameof(ViewModel.FiltreNumeroOfficiel))
                relireMedias();
        }

        /// <summary>
        /// Runs on the UI thread so the adapter is notified there, whatever thread raised the
        /// event.
        /// </summary>
        private void relireMedias() => Activity.RunOnUiThread(() =>
        {
            ViewModel.RecupererMedias();
            mediaAdapter.NotifyDataSetChanged();
            compterSelection();
        });

        /// <summary>
        /// Counts the checked media after every change, as a string; none checked gives "0".
        /// </summary>
        private void compterSelection() => ViewModel.MediasSelectedCount = ViewModel.Medias.Count(o => o.Selected).ToString();

        #endregion
    }
}
