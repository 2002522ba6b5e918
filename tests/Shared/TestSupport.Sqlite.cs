// Test helper (see TestSupport.cs): SQLite SQL with parameters @p0, @p1, ...
using System.Data.SQLite;

namespace Tests.Shared
{
	public static partial class TestSupport
	{
		/// <summary>Runs SQL on an open connection, the values as @p0, @p1, ...</summary>
		public static void Sqlite(SQLiteConnection db, string sql, params object[] values)
		{
			using (SQLiteCommand command = new SQLiteCommand(sql, db))
			{
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>Runs SQL on a SQLite file, the values as @p0, @p1, ..., and returns the first value.</summary>
		public static object SqliteScalar(string path, string sql, params object[] values)
		{
			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + path + ";Version=3"))
			using (SQLiteCommand command = new SQLiteCommand(sql, db))
			{
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				db.Open();
				return command.ExecuteScalar();
			}
		}
	}
}
