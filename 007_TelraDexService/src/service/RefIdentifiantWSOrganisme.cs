using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace TelraDex.Service.RefIdentifiantWSOrganisme
{
    public interface IRefIdentifiantWSOrganismeService
    {
        Task<RefIdentifiantWSOrganismeDto> GetRefIdentifiantWithCodeAsync(string CodeOrga);
    }
}
