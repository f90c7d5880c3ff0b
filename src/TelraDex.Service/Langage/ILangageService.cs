/*
 * Declares a single call that returns every language as LangageDto.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelraDex.Service.Langage
{
    public interface ILangageService
    {
        Task<List<LangageDto>> GetAllAsync();
    }
}
