/*
 * Looks up one RefEtatNotif row by exact code, synchronously, and maps it to a DTO.
 */
using TelraDex.Db;
using TelraDex.Dto;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace TelraDex.Service.RefEtatNotif
{
    public class RefEtatNotifService : BaseService, IRefEtatNotifService
    {
        public RefEtatNotifService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefEtatNotifService), logProvider)
        {
        }

        public RefEtatNotifDto Get(string code)
        {
            var refEtatNotif = db.RefEtatNotifs.FirstOrDefault(o => o.Code == code);

            // No match gives null; the mapper would also return null for it.
            if (refEtatNotif == null)
                return null;

            return refEtatNotif.ToRefEtatNotifDto();
        }
    }
}
