namespace TelraDex.Db.Migrations
{
    /// <summary>
    /// Interface pour l'exécution de la migration.
    /// </summary>
    public interface IMigrationScript
    {
        /// <summary>
        /// Runs this migration step. It takes no input and returns no result.
        /// </summary>
        void DoWork();
    }
}
