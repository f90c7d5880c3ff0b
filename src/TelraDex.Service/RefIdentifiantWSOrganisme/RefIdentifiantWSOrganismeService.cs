/*
 * Fetches the first RefIdentifiantWSOrganisme row whose CodeOrganisme equals the given code and
 * maps it to a DTO. When nothing matches, the mapper turns the null result into a null DTO.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.RefIdentifiantWSOrganisme
{
    public class RefIdentifiantWSOrganismeService : BaseService, IRefIdentifiantWSOrganismeService
    {
        public RefIdentifiantWSOrganismeService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefIdentifiantWSOrganismeService), logProvider)
        {
        }

        public async Task<RefIdentifiantWSOrganismeDto> GetRefIdentifiantWithCodeAsync(string CodeOrga)
        {
            return (await db.RefIdentifiantWSOrganisme.FirstOrDefaultAsync(o => o.CodeOrganisme == CodeOrga)).ToRefIdentifiantWSOrganismeDto();
        }
    }
}
