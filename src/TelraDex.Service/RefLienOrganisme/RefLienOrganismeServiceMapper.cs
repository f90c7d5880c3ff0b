/*
 * Maps a RefLienOrganisme entity to its DTO by copying its codes, numbers and update date; a null
 * entity gives null, and the country is mapped only through the excludedTypes check.
 */
using TelraDex.Dto;
using TelraDex.Service.Pays;
using System;

namespace TelraDex.Service.RefLienOrganisme
{
    /// <summary>
    /// Classe d'extension pour transformer une entité en Dto
    /// </summary>
    public static class RefLienOrganismeServiceMapper
    {
        public static RefLienOrganismeDto ToRefLienOrganismeDto(this TelraDex.Entity.RefLienOrganisme refLienOrganisme, params Type[] excludedTypes)
        {
            if (refLienOrganisme == null)
            {
                return null;
            }
            // HasType gets a lambda, so whether the entity's Pays is read and mapped is left to
            // HasType and the excluded types.
            return new RefLienOrganismeDto
            {
                Pays = excludedTypes.HasType(() => refLienOrganisme.Pays.ToPaysDto()),
                CodePays = refLienOrganisme.CodePays,
                NumeroCheptel = refLienOrganisme.NumeroCheptel,
                NumeroDepartement = refLienOrganisme.NumeroDepartement,
                CodeOrganisme = refLienOrganisme.CodeOrganisme,
                DateMaj = refLienOrganisme.DateMaj,
            };
        }
    }
}
