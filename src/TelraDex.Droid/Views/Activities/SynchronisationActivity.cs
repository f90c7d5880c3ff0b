using Android.App;
using Android.OS;
using Android.Widget;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Activities
{
    /// <summary>
    /// Écran de synchronisation, ouvert aussi depuis la notification de la synchronisation en tâche de fond.
    /// </summary>
    [Activity(Label = "Synchronisation")]
    public class SynchronisationActivity : BaseMvxActivity<SynchronisationViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_synchronisation);
            // The handler is attached once per OnCreate. The button is recreated with the
            // activity, so handlers do not pile up.
            FindViewById<Button>(Resource.Id.Synchro_Reinit).Click += (sender, e) => ViewModel.ReinitEffectif();
        }
    }
}
