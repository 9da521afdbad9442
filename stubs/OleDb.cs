// Stand-in for System.Data.OleDb: no OLE DB provider (Jet/ACE, SQL Server) exists off Windows, and Mono's
// copy throws on every call. The connection string's Data Source names a SQLite file that stands in for the
// database, whatever its Provider; the work is handed to SQLite through Mono.Data.Sqlite. The schema rowsets
// are OLE DB's, column by column, computed from the SQLite file itself.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbSchemaGuid
	{
		public static readonly Guid Tables=Guid.NewGuid();
		public static readonly Guid Columns=Guid.NewGuid();
		public static readonly Guid Provider_Types=Guid.NewGuid();
		public static readonly Guid Procedures=Guid.NewGuid();
		public static readonly Guid Procedure_Parameters=Guid.NewGuid();
		public static readonly Guid Schemata=Guid.NewGuid();
	}

	public class OleDbConnection
	{
		// The types offered: TYPE_NAME, DATA_TYPE, COLUMN_SIZE, LITERAL_PREFIX, LITERAL_SUFFIX, CREATE_PARAMS,
		// AUTO_UNIQUE_VALUE, IS_FIXEDLENGTH. Mono.Data.Sqlite reads each name back as its .NET type.
		private static readonly object[][] types=new object[][]{
			new object[]{"VARCHAR",130,255L,"'","'","max length",false,false},
			new object[]{"MEMO",130,1073741823L,"'","'",DBNull.Value,false,false},
			new object[]{"INTEGER",3,19L,"","",DBNull.Value,true,true},
			new object[]{"DOUBLE",5,15L,"","",DBNull.Value,false,true},
			new object[]{"DECIMAL",131,28L,"","","precision,scale",false,true},
			new object[]{"DATETIME",7,19L,"'","'",DBNull.Value,false,true},
			new object[]{"BIT",11,1L,"","",DBNull.Value,false,true},
			new object[]{"BLOB",128,1073741823L,"X'","'",DBNull.Value,false,false}};
		private string connectionString;
		internal SqliteConnection connection;

		public OleDbConnection(string connectionString)
		{
			this.ConnectionString=connectionString;
		}
		public string ConnectionString
		{
			get {return (this.connectionString);}
			set
			{
				DbConnectionStringBuilder	builder=new DbConnectionStringBuilder();
				object						source;
				builder.ConnectionString=value;
				this.connectionString=value;
				this.connection=new SqliteConnection("Data Source="+(builder.TryGetValue("Data Source",out source)?source:""));
			}
		}
		public ConnectionState State
		{
			get {return (this.connection.State);}
		}
		public void Open()
		{
			this.connection.Open();
		}
		public void Close()
		{
			this.connection.Close();
		}
		/// <summary>
		/// Gets an OLE DB schema rowset, its rows kept where each non-null restriction matches its column
		/// </summary>
		public DataTable GetOleDbSchemaTable(Guid schema,object[] restrictions)
		{
			if (schema==OleDbSchemaGuid.Provider_Types)	return (providerTypes());
			if (schema==OleDbSchemaGuid.Schemata)
			{
				DataTable	schemata=rowset("CATALOG_NAME,SCHEMA_NAME,SCHEMA_OWNER,DEFAULT_CHARACTER_SET_CATALOG,DEFAULT_CHARACTER_SET_SCHEMA,DEFAULT_CHARACTER_SET_NAME");
				foreach (object[] database in this.query("PRAGMA database_list"))
					schemata.Rows.Add(DBNull.Value,database[1]);
				return (schemata);
			}
			DataTable	dt;
			if (schema==OleDbSchemaGuid.Tables || schema==OleDbSchemaGuid.Columns)
			{
				dt=rowset("TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE,TABLE_GUID,DESCRIPTION,TABLE_PROPID,DATE_CREATED,DATE_MODIFIED");
				foreach (object[] table in this.query("SELECT name,type FROM sqlite_master WHERE type IN ('table','view') ORDER BY name"))
				{
					string	type=table[0].ToString().StartsWith("sqlite_")?"SYSTEM TABLE":table[1].ToString().ToUpper();
					dt.Rows.Add(DBNull.Value,"main",table[0],type);
				}
				if (schema==OleDbSchemaGuid.Columns)
				{
					restrict(dt,restrictions,3);
					dt=this.columns(dt);
				}
			}
			else if (schema==OleDbSchemaGuid.Procedures)
				dt=rowset("PROCEDURE_CATALOG,PROCEDURE_SCHEMA,PROCEDURE_NAME,PROCEDURE_TYPE,PROCEDURE_DEFINITION,DESCRIPTION,DATE_CREATED,DATE_MODIFIED");
			else if (schema==OleDbSchemaGuid.Procedure_Parameters)
				dt=rowset("PROCEDURE_CATALOG,PROCEDURE_SCHEMA,PROCEDURE_NAME,PARAMETER_NAME,ORDINAL_POSITION,PARAMETER_TYPE,PARAMETER_HASDEFAULT,PARAMETER_DEFAULT,IS_NULLABLE,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH,CHARACTER_OCTET_LENGTH,NUMERIC_PRECISION,NUMERIC_SCALE,DESCRIPTION,TYPE_NAME,LOCAL_TYPE_NAME");
			else
				throw new ArgumentException("Schema rowset not supported: "+schema);
			restrict(dt,restrictions,4);
			return (dt);
		}
		/// <summary>
		/// The Columns rowset of the tables listed in dt
		/// </summary>
		private DataTable columns(DataTable tables)
		{
			DataTable	dt=rowset("TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,COLUMN_NAME,COLUMN_GUID,COLUMN_PROPID,ORDINAL_POSITION,COLUMN_HASDEFAULT,COLUMN_DEFAULT,COLUMN_FLAGS,IS_NULLABLE,DATA_TYPE,TYPE_GUID,CHARACTER_MAXIMUM_LENGTH,CHARACTER_OCTET_LENGTH,NUMERIC_PRECISION,NUMERIC_SCALE,DATETIME_PRECISION,CHARACTER_SET_CATALOG,CHARACTER_SET_SCHEMA,CHARACTER_SET_NAME,COLLATION_CATALOG,COLLATION_SCHEMA,COLLATION_NAME,DOMAIN_CATALOG,DOMAIN_SCHEMA,DOMAIN_NAME,DESCRIPTION");
			foreach (DataRow table in tables.Rows)
			{
				foreach (object[] column in this.query("PRAGMA table_info("+quote(table[2])+")"))
				{
					// cid, name, type, notnull, dflt_value, pk; a declared type such as VARCHAR(50) or DECIMAL(10,2)
					Match		declared=Regex.Match(column[2].ToString(),@"^\s*([^(]*?)\s*(\(\s*(\d+)\s*(,\s*(\d+)\s*)?\))?\s*$");
					object[]	type=findType(declared.Groups[1].Value);
					DataRow		dr=dt.Rows.Add(DBNull.Value,"main",table[2],column[1],DBNull.Value,DBNull.Value,
						(long)column[0]+1,!(column[4] is DBNull),column[4],DBNull.Value,(long)column[3]==0 && (long)column[5]==0,type[1]);
					if (declared.Groups[3].Success && type[5].ToString()=="max length")
					{
						dr[13]=long.Parse(declared.Groups[3].Value);
						dr[14]=2*(long)dr[13];
					}
					else if (declared.Groups[3].Success)
					{
						dr[15]=int.Parse(declared.Groups[3].Value);
						dr[16]=declared.Groups[5].Success?short.Parse(declared.Groups[5].Value):(short)0;
					}
				}
			}
			return (dt);
		}
		/// <summary>
		/// The offered type of that name, else the one of SQLite's affinity for it
		/// </summary>
		private static object[] findType(string name)
		{
			name=name.ToUpper();
			foreach (object[] type in types)
				if (type[0].ToString()==name)	return (type);
			if (name.Contains("INT"))	return (types[2]);
			if (name.Contains("CHAR") || name.Contains("CLOB") || name.Contains("TEXT"))	return (types[0]);
			if (name=="" || name.Contains("BLOB"))	return (types[7]);
			if (name.Contains("REAL") || name.Contains("FLOA") || name.Contains("DOUB"))	return (types[3]);
			return (types[4]);
		}
		private static DataTable providerTypes()
		{
			DataTable	dt=rowset("TYPE_NAME,DATA_TYPE,COLUMN_SIZE,LITERAL_PREFIX,LITERAL_SUFFIX,CREATE_PARAMS,IS_NULLABLE,CASE_SENSITIVE,SEARCHABLE,UNSIGNED_ATTRIBUTE,FIXED_PREC_SCALE,AUTO_UNIQUE_VALUE,LOCAL_TYPE_NAME,MINIMUM_SCALE,MAXIMUM_SCALE,GUID,TYPELIB,VERSION,IS_LONG,BEST_MATCH,IS_FIXEDLENGTH");
			foreach (object[] type in types)
			{
				DataRow	dr=dt.Rows.Add(type[0],type[1],type[2],type[3],type[4],type[5],true);
				dr[11]=type[6];
				dr[12]=type[0];
				dr[18]=(long)type[2]>8000;
				dr[19]=true;
				dr[20]=type[7];
			}
			return (dt);
		}
		/// <summary>
		/// A rowset of those columns, each holding values of its own CLR type
		/// </summary>
		private static DataTable rowset(string columns)
		{
			DataTable	dt=new DataTable();
			foreach (string column in columns.Split(','))
				dt.Columns.Add(column,typeof(object));
			return (dt);
		}
		private static void restrict(DataTable dt,object[] restrictions,int count)
		{
			if (restrictions==null)	return;
			for (int r=0;r<restrictions.Length && r<count;r++)
				if (restrictions[r]!=null)
					for (int i=dt.Rows.Count-1;i>=0;i--)
						if (string.Compare(dt.Rows[i][r].ToString(),restrictions[r].ToString(),true)!=0)
							dt.Rows.RemoveAt(i);
		}
		/// <summary>
		/// Whether the column stands alone in one of the table's unique indexes, as a UNIQUE constraint or a key puts it
		/// </summary>
		internal bool isUnique(string table,string column)
		{
			foreach (object[] index in this.query("PRAGMA index_list("+quote(table)+")"))
			{
				System.Collections.Generic.List<object[]>	columns=this.query("PRAGMA index_info("+quote(index[1])+")");
				if ((long)index[2]==1 && columns.Count==1 && string.Compare(columns[0][2].ToString(),column,true)==0)	return (true);
			}
			return (false);
		}
		/// <summary>
		/// Adds the column as the providers do where SQLite refuses it: the table made again from its CREATE statement
		/// with the column appended, its rows kept
		/// </summary>
		/// <returns>False when there is no such table</returns>
		internal bool addColumn(string table,string column)
		{
			string	name=table.Trim('[',']','"'),quoted=quote(name),columns="";
			System.Collections.Generic.List<object[]>	create=this.query("SELECT sql FROM sqlite_master WHERE type='table' AND name='"+name.Replace("'","''")+"'");
			if (create.Count==0)	return (false);
			foreach (object[] info in this.query("PRAGMA table_info("+quoted+")"))
				columns+=(columns==""?"":",")+quote(info[1]);
			string	sql=create[0][0].ToString();
			using (SqliteTransaction transaction=this.connection.BeginTransaction())
			using (SqliteCommand command=new SqliteCommand("CREATE TEMP TABLE \"rebuilt\" AS SELECT * FROM "+quoted+";DROP TABLE "+quoted+";"
				+sql.Substring(0,sql.LastIndexOf(')'))+", "+column+");INSERT INTO "+quoted+" ("+columns+") SELECT * FROM temp.\"rebuilt\";DROP TABLE temp.\"rebuilt\"",this.connection))
			{
				command.ExecuteNonQuery();
				transaction.Commit();
			}
			return (true);
		}
		/// <summary>
		/// The name as a SQLite identifier in double quotes
		/// </summary>
		private static string quote(object name)
		{
			return ("\""+name.ToString().Replace("\"","\"\"")+"\"");
		}
		private System.Collections.Generic.List<object[]> query(string sql)
		{
			System.Collections.Generic.List<object[]>	rows=new System.Collections.Generic.List<object[]>();
			using (SqliteCommand command=new SqliteCommand(sql,this.connection))
			using (SqliteDataReader reader=command.ExecuteReader())
			{
				while (reader.Read())
				{
					object[]	row=new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
			}
			return (rows);
		}
	}

	public class OleDbCommand
	{
		private OleDbConnection connection;
		private SqliteCommand command;
		private OleDbParameterCollection parameters;

		public OleDbCommand(string sql,OleDbConnection connection)
		{
			this.connection=connection;
			this.command=new SqliteCommand(sql,connection.connection);
			this.parameters=new OleDbParameterCollection(this.command);
		}
		/// <summary>
		/// Gets the parameters, bound in order to the statement's ? marks
		/// </summary>
		public OleDbParameterCollection Parameters
		{
			get {return (this.parameters);}
		}
		/// <summary>
		/// Runs the statement; RENAME a TO b is carried out as SQLite's ALTER TABLE a RENAME TO b
		/// </summary>
		public int ExecuteNonQuery()
		{
			Match	rename=Regex.Match(this.command.CommandText,@"^\s*RENAME\s+(\[[^\]]*\]|""[^""]*""|\S+)\s+TO\s+(.+?)\s*$",RegexOptions.IgnoreCase|RegexOptions.Singleline);
			if (rename.Success)	this.command.CommandText="ALTER TABLE "+rename.Groups[1].Value+" RENAME TO "+rename.Groups[2].Value;
			try
			{
				return (this.command.ExecuteNonQuery());
			}
			catch (SqliteException)
			{
				// SQLite adds no UNIQUE or key column, nor a NOT NULL one to a table with rows
				Match	add=Regex.Match(this.command.CommandText,@"^\s*ALTER\s+TABLE\s+(\[[^\]]*\]|""[^""]*""|\S+)\s+ADD\s+(?:COLUMN\s+)?(.+?)\s*$",RegexOptions.IgnoreCase|RegexOptions.Singleline);
				if (!add.Success || !this.connection.addColumn(add.Groups[1].Value,add.Groups[2].Value))	throw;
				return (0);
			}
		}
		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return (new OleDbDataReader(this.command.ExecuteReader(behavior),this.connection));
		}
		public object ExecuteScalar()
		{
			OleDbDataReader	reader=this.ExecuteReader(CommandBehavior.Default);
			try
			{
				return (reader.Read()?reader.GetValue(0):null);
			}
			finally
			{
				reader.Close();
			}
		}
	}

	public class OleDbParameterCollection
	{
		private SqliteCommand command;

		internal OleDbParameterCollection(SqliteCommand command)
		{
			this.command=command;
		}
		public void AddWithValue(string name,object value)
		{
			SqliteParameter	parameter=this.command.CreateParameter();
			parameter.Value=value;
			this.command.Parameters.Add(parameter);
		}
	}

	public class OleDbDataReader
	{
		private static readonly string[] schemaColumns=new string[]{"ColumnName","ColumnOrdinal","ColumnSize",
			"NumericPrecision","NumericScale","DataType","ProviderType","IsLong","AllowDBNull","IsReadOnly",
			"IsRowVersion","IsUnique","IsKey","IsAutoIncrement","BaseSchemaName","BaseCatalogName","BaseTableName","BaseColumnName"};
		private SqliteDataReader reader;
		private OleDbConnection connection;

		internal OleDbDataReader(SqliteDataReader reader,OleDbConnection connection)
		{
			this.reader=reader;
			this.connection=connection;
		}
		public int FieldCount
		{
			get {return (this.reader.FieldCount);}
		}
		public bool Read()
		{
			return (this.reader.Read());
		}
		public void Close()
		{
			this.reader.Close();
		}
		public string GetName(int i)
		{
			return (this.reader.GetName(i));
		}
		public Type GetFieldType(int i)
		{
			return (this.reader.GetFieldType(i));
		}
		public string GetString(int i)
		{
			return (this.reader.GetString(i));
		}
		/// <summary>
		/// Gets the value; a date stored as text in the current culture comes back as a DateTime
		/// </summary>
		public object GetValue(int i)
		{
			try
			{
				return (this.reader.GetValue(i));
			}
			catch (FormatException)
			{
				return (DateTime.Parse(this.reader.GetString(i),CultureInfo.CurrentCulture));
			}
		}
		/// <summary>
		/// Gets the schema table in OLE DB's column order; a column alone in a unique index is unique, as the providers say
		/// </summary>
		public DataTable GetSchemaTable()
		{
			DataTable	source=this.reader.GetSchemaTable();
			DataTable	dt=new DataTable("SchemaTable");
			foreach (string column in schemaColumns)
				dt.Columns.Add(column,source.Columns.Contains(column)?source.Columns[column].DataType:typeof(object));
			foreach (DataRow row in source.Rows)
			{
				DataRow	dr=dt.NewRow();
				foreach (string column in schemaColumns)
					if (source.Columns.Contains(column))	dr[column]=row[column];
				if (!string.IsNullOrEmpty(row["BaseTableName"] as string))
					dr["IsUnique"]=this.connection.isUnique((string)row["BaseTableName"],(string)row["BaseColumnName"]);
				dt.Rows.Add(dr);
			}
			return (dt);
		}
	}

	public class OleDbDataAdapter
	{
		private OleDbConnection connection;
		private OleDbCommand command;

		public OleDbDataAdapter(string sql,OleDbConnection connection)
		{
			this.connection=connection;
			this.command=new OleDbCommand(sql,connection);
		}
		/// <summary>
		/// Fills the table of that name with the rows read, opening a closed connection for the time
		/// </summary>
		/// <returns>The number of rows</returns>
		public int Fill(DataSet dataSet,string srcTable)
		{
			bool			toClose=this.connection.State!=ConnectionState.Open;
			if (toClose)	this.connection.Open();
			OleDbDataReader	reader=this.command.ExecuteReader(toClose?CommandBehavior.CloseConnection:CommandBehavior.Default);
			try
			{
				DataTable	table=dataSet.Tables.Contains(srcTable)?dataSet.Tables[srcTable]:dataSet.Tables.Add(srcTable);
				object[]	values=new object[reader.FieldCount];
				int			count=0;
				for (int i=table.Columns.Count;i<reader.FieldCount;i++)
					table.Columns.Add(reader.GetName(i),reader.GetFieldType(i));
				while (reader.Read())
				{
					for (int i=0;i<values.Length;i++)
						values[i]=reader.GetValue(i);
					table.LoadDataRow(values,true);
					count++;
				}
				return (count);
			}
			finally
			{
				reader.Close();
			}
		}
	}
}
