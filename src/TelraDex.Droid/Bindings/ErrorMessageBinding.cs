using System.Linq;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using MvvmCross.Binding.Bindings.Target;
using TelraDex.Core.Validator;

namespace TelraDex.Droid.Bindings
{
    /// <summary>
    /// Liaison "ErrorMessage" : affiche sur la vue le message de la première règle de validation en erreur.
    /// </summary>
    public class ErrorMessageBinding : IMvxTargetBinding
    {
        private readonly View view;

        public ErrorMessageBinding(View view)
        {
            this.view = view;
        }

        public void SetValue(object value)
        {
            // Only the first error's message is shown. A null value or an empty error list gives
            // null, which clears the error.
            string message = (value as IValidationErrors)?.FirstOrDefault()?.Message;

            // A TextView shows the error itself; otherwise the parent TextInputLayout shows it.
            // Any other view is left unchanged.
            if (view is TextView textView)
                textView.Error = message;
            else if (view.Parent is TextInputLayout champ)
                champ.Error = message;
        }

        public void Dispose()
        {
        }
    }
}
