namespace TelraDex.Core.Services
{
    /// <summary>
    /// Affichage d'un message court à l'utilisateur.
    /// </summary>
    public abstract class DisplayService
    {
        /// <summary>
        /// Implemented per platform to show a short message to the user.
        /// </summary>
        public abstract void DisplayMessage(string message);
    }
}
