/*
 * Base fragment for a typed view model that inflates its layout through MvvmCross binding. On each
 * resume it records its view model type on BaseMvxActivity, places the activity's menu container
 * below the toolbar or not, and sets the matching title.
 */
using AndroidX.AppCompat.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using System;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using TelraDex.Resources;

namespace TelraDex.Droid.Views.Base
{
    public abstract class BaseMvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        #region Properties
        /// <summary>
        /// Hides the base property behind a typed cast; a view model of another type throws
        /// InvalidCastException.
        /// </summary>
        public new TViewModel ViewModel { get => (TViewModel)base.ViewModel; set => base.ViewModel = value; }
        protected abstract int FragmentId { get; }

        protected abstract bool ShowToolBar { get; }
        protected abstract string Title { get; }
        #endregion

        #region Methods
        public override void OnResume()
        {
            base.OnResume();

            BaseMvxActivity.CurrentViewModelType = typeof(TViewModel);

            // Assumes an AppCompatActivity host whose menu_container has RelativeLayout parameters
            // and which has a support action bar; otherwise the casts or title assignment throw.
            AppCompatActivity currentActivity = (AppCompatActivity)Activity;
            View view = currentActivity.FindViewById(Resource.Id.menu_container);

            if (ShowToolBar)
            {
                ((RelativeLayout.LayoutParams)view.LayoutParameters).AddRule(LayoutRules.Below, Resource.Id.TopMenuToolbar);
                currentActivity.SupportActionBar.Title = Title;
            }
            else
            {
                ((RelativeLayout.LayoutParams)view.LayoutParameters).RemoveRule(LayoutRules.Below);
                currentActivity.SupportActionBar.Title = String.Empty;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates with attachToRoot false, leaving the fragment manager to add the view.
            return this.BindingInflate(FragmentId, container, false);
        }
        #endregion
    }
}
