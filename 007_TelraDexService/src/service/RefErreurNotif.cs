using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace TelraDex.Service.RefErreurNotif
{
    public interface IRefErreurNotifService
    {
        Task<RefErreurNotifDto> AddAsync(string paysId, string codeErreur, string libelle, string langageCode);
        Task<RefErreurNotifDto> GetAsync(string codePays, string codeErreur);
    }
}
