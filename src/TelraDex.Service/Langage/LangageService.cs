/*
 * Loads every language row through the context inherited from BaseService and turns each one into
 * a DTO with the ToLangageDto extension from the mapper class.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace TelraDex.Service.Langage {
    public class LangageService : BaseService, ILangageService {

        public LangageService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(LangageService), logProvider) {
        }

        public async Task<List<LangageDto>> GetAllAsync()
        {
            var lstEnt = await db.Langages.ToListAsync();
            // An empty table returns null, not an empty list, so callers must check for null
            // before iterating.
            if(lstEnt == null || !lstEnt.Any()) 
                return null;
            return lstEnt.Select(p => p.ToLangageDto()).ToList();
        }

    }
}
