/*
 * MvvmCross messenger message that passes a list of Wi-Fi endpoint models; the constructor stores
 * the given list reference directly.
 */
using System.Collections.Generic;
using TelraDex.Core.Models;
using MvvmCross.Plugin.Messenger;

namespace TelraDex.Core.Services.Synchronisation
{
    public class EndpointWifiMessage : MvxMessage
    {
        public List<EndpointWifiModel> Wifis { get; set; }

        public EndpointWifiMessage(object sender, List<EndpointWifiModel> wifis) : base(sender) => Wifis = wifis;
    }
}
