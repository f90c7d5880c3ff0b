/*
 * Declares country lookups: the full list as DTOs, and an Id resolved from a country code.
 */
using TelraDex.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelraDex.Service.Pays
{
    public interface IPaysService
    {
        Task<List<TelraDex.Dto.PaysDto>> GetAllAsync();

        Task<string> getIdByCode(string code);
    }
}
