/*
 * Keeps the link records between bulls and herds (cheptels), which carry a favourite flag and a
 * last-update time, and moves them between the local database and the server. Export writes a
 * user's rows as semicolon-separated lines, and ImportSqlCsv reads such text back and upserts it
 * with raw SQL inside one transaction. GetTaureauxToSend and getTaureauxToImport compare DateMaj
 * on each (IdCheptel, IdTaureau) pair so that only the newer side is kept. The raw SQL writes
 * bypass the EF change tracker, so the read methods reload every tracked entity before mapping it.
 */
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelraDex.Resources;
using TinyCsvParser;
using TinyCsvParser.Tokenizer;
using System.IO;
using System.Data.Common;
using System.Data;
using System.Text;
using TinyCsvParser.Mapping;

namespace TelraDex.Service.TaureauCheptel
{
	public class TaureauCheptelService : BaseService, ITaureauCheptelService
	{
		public TaureauCheptelService(TelraDexContext db,ILoggerProvider logProvider) : base(db, typeof(TaureauCheptelService), logProvider)
		{
		}
		
		/// <summary>
		/// Returns the local rows the server lacks or holds only in an older state. For example,
		/// local 10:00 against server 11:00 drops the row, while local 12:00 against server 11:00
		/// keeps it.
		/// </summary>
		public async Task<List<TelraDex.Entity.TaureauCheptel>> GetTaureauxToSend(List<TaureauCheptelDto> fromServer,List<CheptelDto> cheptels)
		{
			List<TaureauCheptelDto> taureauxInBase = new List<TaureauCheptelDto>();
			foreach(CheptelDto c in cheptels)
			{
				taureauxInBase.AddRange(await GetTaureauxFav(c.Id));
			}

			List<TaureauCheptelDto> taureauxToRemove = new List<TaureauCheptelDto>();
			foreach(TaureauCheptelDto taureauFromServer in fromServer)
			{
				var twdb = taureauxInBase.FirstOrDefault (o => {
					return o.IdCheptel == taureauFromServer.IdCheptel && o.IdTaureau == taureauFromServer.IdTaureau;
				});
				// An equal DateMaj also drops the local row, so a pair already in sync is not
				// sent.
				if(twdb!=null && taureauFromServer.DateMaj >= twdb.DateMaj)
				{
					taureauxToRemove.Add(twdb);
				}
			}
			taureauxInBase.RemoveAll(x=>taureauxToRemove.Contains(x));

			// On ne garde que les informations complementaires sur l'animal (à ajouiter, à maj ou à garder)
			foreach(TaureauCheptelDto c in taureauxInBase)
			{
				// Navigation objects are cleared so only the link fields are sent, not the full
				// bull and herd graphs.
				c.Cheptel = null;
				c.Taureau = null;
			}

			return taureauxInBase.Select(o => TaureauCheptelServiceMapper.ToTaureauCheptelEntity(o)).ToList();
		}

		/// <summary>
		/// Mirror of GetTaureauxToSend: it removes server rows whose DateMaj is not newer than the
		/// local copy and returns the same list instance, changed in place.
		/// </summary>
		private async Task<List<TelraDex.Entity.TaureauCheptel>> getTaureauxToImport(List<TelraDex.Entity.TaureauCheptel> taureauxFromServer)
		{

			// One entry per server row, so a herd that appears on several rows is loaded several
			// times; the duplicate local rows only repeat matches and do not change the result.
			List<string> cheptels = taureauxFromServer.Select(o => o.IdCheptel).ToList();

			// Recuperation de tous les taureaux dans la base du téléphone de l'utilisateur
			List<TaureauCheptelDto> taureauxInBase = new List<TaureauCheptelDto>();
			foreach(string cheptelId in cheptels)
			{
				taureauxInBase.AddRange(await GetTaureauxFav(cheptelId));
			}

			// Parcours des taureaux du serveur afin de les mettre à jour si besoin
			List<TelraDex.Entity.TaureauCheptel> taureauxToRemove = new List<TelraDex.Entity.TaureauCheptel>();
			foreach(TelraDex.Entity.TaureauCheptel taureauFromServer in taureauxFromServer)
			{
				var tauWDB = taureauxInBase.FirstOrDefault (o => {
					return o.IdCheptel == taureauFromServer.IdCheptel && o.IdTaureau == taureauFromServer.IdTaureau;
				});
				// With equal dates neither side wins, so the row is neither imported nor sent.
				if(tauWDB!=null && taureauFromServer.DateMaj <= tauWDB.DateMaj)
				{
					taureauxToRemove.Add(taureauFromServer);
				}
			}

			taureauxFromServer.RemoveAll((x)=>
			{
				return taureauxToRemove.Contains(x);
			});
			return taureauxFromServer;
		}

