// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers): data
// stores (SQLite through Mono.Data.Sqlite; SQL Server, Access and SQL Server CE are plain stand-ins
// that refuse to connect), the data layer that keeps the tables in step with the classes, and
// XpoDefault. A data store takes only serializable calls, so DataStoreLogger can be published over
// .NET Remoting and a client's SimpleDataLayer can work through the proxy.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
	public enum AutoCreateOption { DatabaseAndSchema, SchemaOnly, None, SchemaAlreadyExists }

	/// <summary>One SQL command with its @p0, @p1... values; a value may be an IdentityRef.</summary>
	[Serializable]
	public class SqlStatement
	{
		public SqlStatement(string sql, object[] args, bool returnsIdentity = false)
		{
			Sql = sql;
			Args = args ?? new object[0];
			ReturnsIdentity = returnsIdentity;
		}

		public string Sql { get; private set; }
		public object[] Args { get; private set; }
		public bool ReturnsIdentity { get; private set; }
	}

	/// <summary>Stands for the new row id returned by an earlier statement of the same batch.</summary>
	[Serializable]
	public class IdentityRef
	{
		public IdentityRef(int statement) { Statement = statement; }
		public int Statement { get; private set; }
	}

	public interface IDataStore
	{
		AutoCreateOption AutoCreateOption { get; }
		DataTable Select(string sql, object[] args);
		/// <summary>Runs the statements in one transaction; returns per statement the new row id
		/// (ReturnsIdentity) or the number of rows changed.</summary>
		object[] Modify(SqlStatement[] statements);
	}

	[Serializable]
	public class SelectedData
	{
		internal SelectedData(DataTable table) { Table = table; }
		internal DataTable Table { get; private set; }
	}

	public enum SortingDirection { Ascending, Descending }

	/// <summary>The SQLite store: one connection, opened at once and again whenever it was closed.</summary>
	public class SQLiteConnectionProvider : IDataStore
	{
		public const string XpoProviderTypeString = "SQLite";

		public SQLiteConnectionProvider(IDbConnection connection, AutoCreateOption autoCreateOption)
		{
			Connection = connection;
			AutoCreateOption = autoCreateOption;
			Open();
		}

		public static string GetConnectionString(string database)
		{
			return "XpoProvider=" + XpoProviderTypeString + ";Data Source=" + database;
		}

		public IDbConnection Connection { get; private set; }
		public AutoCreateOption AutoCreateOption { get; private set; }

		public DataTable Select(string sql, object[] args)
		{
			lock (Connection)
				using (IDbCommand command = Command(sql, args, null, null))
				using (IDataReader reader = command.ExecuteReader())
				{
					var table = new DataTable();
					for (int i = 0; i < reader.FieldCount; i++)
						table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? null : reader.GetName(i), reader.GetFieldType(i) ?? typeof(object));
					var values = new object[reader.FieldCount];
					while (reader.Read())
					{
						for (int i = 0; i < values.Length; i++)
							values[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
						table.LoadDataRow(values, true);
					}
					return table;
				}
		}

		public object[] Modify(SqlStatement[] statements)
		{
			lock (Connection)
			{
				var results = new object[statements.Length];
				Open();
				// A single statement runs on its own, so VACUUM (refused inside a transaction) can be sent.
				using (IDbTransaction transaction = statements.Length > 1 ? Connection.BeginTransaction() : null)
				{
					for (int i = 0; i < statements.Length; i++)
						using (IDbCommand command = Command(statements[i].Sql, statements[i].Args, results, transaction))
						{
							try
							{
								results[i] = command.ExecuteNonQuery();
							}
							catch (Mono.Data.Sqlite.SqliteException e) when (e.ErrorCode == Mono.Data.Sqlite.SQLiteErrorCode.Constraint)
							{
								throw new ConstraintViolationException(statements[i].Sql, e);
							}
							if (statements[i].ReturnsIdentity)
							{
								command.CommandText = "SELECT last_insert_rowid()";
								command.Parameters.Clear();
								results[i] = command.ExecuteScalar();
							}
						}
					if (transaction != null)
						transaction.Commit();
				}
				return results;
			}
		}

		private void Open()
		{
			if (Connection.State != ConnectionState.Open)
				Connection.Open();
		}

		private IDbCommand Command(string sql, object[] args, object[] identities, IDbTransaction transaction)
		{
			Open();
			IDbCommand command = Connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = transaction;
			for (int i = 0; args != null && i < args.Length; i++)
			{
				IDbDataParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@p" + i;
				parameter.Value = args[i] is IdentityRef ? identities[((IdentityRef)args[i]).Statement] : args[i] ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}
	}

	/// <summary>SQL Server stand-in: makes connection strings; the server is not on these machines.</summary>
	public class MSSqlConnectionProvider
	{
		public const string XpoProviderTypeString = "MSSqlServer";

		public static string GetConnectionString(string server, string database)
		{
			return "XpoProvider=" + XpoProviderTypeString + ";data source=" + server + ";integrated security=SSPI;initial catalog=" + database;
		}
	}

	/// <summary>Microsoft Access stand-in: makes connection strings; the Jet engine is not on these machines.</summary>
	public class AccessConnectionProvider
	{
		public const string XpoProviderTypeString = "MSAccess";

		public static string GetConnectionString(string database)
		{
			return "XpoProvider=" + XpoProviderTypeString + ";Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database;
		}
	}

	/// <summary>SQL Server CE stand-in: makes connection strings; the engine is not on these machines.</summary>
	public class MSSqlCEConnectionProvider
	{
		public const string XpoProviderTypeString = "MSSqlServerCE";

		public static string GetConnectionString(string database, string password)
		{
			return "XpoProvider=" + XpoProviderTypeString + ";Data Source=" + database + ";Password=" + password;
		}
	}

	/// <summary>Hands every call on to another store and writes its SQL to a log; a MarshalByRefObject,
	/// so a server can publish its store over .NET Remoting.</summary>
	public class DataStoreLogger : MarshalByRefObject, IDataStore
	{
		private readonly IDataStore nested;
		private readonly TextWriter log;

		public DataStoreLogger(IDataStore nestedProvider, TextWriter logWriter)
		{
			nested = nestedProvider;
			log = logWriter;
		}

		public AutoCreateOption AutoCreateOption { get { return nested.AutoCreateOption; } }

		public DataTable Select(string sql, object[] args)
		{
			log.WriteLine(sql);
			return nested.Select(sql, args);
		}

		public object[] Modify(SqlStatement[] statements)
		{
			foreach (SqlStatement statement in statements)
				log.WriteLine(statement.Sql);
			return nested.Modify(statements);
		}
	}
}

