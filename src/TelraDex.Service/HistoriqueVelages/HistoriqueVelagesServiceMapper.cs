/*
 * Converts HistoriqueVelage records between the entity and HistoriqueVelageDto in both directions
 * through extension methods. Scalar fields and the AnimalId and CheptelId keys are copied as they
 * are. Only the Animal and Cheptel navigations call into the animal and Cheptel mappers.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.Extensions.Logging;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using System;

namespace TelraDex.Service.HistoriqueVelages
{
    public static class HistoriqueVelagesServiceMapper
    {
        /// <summary>
        /// A null entity gives null. Animal and Cheptel are built through excludedTypes.HasType,
        /// and each lambda hands its argument on to the nested mapper.
        /// </summary>
        public static HistoriqueVelageDto ToHistoriqueVelageDto(this HistoriqueVelage historiqueVelage, params Type[] excludedTypes)
        {
            if (historiqueVelage == null)
            {
                return null;
            }


            return new HistoriqueVelageDto
            {
                Animal = excludedTypes.HasType(e => historiqueVelage.Animal.ToAnimalDto(e)),
                AnimalId = historiqueVelage.AnimalId,
                Cheptel = excludedTypes.HasType(e => historiqueVelage.Cheptel.ToCheptelDto(e)),
                CheptelId = historiqueVelage.CheptelId,
                DateVelage = historiqueVelage.DateVelage,
                Id = historiqueVelage.Id,
                DateMaj = historiqueVelage.DateMaj,
            };
        }

        /// <summary>
        /// Takes no excludedTypes. If the DTO has no Animal or Cheptel, the null-conditional leaves
        /// that navigation null, while AnimalId and CheptelId are still copied.
        /// </summary>
        public static HistoriqueVelage ToHistoriqueVelageEntity(this HistoriqueVelageDto historiqueVelage)
        {
            if (historiqueVelage == null)
            {
                return null;
            }


            return new HistoriqueVelage
            {
                Animal = historiqueVelage.Animal?.ToAnimalEntity(),
                AnimalId = historiqueVelage.AnimalId,
                Cheptel = historiqueVelage.Cheptel?.ToCheptelEntity(),
                CheptelId = historiqueVelage.CheptelId,
                DateVelage = historiqueVelage.DateVelage,
                Id = historiqueVelage.Id,
                DateMaj = historiqueVelage.DateMaj,
            };
        }
    }
}
