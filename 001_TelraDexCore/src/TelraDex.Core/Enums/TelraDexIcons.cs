namespace TelraDex.Core.Enums
{
    /// <summary>
    /// Icônes de la police TelraDex (iconify/telradex.ttf), écrites "eb-..." dans les textes.
    /// </summary>
    public enum TelraDexIcons
    {
        eb_ia,
        eb_pistolet,
        eb_vache
    }
}