namespace DevExpress.Xpo.DB.Exceptions
{
	/// <summary>A table or column the classes need is missing and the store may not create it.</summary>
	public class SchemaCorrectionNeededException : Exception
	{
		public SchemaCorrectionNeededException(string message) : base(message) { }
	}

	/// <summary>A statement broke a constraint of the store, such as a unique index.</summary>
	public class ConstraintViolationException : Exception
	{
		public ConstraintViolationException(string sql, Exception innerException) : base(innerException.Message + " (" + sql + ")", innerException) { }
	}
}

namespace DevExpress.Xpo
{
	public interface IDataLayer
	{
		/// <summary>The local store's connection (null for a store reached over Remoting).</summary>
		IDbConnection Connection { get; }
	}

	public class SimpleDataLayer : IDataLayer
	{
		private readonly HashSet<string> ensured = new HashSet<string>();

		public SimpleDataLayer(IDataStore provider)
		{
			DataStore = provider;
		}

		public IDataStore DataStore { get; private set; }

		public IDbConnection Connection
		{
			get { return DataStore is SQLiteConnectionProvider ? ((SQLiteConnectionProvider)DataStore).Connection : null; }
		}

		/// <summary>Creates the class's tables, or adds its missing columns, once per data layer.</summary>
		internal void EnsureSchema(XPClassInfo info)
		{
			lock (ensured)
				if (!info.IsPersistent || ensured.Contains(info.ClassType.FullName))
					return;
			XPMemberInfo key = info.KeyProperty;
			if (key == null)
				throw new InvalidOperationException(info + " has no key member");
			for (int i = 0; i < info.Tables.Count; i++)
			{
				string table = info.Tables[i];
				var columns = new List<string[]> { new[] { key.MappingField, key.StorageType == typeof(Guid) ? "UNIQUEIDENTIFIER PRIMARY KEY" : key.StorageType == typeof(string) ? "NVARCHAR PRIMARY KEY" : "INTEGER PRIMARY KEY" + (i == 0 && key.IsAutoGenerated ? " AUTOINCREMENT" : "") } };
				if (i == 0)
				{
					columns.Add(new[] { "ObjectType", "NVARCHAR" });
					columns.Add(new[] { "GCRecord", "INT" });
				}
				var members = info.PersistentProperties.Where(m => m.Table == table && !m.IsKey).ToList();
				columns.AddRange(members.Select(m => new[] { m.MappingField, SqlType(m.StorageType) }));
				EnsureTable(table, columns);
				foreach (XPMemberInfo m in members.Where(m => m.Indexed != null))
					DataStore.Modify(new[] { new SqlStatement(string.Format("CREATE {0}INDEX IF NOT EXISTS [i{1}_{2}] ON [{1}] ([{2}])", m.Indexed.Unique ? "UNIQUE " : "", table, m.MappingField), null) });
			}
			lock (ensured)
				ensured.Add(info.ClassType.FullName);
		}

