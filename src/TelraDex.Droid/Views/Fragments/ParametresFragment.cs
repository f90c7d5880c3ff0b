/*
 * Shows the settings screen in the main activity's content frame, on the back stack, under a
 * toolbar. Besides the layout's bindings, OnCreateView wires one button to the view model's
 * MajInfosAsync.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Fragments
{
    /// <summary>
    /// Les paramètres : langue, écran, autorisations, connexion à l'endoscope, synchronisation, compte et paramètres avancés.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class ParametresFragment : BaseMvxFragment<ParametresViewModel>
    {
        #region Propriétés

        protected override int FragmentId => Resource.Layout.parametres_fragment;

        protected override bool ShowToolBar => true;

        protected override string Title => TelraDex.Resources.AppResources.Parametres_Titre;

        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // An async lambda on an event returns to the UI loop at its first await, so the screen
            // isn't blocked; an exception from MajInfosAsync is rethrown on the UI thread's
            // context.
            view.FindViewById<Button>(Resource.Id.Parametres_MajInfos).Click += async (s, e) => await ViewModel.MajInfosAsync();

            return view;
        }

        #endregion
    }
}