		/// <summary>
		/// Matches case-insensitively by upper-casing both the hint and the fields, and treats null
		/// name or number fields as empty. Results are ordered by breed, then by name.
		/// </summary>
		public List<TaureauCheptelDto> GetTaureaux(string textHint)
		{
			string textHintUpper = textHint.ToUpper();
			return db.TaureauxCheptelComplement
					.Include(o => o.Taureau)
					.Include(o => o.Taureau.Pays)
					.Where(o => (o.Taureau.Nom ?? "").ToUpper().Contains(textHintUpper)
					|| (o.Taureau.NumeroOfficiel ?? "").ToUpper().Contains(textHintUpper)
					|| (o.Taureau.NumeroTravail ?? "").ToUpper().Contains(textHintUpper))
					.OrderBy(o => o.Taureau.Race)
					.ThenBy(o => o.Taureau.Nom)
					.Select(o => TaureauCheptelServiceMapper.ToTaureauCheptelDto(o))
					.ToList();
		}


		/// <summary>
		/// Parses semicolon-separated lines with no header row, upserts only the rows newer than
		/// the local data, and reports progress through count. It returns every parsed row,
		/// including the ones skipped as not newer.
		/// </summary>
		public async Task<List<TaureauCheptelDto>> ImportSqlCsv(String csv,Action<int,int> count)
		{
			// The true argument trims whitespace around each token.
			var csvParserOptions = new CsvParserOptions(false, new StringSplitTokenizer(new char[1]{ ';' },true));
			var csvMapper = new CsvTaureauCheptelExternalMapping();
			var csvParser = new CsvParser<TelraDex.Entity.TaureauCheptel>(csvParserOptions, csvMapper);
			var readerOptions = new CsvReaderOptions(new[] { Environment.NewLine });
			var result = csvParser.ReadFromString(readerOptions, csv).ToList();

			VerifierLignesCsv(result);

			var taureauxCheptels = result
				.Select(o=>new TelraDex.Entity.TaureauCheptel{
					IdTaureau = o.Result.IdTaureau,
					IdCheptel = o.Result.IdCheptel,
					DateMaj = o.Result.DateMaj,
					IsFavori = o.Result.IsFavori
				}).ToList();
			
			// The upsert loop below works only on the filtered rows.
			taureauxCheptels = await getTaureauxToImport(taureauxCheptels.ToList());

			// desactivation du tracking
			db.ChangeTracker.AutoDetectChangesEnabled = false;
			using (var transaction = db.Database.BeginTransaction())
			{
				try
				{
					// construction d'INSERT ou UPDATE en fonction de l'existence en BD
						//INSERT OR REPLACE	
					String sql = "INSERT OR REPLACE INTO TaureauxCheptelComplement(IdTaureau,IdCheptel,DateMaj,IsFavori) VALUES " +
											"(@IdTaureau,@IdCheptel,@DateMaj,@IsFavori)";
					var t = transaction.GetDbTransaction ();
					using(var command = db.Database.GetDbConnection().CreateCommand())
					{
						command.Transaction = t;

						int i = 0;
						int total = taureauxCheptels.Count();

						foreach(TelraDex.Entity.TaureauCheptel tauCheptel in taureauxCheptels)
						{
							// Progress is 1-based and reported before each insert, so with 3 rows
							// the callback receives (1,3), (2,3) and (3,3).
							count(++i,total);
							command.CommandText  = sql;
							command.Parameters.Clear();
							AddParameter(command, "@IdTaureau", tauCheptel.IdTaureau);
							AddParameter(command, "@IdCheptel", tauCheptel.IdCheptel);
							// The round-trip "O" format stores the date as ISO 8601 text.
							AddParameter(command, "@DateMaj", tauCheptel.DateMaj.ToString("O"));
							AddParameter(command, "@IsFavori", tauCheptel.IsFavori?"1":"0");
							await command.ExecuteNonQueryAsync();
						}
					}
					transaction.Commit();
					await db.SaveChangesAsync();
				}
				catch (Exception e)
				{
					// Rolls back every insert of this import, so a failed file leaves no partial
					// data, then rethrows after logging.
					transaction.Rollback();
					Log.LogError(e, "ImportSqlCsv()");
					db.ChangeTracker.AutoDetectChangesEnabled = true;
					throw;
				}
			}
			db.ChangeTracker.AutoDetectChangesEnabled = true;

			return result.Select(o=>new TaureauCheptelDto{
					IdTaureau = o.Result.IdTaureau,
					IdCheptel = o.Result.IdCheptel,
					DateMaj = o.Result.DateMaj,
					IsFavori = o.Result.IsFavori }).ToList();
		}