		/// <summary>The intermediate table of a many-to-many association: one column per side.</summary>
		internal void EnsureLinkTable(string table, XPMemberInfo a, XPMemberInfo b)
		{
			lock (ensured)
				if (ensured.Contains(table))
					return;
			EnsureTable(table, new List<string[]> {
				new[] { a.Name, SqlType(a.Owner.KeyProperty.StorageType) },
				new[] { b.Name, SqlType(b.Owner.KeyProperty.StorageType) } });
			lock (ensured)
				ensured.Add(table);
		}

		private void EnsureTable(string table, List<string[]> columns)
		{
			var existing = new HashSet<string>(DataStore.Select("PRAGMA table_info([" + table + "])", null).Rows.Cast<DataRow>().Select(r => (string)r["name"]), StringComparer.OrdinalIgnoreCase);
			var missing = existing.Count == 0
				? new List<string> { string.Format("CREATE TABLE [{0}] ({1})", table, string.Join(", ", columns.Select(c => "[" + c[0] + "] " + c[1]))) }
				: columns.Where(c => !existing.Contains(c[0])).Select(c => string.Format("ALTER TABLE [{0}] ADD COLUMN [{1}] {2}", table, c[0], c[1])).ToList();
			if (missing.Count == 0)
				return;
			if (DataStore.AutoCreateOption == AutoCreateOption.None || DataStore.AutoCreateOption == AutoCreateOption.SchemaAlreadyExists)
				throw new SchemaCorrectionNeededException(missing[0]);
			DataStore.Modify(missing.Select(s => new SqlStatement(s, null)).ToArray());
		}

		private static string SqlType(Type type)
		{
			if (type.IsEnum)
				type = Enum.GetUnderlyingType(type);
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.String: return "NVARCHAR";
				case TypeCode.Boolean: return "BIT";
				case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: return "INT";
				case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: return "BIGINT";
				case TypeCode.Single: case TypeCode.Double: return "DOUBLE";
				case TypeCode.Decimal: return "MONEY";
				case TypeCode.DateTime: return "DATETIME";
			}
			return type == typeof(Guid) ? "UNIQUEIDENTIFIER" : type == typeof(byte[]) ? "BLOB" : "INTEGER";
		}
	}

	public static class XpoDefault
	{
		public static IDataLayer DataLayer { get; set; }
		public static Session Session { get; set; }

		public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption)
		{
			return new SimpleDataLayer(GetConnectionProvider(connectionString, autoCreateOption));
		}

		/// <summary>The store named by the connection string's XpoProvider; only SQLite is served here.</summary>
		public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			object provider;
			builder.TryGetValue("XpoProvider", out provider);
			if (!SQLiteConnectionProvider.XpoProviderTypeString.Equals(provider as string, StringComparison.OrdinalIgnoreCase))
				throw new NotSupportedException("The database provider '" + (provider ?? "MSSqlServer") + "' is a stand-in: only SQLite databases can be opened on this machine.");
			builder.Remove("XpoProvider");
			var file = (string)builder["Data Source"];
			if (!File.Exists(file) && autoCreateOption != AutoCreateOption.DatabaseAndSchema)
				throw new FileNotFoundException("The database does not exist", file);
			return new SQLiteConnectionProvider(new Mono.Data.Sqlite.SqliteConnection(builder.ConnectionString), autoCreateOption);
		}
	}
}
