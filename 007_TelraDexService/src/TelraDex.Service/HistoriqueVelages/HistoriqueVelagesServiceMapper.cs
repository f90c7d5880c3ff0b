using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.Extensions.Logging;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;

namespace TelraDex.Service.HistoriqueVelages
{
    public static class HistoriqueVelagesServiceMapper
    {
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
