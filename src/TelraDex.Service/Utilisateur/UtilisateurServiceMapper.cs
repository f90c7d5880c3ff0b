/*
 * Copies user data between the entity and the DTO field by field, in both directions, returning
 * null for null input; the same eight fields are copied each way.
 */
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Model;
using TelraDex.Resources;

namespace TelraDex.Service.Utilisateur {
    public static class UtilisateurServiceMapper {
        public static UtilisateurDto ToUtilisateurDto(this Entity.Utilisateur utilisateur) {
            if (utilisateur == null) { return null; }
            return new UtilisateurDto()
            {
                Id = utilisateur.Id,
                DateMaj = utilisateur.DateMaj,
                Login = utilisateur.Login,
                isVersionLight = utilisateur.isVersionLight,
                LoginEdel=utilisateur.LoginEdel,
                MdpEdel=utilisateur.MdpEdel,
                admin=utilisateur.admin,
                DateSuppression=utilisateur.DateSuppression
            };
        }

        /// <summary>
        /// UtilisateurService sends the result of this method to Update, which writes every
        /// property, so a field left out of this copy would be saved with its default value.
        /// </summary>
        public static Entity.Utilisateur ToUtilisateurEntity(this UtilisateurDto utilisateur) {
            if (utilisateur == null) { return null; }
            return new Entity.Utilisateur()
            {
                Id = utilisateur.Id,
                DateMaj = utilisateur.DateMaj,
                Login = utilisateur.Login,
                isVersionLight = utilisateur.isVersionLight,
                LoginEdel = utilisateur.LoginEdel,
                MdpEdel = utilisateur.MdpEdel,
                admin = utilisateur.admin,
                DateSuppression = utilisateur.DateSuppression
            };
        }
    }
}
