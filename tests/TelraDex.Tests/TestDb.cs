using System;
using System.IO;
using TelraDex.Db;
using TelraDex.Db.Migrations;
using TelraDex.Db.Sqlite;

namespace TelraDex.Tests
{
	/// <summary>
	/// Base du téléphone créée comme SetupActivity le fait, dans un dossier temporaire propre au test.
	/// </summary>
	public static class TestDb
	{
		public static string NewFolder()
		{
			// Each call gets a fresh folder named by 32 hex digits. This code never deletes it.
			var folder = Path.Combine(Path.GetTempPath(), "telradex-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static TelraDexContext Create(string folder = null)
		{
			var db = SqliteContextFactory<TelraDexContext>.GetContext(Path.Combine(folder ?? NewFolder(), "telradex.db"));
			// The schema is created first, then the migrations run, following the order the app
			// setup uses.
			db.Database.EnsureCreated();
			db.Migrate();
			return db;
		}
	}
}
