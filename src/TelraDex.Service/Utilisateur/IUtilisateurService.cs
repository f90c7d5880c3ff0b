/*
 * Declares the user service contract. It returns the first user, one user by login, all users as
 * entities, or those that use Edel. It also covers saving a user, creating an account from a
 * CompteModel, and storing Edel credentials with an update date.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography;
using TelraDex.Entity;

namespace TelraDex.Service.Utilisateur
{
    public interface IUtilisateurService
    {
        Task<UtilisateurDto> GetFirstAsync();
        Task<UtilisateurDto> GetAsync(string login);
        Task<List<Entity.Utilisateur>> GetAllAsync();
        Task<List<UtilisateurDto>> GetAllWhoUseEdel();
        /// <summary>
        /// The Edel login and password are passed separately from the UtilisateurDto.
        /// </summary>
        Task SaveInfosEdel(UtilisateurDto utilisateur, string loginEdel, string mdpEdel, DateTime dateMaj);
        Task CreerCompteAsync(CompteModel compte);
        Task SaveAsync(UtilisateurDto user);
    }
}
