// Test helper (see TestSupport.cs): SQL on the install's history DB, opened relative to the working directory
// as the services open it (no pooling, so nothing stays attached).
using FirebirdSql.Data.FirebirdClient;

namespace Tests.Shared
{
	public static partial class TestSupport
	{
		public const string HistoryDB = @"User=SYSDBA; Password=masterkey; Database=Interface\App_Data\WMONHISTORY.fdb; Dialect=3; Charset=NONE; ServerType=1; Pooling=false;";

		/// <summary>Runs SQL on the history DB, the values as @p0, @p1, ...</summary>
		public static void Fb(string sql, params object[] values)
		{
			using (FbConnection conn = new FbConnection(HistoryDB))
			using (FbCommand command = new FbCommand(sql, conn))
			{
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				conn.Open();
				command.ExecuteNonQuery();
			}
		}
	}
}
