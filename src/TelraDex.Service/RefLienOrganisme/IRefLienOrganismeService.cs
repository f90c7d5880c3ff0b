/*
 * Declares lookups of an organisme code from a cheptel number and country code, and a membership
 * test by cheptel number. It also declares an import that takes inventory content as one string.
 */
using TelraDex.Db;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace TelraDex.Service.RefLienOrganisme
{
    public interface IRefLienOrganismeService
        {
            Task<string> GetCodeOrganismeAsync(string numeroCheptel, string codePays);
            Task<bool> IsCheptelInOrganisme(string numeroCheptel);
            Task ImportRefLienOrgaInventaire(string lines);
        }
}