		/// <summary>
		/// A null value becomes an empty string, so the parameter is always bound.
		/// </summary>
		private static void AddParameter(DbCommand command, string name, string value)
		{
			DbParameter param = command.CreateParameter();
			param.ParameterName = name;
			param.Value = value ?? "";
			command.Parameters.Add(param);
		}


		/// <summary>
		/// Builds the user's rows as text, one "IdTaureau;IdCheptel;DateMaj;IsFavori" line per row.
		/// A light-version user gets an empty stream, and any failure is logged and returns null.
		/// </summary>
		public async Task<Stream> Export(DateTime? dateMaj,string login)
		{
			if(db.Utilisateurs.Where(o => o.Login == login).Select(o=>o.isVersionLight).ToList().Any(o=>o)){
				return new MemoryStream();
			}
			
			var cheptelsId = db.CheptelUtilisateurs.Where(o=>o.Utilisateur.Login==login).Select(o=>o.CheptelId).ToList();
			try
			{
				db.Database.OpenConnection();
				var s = "select concat(IdTaureau,\";\",IdCheptel,\";\",DateMaj,\";\",IsFavori) from TaureauxCheptelComplement";
				StringBuilder rows = new StringBuilder();

				using (var command = db.Database.GetDbConnection().CreateCommand())
				{
					command.CommandType = CommandType.Text;
					String idCheptels = "";
					// One parameter per herd. For two herds this yields "@IdCheptel0,@IdCheptel1",
					// which is then used inside the IN clause.
					for(int i=0; i<cheptelsId.Count; i++)
					{
						string paramCheptel = "@IdCheptel" + i;
						idCheptels += paramCheptel;
						AddParameter(command, paramCheptel, cheptelsId[i]);
						if(i!=cheptelsId.Count-1)
						{
							idCheptels += ",";
						}
					}

					// The date filter is inclusive, so rows updated exactly at dateMaj are
					// exported again.
					if(dateMaj!=null)
					{
						string paramName = "@DateMaj";
						s += " where DateMaj >= "+paramName;
						DbParameter paramDesc = command.CreateParameter();
						paramDesc.DbType  = DbType.DateTime;
						paramDesc.ParameterName = paramName;
						paramDesc.Value  = dateMaj.Value;
						command.Parameters.Add(paramDesc);

						s += " AND IdCheptel IN ("+idCheptels+")";
					}
					else
					{
						s += " where IdCheptel IN ("+idCheptels+")";
					}

					command.CommandText =s;

					using (var rd = await command.ExecuteReaderAsync())
					{
						while (await rd.ReadAsync())
						{
							rows.AppendLine(rd[0].ToString());
						}
					}
				}
				db.Database.CloseConnection();

				String result = rows.ToString();

				var stream = new MemoryStream();
				// The writer is flushed but not disposed, because disposing it would also close
				// the returned stream.
				var writer = new StreamWriter(stream);
				writer.Write(result);
				writer.Flush();
				// Rewinds the stream so the caller reads it from the start.
				stream.Position = 0;

				return stream;
			}
			catch (System.Exception e)
			{
				db.Database.CloseConnection();
				Log.LogError(e, "Export()");
			}
			return null;
		}

