/*
 * Declares imports of RefRace data from inventory content and from SQL CSV text, a stream export
 * with an optional update-date filter, and a call that lists race names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Common.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace TelraDex.Service.RefRace
{
    public interface IRefRaceService 
    {
        Task ImportRefRaceInventaire(string lines);
        Task<Stream> Export(DateTime? dateMaj);
        /// <summary>
        /// The callback receives two integer counts while the import runs.
        /// </summary>
        Task ImportSqlCsv(string csv, Action<int, int> count);
        Task<List<string>> GetRaces();
    }
}
