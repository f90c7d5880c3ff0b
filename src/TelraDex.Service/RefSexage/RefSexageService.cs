using TelraDex.Db;
using TelraDex.Dto;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Service.RefSexage
{
    /// <summary>
    /// Le service de gestion de la table des Ref Sexes
    /// </summary>
    public class RefSexageService : BaseService, IRefSexageService
    {
        /// <summary>
        /// Construtreur de l'objet
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logProvider"></param>
        public RefSexageService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefSexageService), logProvider) { }

        /// <summary>
        /// Retourne la liste des sexages dans la BD
        /// </summary>
        /// <returns></returns>
        public async Task<List<RefSexageDto>> GetSexagesAsync()
        {
            // Reads the whole table with no filter or ordering, so the list order is whatever the
            // database returns. An empty table gives an empty list.
            return await db.RefSexages.Select(o => o.ToRefSexageDto()).ToListAsync();
        }
    }
}