		/// <summary>
		/// If the pair already exists, it only turns the favourite flag back on. Otherwise it
		/// inserts a new favourite stamped with the local time, and t, when given, is attached to
		/// the returned DTO without being saved.
		/// </summary>
		public async Task<TaureauCheptelDto> CreateTaureauFavoris(string IdTaureau,string IdCheptel,TaureauDto t=null)
		{
			var existing = (from o in db.TaureauxCheptelComplement where o.IdCheptel == IdCheptel && o.IdTaureau == IdTaureau select o).FirstOrDefault();
			if(existing != null)
			{
				await UpdateTaureauExistantFavori (IdTaureau, IdCheptel, true);
				return TaureauCheptelServiceMapper.ToTaureauCheptelDto(existing);
			}

			TaureauCheptelDto fav = new TaureauCheptelDto{ 
				IdCheptel = IdCheptel,
				IdTaureau = IdTaureau,
				IsFavori = true,
				DateMaj = DateTime.Now
			};

			var taureauCheptelDb = TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelEntity(fav);

			try
			{
				db.TaureauxCheptelComplement.Add(taureauCheptelDb);
				await db.SaveChangesAsync();
				if (t != null) {
					TaureauCheptelDto dto = TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelDto (taureauCheptelDb);
					dto.Taureau = t;
					return dto;
				} else {
					return TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelDto (taureauCheptelDb);
				}
			}
			catch (DbUpdateException ex)
			{
				Log.LogError(ex, "Erreur SQL");
				throw new MetierException(AppResources.ErreurSQL+" : "+ex.InnerException?.Message, ex);
			}
			catch(Exception ex)
			{
				// Detaches the failed entity so that a later SaveChanges on the shared context
				// does not try to insert it again.
				db.Entry(taureauCheptelDb).State = EntityState.Detached;
				throw new MetierException(AppResources.ErreurSauvegarde, ex);
			}
		}

		/// <summary>
		/// Returns every link of the herd, favourite or not, ordered by breed.
		/// </summary>
		public async Task<List<TaureauCheptelDto>> GetTaureauxFav(String cheptelId)
		{
			var resultsEntity = await db.TaureauxCheptelComplement.Include(o => o.Taureau).Where(o => o.IdCheptel == cheptelId).OrderBy((c) => c.Taureau.Race).Select(o => o).ToListAsync();
			foreach(var takeFav in resultsEntity)
			{
				// Reloading overwrites tracked instances with database values, which may have
				// changed through ImportSqlCsv's raw SQL without the tracker seeing it.
				await db.Entry(takeFav).ReloadAsync();
			}
			return resultsEntity.Select(o => TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelDto(o)).ToList();
		}

		public async Task<List<TaureauCheptelDto>> GetTaureauxFavToShow(String cheptelId)
		{
			var resultsEntity = await db.TaureauxCheptelComplement.Include(o => o.Taureau).Where(o => o.IdCheptel == cheptelId && o.IsFavori).OrderBy((c) => c.Taureau.Race).Select(o => o).ToListAsync();
			foreach(var takeFav in resultsEntity)
			{
				await db.Entry(takeFav).ReloadAsync();
			}
			return resultsEntity.Select(o => TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelDto(o)).ToList();
		}

