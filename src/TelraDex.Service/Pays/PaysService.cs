/*
 * Reads the Pays table through the shared database context and maps each row to a DTO, sorted by
 * label. Both methods load every country into memory, then sort or filter in LINQ.
 */
using TelraDex.Db;
using TelraDex.Dto;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.Pays
{
    public class PaysService : BaseService, IPaysService
    {
        public PaysService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(PaysService), logProvider)
        {
        }

        public async Task<System.Collections.Generic.List<PaysDto>> GetAllAsync()
        {
            var countries = await db.Pays.ToListAsync();
            // An empty table yields null, not an empty list, so callers must check for null.
            if (countries == null || !countries.Any())
                return null;
            return countries.Select(p => p.ToPaysDto()).OrderBy(o => o.Libelle).ToList();
        }

        public async Task<string> getIdByCode(string code)
        {
            // Matching upper-cases both sides, so "fr" finds "FR"; code must be non-null. If codes
            // repeat, the first match in label order wins, and no match returns null.
            var paysDto = (await db.Pays.ToListAsync()).Select(p => p.ToPaysDto()).OrderBy(o => o.Libelle).FirstOrDefault(p => p.Code.ToUpper() == code.ToUpper());
            if (paysDto != null)
                return paysDto.Id;
            return null;
        }
    }
}
