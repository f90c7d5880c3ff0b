/*
 * Copies the four fields of RefApplication, Id, Code, Valeur and DateMaj, between entity and DTO
 * in both directions. Null maps to null, so optional references need no check before mapping. When
 * a field is added, both methods must change together.
 */
using TelraDex.Dto;

namespace TelraDex.Service.RefApplication
{
    public static class RefApplicationServiceMapper
    {
        public static TelraDex.Dto.RefApplicationDto ToRefApplicationDto(this TelraDex.Entity.RefApplication refApplication)
        {
            if (refApplication == null)
                return null;

            return new TelraDex.Dto.RefApplicationDto()
            {
                Id = refApplication.Id,
                Code = refApplication.Code,
                Valeur = refApplication.Valeur,
                DateMaj = refApplication.DateMaj
            };
        }

        public static TelraDex.Entity.RefApplication ToRefApplicationEntity(this RefApplicationDto refApplication)
        {
            // The same null rule holds from DTO to entity.
            if (refApplication == null)
                return null;

            return new TelraDex.Entity.RefApplication()
            {
                Id = refApplication.Id,
                Code = refApplication.Code,
                Valeur = refApplication.Valeur,
                DateMaj = refApplication.DateMaj
            };
        }
    }
}
