/*
 * Extension methods copy Code, CodeTrad and DateMaj between the RefSexage entity and RefSexageDto.
 * Both directions return null for a null input instead of throwing.
 */
using TelraDex.Dto;
using TelraDex.Entity;

namespace TelraDex.Service.RefSexage
{
    /// <summary>
    /// Classe d'extension pour transformer une entité en Dto et inversement
    /// </summary>
	public static class RefSexageServiceMapper
	{

        /// <summary>
        /// The sexage service calls this inside a query projection, so each loaded row becomes a
        /// new DTO.
        /// </summary>
        public static RefSexageDto ToRefSexageDto(this TelraDex.Entity.RefSexage refSexage)
        {
            if (refSexage == null)
            {
                return null;
            }
            return new RefSexageDto
            {
                Code = refSexage.Code,
                CodeTrad = refSexage.CodeTrad,
                DateMaj = refSexage.DateMaj,
            };
        }

        /// <summary>
        /// Creates a new entity that nothing ties to an existing row.
        /// </summary>
        public static TelraDex.Entity.RefSexage ToRefSexageEntity(this RefSexageDto refSexage)
        {
            if (refSexage == null)
            {
                return null;
            }
            return new TelraDex.Entity.RefSexage
            {
                Code = refSexage.Code,
                CodeTrad = refSexage.CodeTrad,
                DateMaj = refSexage.DateMaj
            };
        }
    }
}