		/// <summary>
		/// Checks the bull across all herds, not one herd in particular.
		/// </summary>
		public async Task<bool> PresentInDBComplement(String IdTaureau)
		{
			return await db.TaureauxCheptelComplement.AnyAsync(o => o.IdTaureau == IdTaureau);
		}

		/// <summary>
		/// The presence check covers every herd, so a bull linked only to another herd makes
		/// FirstAsync throw InvalidOperationException. When the row is found, it updates the flag
		/// and DateMaj together.
		/// </summary>
		public async Task UpdateTaureauExistantFavori(String IdTaureau, String IdCheptel, bool state)
		{
			if (await PresentInDBComplement (IdTaureau)) {
				var fav = await db.TaureauxCheptelComplement.FirstAsync (o => o.IdTaureau == IdTaureau && o.IdCheptel == IdCheptel);
				if (fav != null) {
					fav.IsFavori = state;
					fav.DateMaj = DateTime.Now;
					db.Entry (fav).State = EntityState.Modified;
					await db.SaveChangesAsync ();
				}
			}
		}

		/// <summary>
		/// Detaches any other tracked instance with the same key, then attaches fav as Modified; EF
		/// cannot track two instances with one key.
		/// </summary>
		private void SetDetached(TelraDex.Entity.TaureauCheptel fav)
		{
			var local = db.Set<TelraDex.Entity.TaureauCheptel> ()
				.Local
				.FirstOrDefault (entry => entry.IdCheptel == fav.IdCheptel && entry.IdTaureau == fav.IdTaureau);

			// check if local is not null 
			if (local != null)
			{
				// detach
				db.Entry (local).State = EntityState.Detached; 
			}

			db.Entry(fav).State = EntityState.Modified; 
		}

		/// <summary>
		/// Inserts fav when the pair is new and updates it only when the favourite flag differs.
		/// Otherwise SaveChanges has nothing to write, and the DTO of fav is still returned.
		/// </summary>
		public async Task<TaureauCheptelDto> SaveAsync(TelraDex.Entity.TaureauCheptel fav)
		{
			try
			{
				var existing = (from o in db.TaureauxCheptelComplement where o.IdCheptel == fav.IdCheptel && o.IdTaureau == fav.IdTaureau select o).FirstOrDefault();
				if(existing  == null){
					db.TaureauxCheptelComplement.Add(fav);
				}else if(existing.IsFavori != fav.IsFavori){
					// The query above leaves existing tracked under the same key, so it has to be
					// detached before fav can be updated.
					SetDetached(fav);
					db.TaureauxCheptelComplement.Update(fav);
				}
				await db.SaveChangesAsync();
				return TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelDto(fav);
			}
			catch (DbUpdateException ex)
			{
				Log.LogError(ex, "Erreur SQL");
				throw new MetierException(AppResources.ErreurSQL+" : "+ex.InnerException?.Message, ex);
			}
			catch(Exception ex)
			{
				db.Entry(fav).State = EntityState.Detached;
				throw new MetierException(AppResources.ErreurSauvegarde, ex);
			}
		}

		/// <summary>
		/// Counts the herd's favourites by loading and reloading each one, the same way as
		/// GetTaureauxFavToShow.
		/// </summary>
		public async Task<int> GetNombreTaureauxFav(String IdCheptel)
		{
			var resultsEntity = await db.TaureauxCheptelComplement.Include(o => o.Taureau).Where(o => o.IdCheptel == IdCheptel && o.IsFavori).OrderBy((c) => c.Taureau.Race).Select(o => o).ToListAsync();
			foreach(var takeFav in resultsEntity)
			{
				await db.Entry(takeFav).ReloadAsync();
			}
			return resultsEntity.Select( o => TelraDex.Service.TaureauCheptel.TaureauCheptelServiceMapper.ToTaureauCheptelDto(o)).ToList().Count;
		}
	}
}
