// Stand-in for the Jet OLE DB engine (Provider=Microsoft.Jet.OLEDB.4.0) behind System.Data.OleDb.
// Under Mono the OleDb classes are not implemented and the Jet engine does not exist, so this
// file, compiled into pivoine.exe when not building on Windows, declares the few OleDb members
// the program calls and hands the work to SQLite (Mono.Data.Sqlite) on the file that the
// connection string's Data Source names. It rewrites only the Jet SQL the program uses.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection : IDisposable
	{
		internal SqliteConnection Sqlite;
		public string DataSource { get; private set; }

		static OleDbConnection()
		{
			SqliteFunction.RegisterFunction(typeof(JetRight));
			SqliteFunction.RegisterFunction(typeof(JetMid));
			SqliteFunction.RegisterFunction(typeof(JetString));
			SqliteFunction.RegisterFunction(typeof(JetCStr));
			SqliteFunction.RegisterFunction(typeof(JetFirst));
		}

		public OleDbConnection(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				string[] kv = part.Split(new char[] { '=' }, 2);
				if (kv.Length == 2 && string.Compare(kv[0].Trim(), "Data Source", true) == 0)
					DataSource = kv[1].Trim().Replace('\\', '/');
			}
			// WAL lets a reader stay open on one connection while another connection writes.
			Sqlite = new SqliteConnection("Data Source=" + DataSource + ";Version=3;Journal Mode=WAL;Synchronous=Normal");
		}

		public void Open()
		{
			Sqlite.Open();
			using (SqliteCommand cmd = new SqliteCommand("PRAGMA busy_timeout=30000", Sqlite))
				cmd.ExecuteNonQuery();
		}

		public void Close() { Sqlite.Close(); }
		public void Dispose() { Sqlite.Dispose(); }
	}

	public class OleDbParameterCollection
	{
		internal readonly List<object> Values = new List<object>();
		public void AddWithValue(string name, object value) { Values.Add(value); }
	}

	public class OleDbCommand : IDisposable
	{
		public OleDbConnection Connection { get; set; }
		public string CommandText { get; set; }
		public OleDbParameterCollection Parameters { get; private set; }

		public OleDbCommand() { Parameters = new OleDbParameterCollection(); }
		public OleDbCommand(string sql, OleDbConnection connection) : this() { CommandText = sql; Connection = connection; }

		public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Prepare().ExecuteReader()); }
		public int ExecuteNonQuery() { using (SqliteCommand cmd = Prepare()) return cmd.ExecuteNonQuery(); }
		public void Dispose() { }

		private SqliteCommand Prepare()
		{
			string sql = ToSqlite(CommandText);
			// Jet's INSERT INTO t SELECT ... without a column list matches the columns by name.
			Match m = Regex.Match(sql, @"^\s*INSERT\s+INTO\s+(\w+)\s+(SELECT\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (m.Success)
			{
				List<string> names = new List<string>();
				using (SqliteCommand probe = new SqliteCommand("SELECT * FROM (" + m.Groups[2].Value + ") LIMIT 0", Connection.Sqlite))
				using (SqliteDataReader rd = probe.ExecuteReader())
					for (int i = 0; i < rd.FieldCount; i++)
						names.Add(rd.GetName(i));
				sql = "INSERT INTO " + m.Groups[1].Value + " (" + string.Join(",", names.ToArray()) + ") " + m.Groups[2].Value;
			}
			SqliteCommand cmd = new SqliteCommand(sql, Connection.Sqlite);
			for (int i = 0; i < Parameters.Values.Count; i++)
				cmd.Parameters.Add(new SqliteParameter("@p" + i, Parameters.Values[i] ?? DBNull.Value));
			return cmd;
		}

		// Rewrites, outside string literals, the Jet dialect the program's SQL uses.
		internal static string ToSqlite(string jet)
		{
			string[] parts = jet.Split('\'');
			int param = 0;
			for (int i = 0; i < parts.Length; i += 2)
			{
				string s = parts[i].Replace("+", "||");
				s = Regex.Replace(s, @"\b(RIGHT|STRING)\s*\(", "$1$$(", RegexOptions.IgnoreCase);
				s = Regex.Replace(s, @"\bDELETE\s+\*\s+FROM\b", "DELETE FROM", RegexOptions.IgnoreCase);
				s = Regex.Replace(s, @"\b(DROP\s+INDEX\s+\w+)\s+ON\s+\w+", "$1", RegexOptions.IgnoreCase);
				s = Regex.Replace(s, @"\?", delegate { return "@p" + param++; });
				parts[i] = s;
			}
			return string.Join("'", parts);
		}
	}

	public class OleDbDataReader
	{
		private readonly SqliteDataReader reader;
		internal OleDbDataReader(SqliteDataReader reader) { this.reader = reader; }
		public bool HasRows { get { return reader.HasRows; } }
		public object this[string name] { get { return reader[name]; } }
		public bool Read() { return reader.Read(); }
		public void Close() { reader.Close(); }
	}

	[SqliteFunction(Name = "RIGHT$", Arguments = 2, FuncType = FunctionType.Scalar)]
	internal class JetRight : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] == null || args[0] is DBNull) return DBNull.Value;
			string s = Convert.ToString(args[0]);
			int n = Convert.ToInt32(args[1]);
			return n >= s.Length ? s : s.Substring(s.Length - n);
		}
	}

	[SqliteFunction(Name = "MID$", Arguments = 3, FuncType = FunctionType.Scalar)]
	internal class JetMid : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] == null || args[0] is DBNull) return DBNull.Value;
			string s = Convert.ToString(args[0]);
			int start = Math.Min(Convert.ToInt32(args[1]) - 1, s.Length);
			return s.Substring(start, Math.Min(Convert.ToInt32(args[2]), s.Length - start));
		}
	}

	[SqliteFunction(Name = "STRING$", Arguments = 2, FuncType = FunctionType.Scalar)]
	internal class JetString : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			return new string(Convert.ToString(args[1])[0], Convert.ToInt32(args[0]));
		}
	}

	[SqliteFunction(Name = "CSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal class JetCStr : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			return args[0] == null || args[0] is DBNull ? (object)DBNull.Value : Convert.ToString(args[0]);
		}
	}

	// Jet's FIRST aggregate: the value of the first row of the group.
	[SqliteFunction(Name = "FIRST", Arguments = 1, FuncType = FunctionType.Aggregate)]
	internal class JetFirst : SqliteFunction
	{
		public override void Step(object[] args, int stepNumber, ref object contextData)
		{
			if (contextData == null) contextData = new object[] { args[0] };
		}

		public override object Final(object contextData)
		{
			return contextData == null ? DBNull.Value : ((object[])contextData)[0];
		}
	}
}
