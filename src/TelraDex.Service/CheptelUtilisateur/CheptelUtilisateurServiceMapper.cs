namespace TelraDex.Service.CheptelUtilisateur
{
    using System;

    using TelraDex.Service.Cheptel;
    using TelraDex.Service.Utilisateur;

    /// <summary>
    /// The Cheptel utilisateur service mapper.
    /// </summary>
    public static class CheptelUtilisateurServiceMapper
    {
        /// <summary>
        /// The to cheptel utilisateur dto.
        /// </summary>
        /// <param name="cheptelUtilisateur">
        /// The cheptel utilisateur.
        /// </param>
        /// <param name="excludedTypes">
        /// The excluded types.
        /// </param>
        /// <returns>
        /// The <see cref="Dto.CheptelUtilisateurDto"/>.
        /// </returns>
        public static Dto.CheptelUtilisateurDto ToCheptelUtilisateurDto(this Entity.CheptelUtilisateur cheptelUtilisateur, Type[] excludedTypes = null)
        {
            // A null entity maps to a null DTO instead of throwing, so this extension can be
            // called directly on an optional reference.
            if (cheptelUtilisateur == null)
            {
                return null;
            }

            // Both the nested DTOs and their ids are copied, so callers can read the ids without
            // going through Utilisateur or Cheptel.
            return new Dto.CheptelUtilisateurDto
            {
                  Utilisateur = cheptelUtilisateur.Utilisateur.ToUtilisateurDto(), 
                  UtilisateurId = cheptelUtilisateur.UtilisateurId,
                  Cheptel = cheptelUtilisateur.Cheptel.ToCheptelDto(null), 
                  CheptelId = cheptelUtilisateur.CheptelId, 
            };
        }
    }
}
