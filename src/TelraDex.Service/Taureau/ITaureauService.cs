/*
 * Declares the taureau service contract. It covers saving and adding a taureau, the latter for a
 * given cheptel, and lookups by country code and official number, by text hint, or by name or
 * number. It also covers paged lists and a stream export filtered by update date and login. It
 * declares several import paths (external CSV, SQL CSV with a count callback, inventory content,
 * and a database server init), plus delete-all, count, and a list of local taureaux.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Common.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TinyCsvParser;
using TinyCsvParser.Mapping;
using System.IO;
using TelraDex.Model;
using Microsoft.Extensions.Logging;

namespace TelraDex.Service.Taureau
{
    public interface ITaureauService
    {
        Task<TaureauDto> SaveAsync(TaureauDto taureau);
        Task<TaureauDto> AddAsync(TaureauDto taureau, string cheptelId);
        Task<Stream> Export(DateTime? dateMaj, string login);
        Task<TaureauDto> GetTaureauByCodePaysAndNumeroAsync(string codePays, string numeroOfficiel);
        /// <summary>
        /// This search returns its list directly rather than as a task.
        /// </summary>
        List<TaureauDto> GetTaureaux(string textHint);
        /// <summary>
        /// start and number bound the page of taureaux returned for the given cheptel.
        /// </summary>
        Task<List<TaureauDto>> GetTaureauxAvecBornes(int start, int number, string cheptelId);
        Task<List<TaureauDto>> GetTaureauxWithNameOrNumeroOfficiel(string critere);
        Task ImportExternalCsv(string csv);
        Task ImportForDatabaseServerInit();
        Task ImportSqlCsv(string csv, Action<int, int> count);
        Task ImportTaureauxInventaire(string lines);
        Task DeleteAllAsync();
        Task<int> CountTaureauxAsync();
        Task<List<TaureauDto>> GetAllTaureauxLocaux();
    }
}
