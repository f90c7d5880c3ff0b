/*
 * Converts an organisation's web-service login record into a DTO. Login becomes login and
 * MotDePasse becomes mdp, and CodeOrganisme and DateMaj are copied.
 */
using TelraDex.Dto;
using System;

namespace TelraDex.Service.RefIdentifiantWSOrganisme
{
    public static class RefIdentifiantWSOrganismeMapper
    {
        public static RefIdentifiantWSOrganismeDto ToRefIdentifiantWSOrganismeDto(this TelraDex.Entity.RefIdentifiantWSOrganisme refIdentifiantWSOrganisme, Type[] excludedTypes = null)
        {
            // Null in gives null out, which covers a lookup that found no row.
            if (refIdentifiantWSOrganisme == null)
                return null;

            return (new RefIdentifiantWSOrganismeDto()
            {
                login = refIdentifiantWSOrganisme.Login,
                mdp = refIdentifiantWSOrganisme.MotDePasse,
                CodeOrganisme = refIdentifiantWSOrganisme.CodeOrganisme,
                DateMaj = refIdentifiantWSOrganisme.DateMaj
            });
        }
    }
}
