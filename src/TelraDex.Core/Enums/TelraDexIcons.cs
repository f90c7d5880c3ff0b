namespace TelraDex.Core.Enums
{
    /// <summary>
    /// Police d'icônes TelraDex (iconify/telradex.ttf), enregistrée au démarrage.
    /// </summary>
    public enum TelraDexIcons
    {
    }
}
