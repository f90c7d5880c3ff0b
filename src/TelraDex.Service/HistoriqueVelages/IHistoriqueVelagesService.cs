/*
 * Declares the call that lists HistoriqueVelage DTOs for one animal, given its integer id.
 */
using TelraDex.Dto;
using TelraDex.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelraDex.Service.HistoriqueVelages
{
    public interface IHistoriqueVelagesService
    {
        Task<List<HistoriqueVelageDto>> Get(int animalId);
    }
}
