using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using TelraDex.Core.ViewModels;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Le menu, dans le tiroir de l'activité principale : ses items, un appui lance l'item et ferme le tiroir.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "navigation_frame", false)]
    public class MenuFragment : MvxFragment
    {
        #region Propriétés

        /// <summary>
        /// Typed access to the base view model; the cast throws if another view model type is set.
        /// </summary>
        public new MenuViewModel ViewModel { get => (MenuViewModel)base.ViewModel; set => base.ViewModel = value; }

        /// <summary>
        /// Looked up in the activity on every use, since the drawer belongs to the activity and not
        /// to this fragment.
        /// </summary>
        private DrawerLayout Tiroir => Activity.FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate gives the view its bindings; the base method's return value is not
            // used.
            View view = this.BindingInflate(Resource.Layout.menu_fragment, container, false);

            // This handler only closes the drawer; it does not start the item's action.
            view.FindViewById<ListView>(Resource.Id.Menu_Items).ItemClick += (s, e) => Tiroir.CloseDrawer(GravityCompat.Start);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Le menu demandé par-dessus un écran (bouton menu de l'endoscope) ouvre le tiroir ; à la création de l'activité, il y reste fermé
            if (Activity.FindViewById<ViewGroup>(Resource.Id.contentFrame).ChildCount > 0)
                Tiroir.OpenDrawer(GravityCompat.Start);
        }

        #endregion
    }
}
