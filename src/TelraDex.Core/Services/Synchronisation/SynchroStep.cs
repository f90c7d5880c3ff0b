/*
 * Bindable state of one line in the synchronisation report: each property raises PropertyChanged
 * when its value changes, so views update while the step runs. The Show flags decide whether
 * Message, Percent and Rapport are displayed; the values themselves are kept independently of
 * these flags.
 */
using MvvmCross.ViewModels;

namespace TelraDex.Core.Services.Synchronisation
{
    /// <summary>
    /// Une étape du rapport de synchronisation.
    /// </summary>
    public class SynchroStep : MvxNotifyPropertyChanged
    {
        #region Champs

        private string title;
        private string etat;
        private bool subStep;
        private bool showMessage;
        private string message;
        private bool showPercent;
        private int percent;
        private float progress;
        private bool showRapport;
        private string rapportColor;
        private string rapport;

        #endregion

        #region Propriétés

        public string Title { get => title; set => SetProperty(ref title, value); }

        public string Etat { get => etat; set => SetProperty(ref etat, value); }

        public bool SubStep { get => subStep; set => SetProperty(ref subStep, value); }

        public bool ShowMessage { get => showMessage; set => SetProperty(ref showMessage, value); }

        public string Message { get => message; set => SetProperty(ref message, value); }

        public bool ShowPercent { get => showPercent; set => SetProperty(ref showPercent, value); }

        /// <summary>
        /// Percent and Progress are separate values: neither is derived from the other here, and no
        /// range is checked on either.
        /// </summary>
        public int Percent { get => percent; set => SetProperty(ref percent, value); }

        public float Progress { get => progress; set => SetProperty(ref progress, value); }

        public bool ShowRapport { get => showRapport; set => SetProperty(ref showRapport, value); }

        public string RapportColor { get => rapportColor; set => SetProperty(ref rapportColor, value); }

        public string Rapport { get => rapport; set => SetProperty(ref rapport, value); }

        #endregion
    }
}
