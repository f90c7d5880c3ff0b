/*
 * Declares the cheptel service contract. It covers lookups by id, by country code and number, and
 * by user login with an optional update-date filter. It also covers saving cheptels together with
 * a user login, and recording consent and the Edel call date.
 */
using TelraDex;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Common.Exceptions;
using TelraDex.Model;
using TelraDex.Service.Pays;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelraDex.Service.Cheptel
{
    public interface ICheptelService
    {
        Task<List<CheptelDto>> GetAllAsync();
        Task<List<CheptelDto>> GetAllCorresponding(string login, List<CheptelModel> models);
        /// <summary>
        /// includePays defaults to false.
        /// </summary>
        Task<List<CheptelDto>> GetAllAsync(string login, DateTime? dateMaj, bool includePays = false);
        Task<List<CheptelUtilisateurDto>> GetAllCheptelUtilisateurAsync(string login);
        Task SaveRangeWithUtilisateurAsync(List<CheptelDto> cheptels, string login);
        Task SaveDateAppelEdel(CheptelDto cheptel);
        Task<CheptelDto> GetAsync(string id);
        Task<CheptelDto> GetAsync(string codePays, string numero);
        Task<CheptelDto> GetCheptelUtilisateurAsync(string cheptelId, string userLogin);
        /// <summary>
        /// consentement defaults to true, so a call with only the id sets it to true.
        /// </summary>
        Task SetConsentementAsync(string cheptelId, bool consentement = true);
        Task<CheptelDto> GetCheptelLightMode();
    }
}
