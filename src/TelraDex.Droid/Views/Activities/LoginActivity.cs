using Android.App;
using Android.OS;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Activities
{
    /// <summary>
    /// Connexion au compte TelraDex : identifiant, mot de passe, création de compte et mot de passe oublié.
    /// </summary>
    [Activity(Label = "Login")]
    public class LoginActivity : BaseMvxActivity<LoginViewModel>
    {
        #region Méthodes de cycle de vie

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // base.OnCreate runs first so the view model exists before the layout and its bindings
            // are inflated.
            SetContentView(Resource.Layout.activity_login);
        }

        #endregion
    }
}
