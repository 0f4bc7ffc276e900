// Stand-in for the application server: each session logs in with a user given at the start, and
// all sessions share one in-memory SQLite database. An `object` slot carries a packet: a string
// with one record a line and fields separated by tabs.
namespace AppServer
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.ServiceModel;
	using Mono.Data.Sqlite;
	using ProxyBridge.ServiceReference;

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class AppServerService : IAppServerWcf
	{
		public static IDictionary<string, string> Users = new Dictionary<string, string>();

		private static readonly SqliteConnection Db = OpenDb();

		private string user;
		private string company;

		private static SqliteConnection OpenDb()
		{
			SqliteConnection db = new SqliteConnection("Data Source=:memory:");
			db.Open();
			using (IDbCommand command = db.CreateCommand())
			{
				command.CommandText = "create table SALIDAS (PROGRAMA text, USUARIO text, EMPRESA text, FECHA text);" +
					"create table PROGRAMAS (CODIGO text primary key, RUTA text);" +
					"create table RMT (ID integer primary key autoincrement, DATOS text)";
				command.ExecuteNonQuery();
			}
			return db;
		}

		private void CheckLogin()
		{
			if (user == null)
				throw new FaultException("La sesión no ha ingresado al servidor; llame primero a ProgramLogin");
		}

		private static IDbCommand Command(string sql, IEnumerable<object> values)
		{
			IDbCommand command = Db.CreateCommand();
			command.CommandText = sql;
			foreach (object value in values)
				command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
			return command;
		}

		private static object Field(object value)
		{
			return value is DBNull ? null : value;
		}

		private static string[] Lines(object packet)
		{
			return ((string)packet ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Runs sql and gives at most count rows (all when count is negative).</summary>
		private static List<object[]> Rows(string sql, IEnumerable<object> values, int count)
		{
			List<object[]> rows = new List<object[]>();
			lock (Db)
				using (IDbCommand command = Command(sql, values))
				using (IDataReader reader = command.ExecuteReader())
					while ((count < 0 || rows.Count < count) && reader.Read())
					{
						object[] fields = new object[reader.FieldCount];
						reader.GetValues(fields);
						rows.Add(fields.Select(Field).ToArray());
					}
			return rows;
		}

		private static string Packet(IEnumerable<object[]> rows)
		{
			return string.Join("\n", rows.Select(row => string.Join("\t", row.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)))));
		}

		private static string[] Columns(string table)
		{
			lock (Db)
				using (IDbCommand command = Command("select * from " + table + " limit 0", new object[0]))
				using (IDataReader reader = command.ExecuteReader())
					return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
		}

		private static void Execute(string sql, IEnumerable<object> values)
		{
			lock (Db)
				using (IDbCommand command = Command(sql, values))
					command.ExecuteNonQuery();
		}

		private static object Scalar(string sql, params object[] values)
		{
			lock (Db)
				using (IDbCommand command = Command(sql, values))
					return Field(command.ExecuteScalar());
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			string password;
			if (pDataIN.Length == 2 && Users.TryGetValue(Convert.ToString(pDataIN[0]), out password)
				&& password == Convert.ToString(pDataIN[1]))
			{
				user = Convert.ToString(pDataIN[0]);
				pDataOUT = new object[] { user };
				pStError = "";
				return 0;
			}
			pDataOUT = new object[0];
			pStError = "El usuario o la contraseña no son correctos";
			return 1;
		}

		public object AS_GetProviderNames()
		{
			CheckLogin();
			return Packet(Rows("select name from sqlite_master where type = 'table' and name not like 'sqlite%' order by name",
				new object[0], -1));
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			CheckLogin();
			string sql = string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText;
			List<object[]> rows = Rows(sql, Params ?? new object[0], Count);
			RecsOut = rows.Count;
			return Packet(rows);
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			CheckLogin();
			List<string> errors = new List<string>();
			foreach (string line in Lines(Delta))
			{
				string[] fields = line.Split('\t');
				string sql = "insert into " + ProviderName + " values (" + string.Join(", ", fields.Select(f => "?")) + ")";
				try
				{
					Execute(sql, fields);
				}
				catch (SqliteException ex)
				{
					errors.Add(ex.Message.Replace('\n', ' '));
				}
			}
			ErrorCount = errors.Count;
			return errors.Count == 0 ? null : string.Join("\n", errors);
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			CheckLogin();
			return string.Join("\n", Columns(ProviderName));
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			CheckLogin();
			return Packet(Rows("select * from " + ProviderName + " where \"" + Columns(ProviderName)[0] + "\" = ?",
				new[] { Row }, -1));
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			CheckLogin();
			return Scalar((string)Data[0], Data.Skip(1).ToArray());
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			CheckLogin();
			object[] values = Params == null || "".Equals(Params) ? new object[0] : new[] { Params };
			Execute(CommandText, values);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			CheckLogin();
			try
			{
				pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1), -1).ToArray<object>();
			}
			catch (SqliteException ex)
			{
				pDataOUT = new object[0];
				pStError = ex.Message;
				return 1;
			}
			pStError = "";
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			CheckLogin();
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			CheckLogin();
			return DateTime.Now;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			CheckLogin();
			company = Convert.ToString(pDataIN[0]);
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			CheckLogin();
			Execute("insert into SALIDAS values (?, ?, ?, ?)", new object[] { pStCodProg, user, company, DateTime.Now.ToString("s") });
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			CheckLogin();
			pDataOUT = pArrPrograma.Select(code => Scalar("select RUTA from PROGRAMAS where CODIGO = ?", code))
				.Select(path => path == null ? null : (object)(path + " " + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			CheckLogin();
			lock (Db)
			{
				Execute("insert into RMT (DATOS) values (?)", new object[] { string.Join("\t", pDataIN) });
				return Convert.ToInt32(Scalar("select last_insert_rowid()"));
			}
		}
	}
}
