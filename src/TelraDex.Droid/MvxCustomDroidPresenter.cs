using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Platforms.Android.Presenters;

namespace TelraDex.Droid
{
    /// <summary>
    /// Présentateur des vues de l'application : activités, et fragments dans l'activité hôte.
    /// </summary>
    public class MvxCustomDroidPresenter : MvxAndroidViewPresenter
    {
        /// <summary>
        /// The view assemblies are passed unchanged to the base presenter.
        /// </summary>
        public MvxCustomDroidPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
        }
    }
}
