/*
 * Declares the contract for the taureaux a cheptel keeps as favourites. It covers saving a
 * favourite, listing, counting and choosing which ones to show for a cheptel, searching by text
 * hint, and switching an existing favourite's state. It also covers creating a favourite for a
 * taureau and cheptel id pair. Some calls exchange data with a server: working out which
 * favourites to send from the server's list and the cheptels, a stream export filtered by update
 * date and login, and a SQL CSV import that returns the imported favourites.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Common.Exceptions;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TelraDex.Model;
using Microsoft.Extensions.Logging;

namespace TelraDex.Service.TaureauCheptel
{
    public interface ITaureauCheptelService
    {
        Task<TaureauCheptelDto> SaveAsync(Entity.TaureauCheptel fav);
        Task<List<TaureauCheptelDto>> GetTaureauxFav(string IdCheptel);

        Task<int> GetNombreTaureauxFav(string IdCheptel);
        Task<List<TaureauCheptelDto>> GetTaureauxFavToShow(string IdCheptel);
        Task<bool> PresentInDBComplement(string IdTaureau);
        List<TaureauCheptelDto> GetTaureaux(string textHint);
        Task UpdateTaureauExistantFavori(string IdTaureau, string IdCheptel, bool state);
        /// <summary>
        /// The TaureauDto argument is optional and defaults to null.
        /// </summary>
        Task<TaureauCheptelDto> CreateTaureauFavoris(string IdTaureau, string IdCheptel, TaureauDto t = null);
        /// <summary>
        /// Takes the server's favourites and a list of cheptels and returns entities, not DTOs.
        /// </summary>
        Task<List<Entity.TaureauCheptel>> GetTaureauxToSend(List<TaureauCheptelDto> fromServer, List<CheptelDto> cheptels);
        Task<Stream> Export(DateTime? dateMaj, string login);
        Task<List<TaureauCheptelDto>> ImportSqlCsv(string csv, Action<int, int> count);
    }
}
