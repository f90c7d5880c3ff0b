namespace TelraDex.Core.Enums
{
    /// <summary>
    /// Système d'exploitation sur lequel tourne l'application.
    /// </summary>
    public enum OS
    {
        /// <summary>
        /// Zero value, so an unset OS field reads as Undefined.
        /// </summary>
        Undefined,
        Android,
        iOS
    }
}
