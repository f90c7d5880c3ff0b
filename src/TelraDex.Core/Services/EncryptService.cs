using TelraDex.Common.Helpers;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Chiffrement des informations sensibles envoyées au serveur (clef publique du serveur).
    /// </summary>
    public class EncryptService
    {
        public string cryptageChaine(string chaine)
        {
            // Needs ContextService.PublicKey to hold a PEM key, or the import throws.
            return CryptographyHelper.Encrypt(chaine, ContextService.PublicKey);
        }
    }
}
