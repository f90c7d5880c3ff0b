/*
 * Messenger message telling subscribers whether the connection is up, with an optional
 * ReinitConnexion flag, false by default.
 */
using MvvmCross.Plugin.Messenger;

namespace TelraDex.Core.Services
{
    public class IsConnectedMessage : MvxMessage
    {
        public bool IsConnected { get; }

        public bool ReinitConnexion { get; }

        public IsConnectedMessage(object sender, bool isConnected, bool reinitConnexion = false) : base(sender)
        {
            IsConnected = isConnected;
            ReinitConnexion = reinitConnexion;
        }
    }
}
