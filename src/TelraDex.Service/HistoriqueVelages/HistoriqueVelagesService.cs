/*
 * HistoriqueVelagesService derives from BaseService and passes the database context, its own type
 * and the logger provider to the base constructor. Its Get takes an animal id and returns a task
 * of HistoriqueVelageDto lists.
 */
using TelraDex.Dto;
using TelraDex.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TelraDex.Db;
using Microsoft.Extensions.Logging;
using TelraDex.Common.Exceptions;

namespace TelraDex.Service.HistoriqueVelages
{
    public class HistoriqueVelagesService : BaseService, IHistoriqueVelagesService
    {
        public HistoriqueVelagesService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(HistoriqueVelagesService), logProvider)
        {
        }

        public Task<List<HistoriqueVelageDto>> Get(int animalId)
        {
            return null;
        }
    }
}
