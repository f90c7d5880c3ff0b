/*
 * Shows the legal text screen, bound to TexteLegalViewModel through the generic base; OnCreate
 * only loads the activity_texte_legal layout.
 */
using Android.App;
using Android.OS;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Activities
{
    /// <summary>
    /// Texte légal, à accepter avant la connexion.
    /// </summary>
    [Activity(Label = "TexteLegal")]
    public class TexteLegalActivity : BaseMvxActivity<TexteLegalViewModel>
    {
        #region Méthodes de cycle de vie

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_texte_legal);
        }

        #endregion
    }
}
