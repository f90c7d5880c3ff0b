/*
 * Declares the media service contract. It covers adding, saving and deleting media, and looking
 * one up by id or file name. It lists media per user login, per cheptel over a date range, and
 * those still to send, and counts them per animal. It also marks a media as sent, updates its
 * note, and returns the ids of deleted or modified media for a login.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Common.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelraDex.Service.Media
{
    public interface IMediaService
    {
        Task<MediaDto> AddAsync(MediaDto media);
        Task<MediaDto> SaveAsync(MediaDto media);
        /// <summary>
        /// Two flags, logical and modified, come with the id on every deletion.
        /// </summary>
        Task DeleteAsync(string mediaId, bool logical, bool modified);
        Task<List<MediaDto>> GetAllAsync(string loginUtilisateur);
        object GetAllForCheptelAsync(CheptelDto cheptel, DateTime dateDebut, DateTime dateFin);
        Task<MediaDto> GetByFileNameAsync(string fileName);
        Task<MediaDto> GetByIdAsync(string id);
        Task<List<MediaDto>> GetMediasAEnvoyerAsync(bool includeMedias);
        int GetNbMedias(string animalId);
        Task SetEnvoyeAsync(string mediaId);
        Task UpdateMediaNoteAsync(string mediaId, string note);
        Task<List<string>> GetAllIdDeletedAsync(string login);
        Task<List<string>> GetAllIdModifiedAsync(string login);
    }
}
