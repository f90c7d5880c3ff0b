namespace TelraDex.Core.Models
{
    public class EndpointWifiModel
    {
        /// <summary>Nom du wifi</summary>
        public string Ssid { get; set; }

        /// <summary>Identifiant du network</summary>
        public int NetworkId { get; set; }

        /// <summary>
        /// Nom du reseau wifi
        /// </summary>
        /// <returns>Nom</returns>
        public override string ToString()
        {
            // The object displays as its SSID wherever it is converted to text; this returns null
            // when Ssid is unset.
            return Ssid;
        }
    }
}
