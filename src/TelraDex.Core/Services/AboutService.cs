using System;
using TelraDex.Resources;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Texte de l'écran "À propos".
    /// </summary>
    public class AboutService
    {
        public string Libelle(string nom, string version)
        {
            return $"{nom} {version}{Environment.NewLine}{AppResources.Copyright}";
        }
    }
}
