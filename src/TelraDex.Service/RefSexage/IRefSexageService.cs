/*
 * Declares a single call that returns the RefSexage list as DTOs.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Common.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelraDex.Service.RefSexage
{
    public interface IRefSexageService
    {
        Task<List<RefSexageDto>> GetSexagesAsync();
    }
}
