/*
 * Presence service with no operations of its own; the constructor only hands the context, its own
 * type and the logger provider to BaseService.
 */
using TelraDex.Db;
using TelraDex.Dto;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace TelraDex.Service.Presence
{
    public class PresenceService : BaseService, IPresenceService
    {
        public PresenceService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(PresenceService), logProvider)
        {
        }       
    }
}
