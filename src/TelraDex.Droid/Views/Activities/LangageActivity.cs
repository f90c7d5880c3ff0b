using Android.App;
using Android.OS;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Activities
{
    /// <summary>
    /// Choix de la langue, premier écran d'une nouvelle installation.
    /// </summary>
    [Activity(Label = "Langage")]
    public class LangageActivity : BaseMvxActivity<LangageViewModel>
    {
        #region Méthodes de cycle de vie

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // base.OnCreate runs first so the view model exists before the layout and its bindings
            // are inflated.
            SetContentView(Resource.Layout.activity_langage);
        }

        #endregion
    }
}
