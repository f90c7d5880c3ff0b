/*
 * Declares the IA service contract. It covers saving, validating and deleting IA records, and
 * listing them by cheptel, by cow (country code and official number), or by login and update date.
 * It also lists the records to synchronise and counts those still to send.
 */
using TelraDex.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelraDex.Dto;
using Microsoft.Extensions.Configuration;
using TelraDex.Common.Exceptions;

namespace TelraDex.Service.IA
{
    public interface IIAService 
    {
      
        Task<IADto> SaveAsync(IADto ia);
        /// <summary>
        /// All three filters default to false.
        /// </summary>
        Task<List<IADto>> GetIAsAsync(string cheptelId, bool lastMonth = false, bool inError = false, bool noTransfered = false);
        object GetIAsForListAsync(string cheptelId);
        Task<List<IADto>> GetIAsVacheAsync(string codePays, string numeroOfficiel);
        Task DeleteAsync(string iaId);
        Task<List<IADto>> GetAllTraiteesAsync(string login, DateTime? dateMaj);
        Task<List<IADto>> GetAllASynchroniserAsync(bool withCheptel, bool getDeported);
        Task Validate(IADto ia);
        Task<IADto> GetAsync(string id);
        Task<int> NumberAIToSend();
    }
}
