/*
 * Shows a dialog through Acr.UserDialogs and awaits the user's answer as Positive or Negative.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;

namespace TelraDex.Droid.Helpers
{
    /// <summary>
    /// Boîte de dialogue modale : la tâche se termine quand l'utilisateur répond.
    /// </summary>
    public static class MessageBox
    {
        public enum MessageBoxResult
        {
            Positive,
            Negative
        }

        public static async Task<MessageBoxResult> Show(Activity activity, string title, string message, string positiveText, string negativeText)
        {
            // Without a negative label only a one-button alert is shown, so this path always
            // returns Positive.
            if (negativeText == null)
            {
                await UserDialogs.Instance.AlertAsync(message, title, positiveText);
                return MessageBoxResult.Positive;
            }

            // ConfirmAsync gives true when the OK button is chosen, mapped here to Positive.
            bool ok = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Title = title, Message = message, OkText = positiveText, CancelText = negativeText });
            return ok ? MessageBoxResult.Positive : MessageBoxResult.Negative;
        }
    }
}
