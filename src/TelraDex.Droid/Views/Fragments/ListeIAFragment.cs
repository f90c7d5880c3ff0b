/*
 * Shows the IA list in the main screen's content frame with a toolbar, a white "add" floating
 * button and divider lines between list rows. It enables an options menu built from the shared
 * menu resource without its rocket item. Its search field, tinted with the theme's primary colour,
 * writes each query change into the view model's Filter.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using TelraDex.Core.ViewModels;
using Google.Android.Material.Dialog;
using Google.Android.Material.FloatingActionButton;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using n2jSoft.Iconify.Droid;
using TelraDex.Droid.Views.Base;
using MvvmCross.Plugin.Messenger;
using AndroidX.AppCompat.Widget;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace TelraDex.Droid.Views.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class ListeIAFragment : BaseMvxFragment<ListeIAViewModel>
    {

        #region champs privés

        /// <summary>
        /// Only its icon is set here. Its action is not set in this class.
        /// </summary>
        private FloatingActionButton fabAddIA;

        #endregion

        #region Propriétés

        protected override int FragmentId => Resource.Layout.listeIA_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.ListeIA_Titre;

        #endregion


        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            fabAddIA = view.FindViewById<FloatingActionButton>(Resource.Id.ListeIA_AddButton);
            // Icon font glyph drawn at 32 dp in white as the button image.
            IconDrawable fabDrawable = new IconDrawable(Activity, "md-add").SizeDp(32).Color(Color.White);
            fabAddIA.SetImageDrawable(fabDrawable);

            MvxRecyclerView ListeIARecyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.ListeIA_RecyclerView);
            // Orientation 1 is vertical, so dividers are drawn between stacked rows.
            ListeIARecyclerView.AddItemDecoration(new DividerItemDecoration(Activity, 1));
            return view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without this flag, the system never calls OnCreateOptionsMenu for this fragment.
            HasOptionsMenu = true;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The shared menu resource is inflated first, then items this screen does not use are
            // removed.
            inflater.Inflate(Resource.Menu.menu, menu);

            // On efface les indicateurs accord IA + choix du jour
            menu.RemoveItem(Resource.Id.actionsMenu_Rocket);

            // Récupération de la couleur primaire
            Android.Util.TypedValue typedValue = new Android.Util.TypedValue();
            // The theme attribute resolves to a resource id, and the colour is read from the
            // drawable. The cast requires that resource to be a plain colour.
            Activity.Theme.ResolveAttribute(Android.Resource.Attribute.ColorPrimary, typedValue, true);
            Android.Graphics.Drawables.Drawable colorDrawable = Android.App.Application.Context.GetDrawable(typedValue.ResourceId);
            Android.Graphics.Color primaryColor = ((Android.Graphics.Drawables.ColorDrawable)colorDrawable).Color;

            // Bouton de recherche présent dans la toolbar
            IconDrawable iconSearchView = new IconDrawable(Activity, "md-search").SizeDp(32).Color(primaryColor);
            IMenuItem search = menu.FindItem(Resource.Id.actionsMenu_SearchField);
            // Always shown in the toolbar rather than folded into the overflow menu.
            search.SetShowAsAction(ShowAsAction.Always);
            search.SetIcon(iconSearchView);

            SearchView searchView = (SearchView)search.ActionView;
            var search_edit_frame = searchView.JavaCast<SearchView>();
            // Every keystroke sets Filter to the whole current text, which is an empty string once
            // the field is cleared.
            search_edit_frame.QueryTextChange += (object s, SearchView.QueryTextChangeEventArgs e) =>
            {
                //Filter in adapter
                this.ViewModel.Filter = e.NewText;
            };

            // The base call comes after the menu is fully customised.
            base.OnCreateOptionsMenu(menu, inflater);
        }
        #endregion

    }
}
