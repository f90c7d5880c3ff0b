/*
 * Contract to fetch the web-service login record stored for an organisation code.
 */
using TelraDex.Dto;
using TelraDex.Entity;
using System.Threading.Tasks;

namespace TelraDex.Service.RefIdentifiantWSOrganisme
{
    public interface IRefIdentifiantWSOrganismeService
    {
        Task<RefIdentifiantWSOrganismeDto> GetRefIdentifiantWithCodeAsync(string CodeOrga);
    }
}
