using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Niveaux de batterie du téléphone et de l'endoscope.
    /// L'endoscope envoie sur son port TCP ([Endoscope] TCPPort) une ligne texte par mesure :
    /// le pourcentage de charge, ou -1 quand il est en charge.
    /// </summary>
    public abstract class BatteryService : MvxNotifyPropertyChanged
    {
        #region Champs

        private decimal? batteryLevelEndoscope;
        private TcpClient client;
        private Timer phoneTimer;

        #endregion

        #region Propriétés

        /// <summary>
        /// Niveau de l'endoscope : null inconnu, -1 en charge, sinon pourcentage.
        /// </summary>
        public decimal? BatteryLevelEndoscope
        {
            get => batteryLevelEndoscope;
            set => SetProperty(ref batteryLevelEndoscope, value);
        }

        #endregion

        #region Méthodes

        public abstract decimal GetBatteryLevelPhone();

        /// <summary>
        /// Relit le niveau du téléphone chaque minute.
        /// </summary>
        public void WatchBatteryLevelPhone(Action<decimal> onLevel)
        {
            phoneTimer?.Dispose();
            // First reading after one minute, then every minute, on a thread-pool thread.
            phoneTimer = new Timer(_ => onLevel(GetBatteryLevelPhone()), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Ouvre la connexion batterie de l'endoscope et lit ses mesures en tâche de fond.
        /// </summary>
        public void ConnectClient()
        {
            // Drops any previous connection so only one reader updates the level.
            DisconnectClient();
            var endoscope = Mvx.IoCProvider.Resolve<ContextService>().Configuration.Endoscope;
            var tcpClient = new TcpClient();
            // Kept locally so the task compares against its own client even after a reconnect
            // replaces the field.
            client = tcpClient;

            Task.Run(async () =>
            {
                try
                {
                    await tcpClient.ConnectAsync(endoscope.IPAddress, endoscope.TCPPort);
                    using var reader = new StreamReader(tcpClient.GetStream());
                    string ligne;
                    while ((ligne = await reader.ReadLineAsync()) != null)
                    {
                        // Invariant culture, so "45.5" parses the same on any device language; an
                        // unparsable line sets the level to null.
                        BatteryLevelEndoscope = decimal.TryParse(ligne.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal niveau) ? niveau : (decimal?)null;
                    }
                }
                catch
                {
                }

                // Only the current client clears the level; a replaced connection must not erase
                // the values of the newer one.
                if (client == tcpClient)
                {
                    BatteryLevelEndoscope = null;
                }
            });
        }

        public void DisconnectClient()
        {
            var tcpClient = client;
            // Cleared before dispose so the reading task sees it is no longer current.
            client = null;
            tcpClient?.Dispose();
            BatteryLevelEndoscope = null;
        }

        #endregion
    }
}
