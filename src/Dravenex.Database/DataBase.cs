/*
 * Wraps one named OLE DB connection string and builds from it, on first use, the connection, the
 * provider's Info, the table list, the field types and the catalogue. Setting ConnectionString
 * drops all of these, so each is rebuilt from the new string. The sqlExecute, sqlSelect and
 * sqlExecuteScalar helpers open a closed connection and close it again only if they opened it, so
 * a caller that opened it keeps it open across calls. Their errors are caught and left in
 * LastError rather than thrown.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Xml;
using Dravenex.Util;

namespace Dravenex.Database
{
	/// <summary>
	/// A named OLE DB database
	/// </summary>
	public class DataBase
	{
		private string name;
		private string connectionString;
		private string lastError;
		private string openTag,closeTag;
		private string catalogue;
		/// <summary>
		/// Kept apart from catalogue because null is a valid catalogue meaning none, so null cannot
		/// also mean not yet read.
		/// </summary>
		private bool catalogueRead;
		private int affectedRows;
		private OleDbConnection connection;
		private Info info;
		private TableCollection tables;
		private FieldTypeCollection fieldTypes;

		public string Name
		{
			get {return (this.name);}
			set {this.name=value;}
		}
		/// <summary>
		/// Gets or sets the connection string; setting it drops what was built from the old one
		/// </summary>
		public string ConnectionString
		{
			get {return (this.connectionString);}
			set
			{
				this.connectionString=value;
				// Clearing these caches makes each property rebuild from the new string on next
				// access; catalogueRead is reset so the catalogue is asked for again.
				this.connection=null;
				this.info=null;
				this.tables=null;
				this.fieldTypes=null;
				this.catalogueRead=false;
			}
		}
		public string LastError
		{
			get {return (this.lastError);}
			set {this.lastError=value;}
		}
		public int AffectedRows
		{
			get {return (this.affectedRows);}
		}
		/// <summary>
		/// Gets the information class of the connection string's provider
		/// </summary>
		public Info Info
		{
			get
			{
				if (this.info==null)
				{
					DbConnectionStringBuilder	builder=new DbConnectionStringBuilder();
					object						value;
					builder.ConnectionString=this.connectionString;
					// The builder finds keys regardless of case, and both values are upper-cased
					// so the tests below ignore case; a missing key gives an empty string.
					string	provider=builder.TryGetValue("Provider",out value)?value.ToString().ToUpper():"";
					string	properties=builder.TryGetValue("Extended Properties",out value)?value.ToString().ToUpper():"";
					if (provider.StartsWith("SQLOLEDB") || provider.StartsWith("SQLNCLI"))
						this.info=new SqlServerInfo();
					else if (provider.StartsWith("MICROSOFT.JET") || provider.StartsWith("MICROSOFT.ACE"))
					{
						// For example, Provider=Microsoft.ACE.OLEDB.12.0 with no Extended
						// Properties gives AccessInfo, while Extended Properties naming neither
						// Excel nor dBASE gives JetInfo; Excel is tested before dBASE.
						if (properties.IndexOf("EXCEL")!=-1)
							this.info=new ExcelInfo();
						else if (properties.IndexOf("DBASE")!=-1)
							this.info=new DBInfo();
						else if (properties!="")
							this.info=new JetInfo();
						else
							this.info=new AccessInfo();
					}
					else
						this.info=new OleDbInfo();
					this.info.Database=this;
				}
				return (this.info);
			}
		}
		public OleDbConnection Connection
		{
			get
			{
				if (this.connection==null)	this.connection=new OleDbConnection(this.connectionString);
				return (this.connection);
			}
		}
		public string OpenTag
		{
			// A tag set here overrides the provider's; setting it back to null restores the Info's
			// tag.
			get {return (this.openTag!=null?this.openTag:this.Info.OpenTag);}
			set {this.openTag=value;}
		}
		public string CloseTag
		{
			get {return (this.closeTag!=null?this.closeTag:this.Info.CloseTag);}
			set {this.closeTag=value;}
		}
		public string OpenQuote
		{
			get {return (this.Info.OpenQuote);}
		}
		public string CloseQuote
		{
			get {return (this.Info.CloseQuote);}
		}
		public bool ReadOnly
		{
			get {return (this.Info.ReadOnly);}
		}
		public bool ReadWriteOnly
		{
			get {return (this.Info.ReadWriteOnly);}
		}
		public HashTable CompatibleTypes
		{
			get {return (this.Info.CompatibleTypes);}
		}
		/// <summary>
		/// Gets the types of the database, falling back to its compatible types
		/// </summary>
		public FieldTypeCollection FieldTypes
		{
			get
			{
				if (this.fieldTypes==null)
				{
					this.fieldTypes=new FieldTypeCollection(this);
					foreach (FieldType ft in this.Info.Types)
						this.fieldTypes.Add(ft);
				}
				return (this.fieldTypes);
			}
		}
		/// <summary>
		/// Gets the catalogue that restricts the schema queries (null for none)
		/// </summary>
		public string Catalogue
		{
			get
			{
				if (!this.catalogueRead)
				{
					// Info.GetCatalogue is called once per connection string, even when it returns
					// null.
					this.catalogue=this.Info.GetCatalogue();
					this.catalogueRead=true;
				}
				return (this.catalogue);
			}
		}
		/// <summary>
		/// Gets or sets the schema that restricts the schema queries (null for none)
		/// </summary>
		public object Schema
		{
			get {return (this.Info.Schema);}
			set {this.Info.Schema=value;}
		}
		/// <summary>
		/// Gets the tables and views of the database
		/// </summary>
		public TableCollection Tables
		{
			get
			{
				if (this.tables==null)
				{
					this.tables=new TableCollection(this);
					// These tables and views already exist, so they are listed with AddNoAlter
					// instead of being created again.
					foreach (Table table in this.Info.GetTables(TableType.Table,TableType.View))
						this.tables.AddNoAlter(table);
				}
				return (this.tables);
			}
		}
		public string[] TableNames
		{
			get {return (this.Info.GetTableNames());}
		}

		public DataBase()
		{
		}
		/// <summary>
		/// Opens the connection
		/// </summary>
		/// <returns>true when this call opened it</returns>
		public bool Open()
		{
			// Returns false when already open, so a helper that closes only on true leaves a
			// caller's connection open. False is also returned on failure, with LastError set.
			if (this.IsOpened())	return (false);
			try
			{
				this.Connection.Open();
				return (true);
			}
			catch (Exception e)
			{
				this.lastError=e.Message;
				return (false);
			}
		}
		public void Close()
		{
			if (this.connection!=null)	this.connection.Close();
		}
		public bool IsOpened()
		{
			return (this.connection!=null && this.connection.State==ConnectionState.Open);
		}
		public bool IsClosed()
		{
			return (!this.IsOpened());
		}
		/// <summary>
		/// Statements run in autocommit mode: nothing is pending
		/// </summary>
		public void Commit()
		{
		}
		public bool sqlExecute(string sql)
		{
			bool	toClose=this.Open();
			// Zeroed first so a failed statement reports 0 affected rows.
			this.affectedRows=0;
			try
			{
				this.affectedRows=new OleDbCommand(sql,this.Connection).ExecuteNonQuery();
				return (true);
			}
			catch (Exception e)
			{
				this.lastError=e.Message;
				return (false);
			}
			finally
			{
				// Closes only when Open returned true here, restoring the state the caller had.
				if (toClose)	this.Close();
			}
		}
		public OleDbDataReader sqlSelect(string sql,CommandBehavior behavior)
		{
			return (this.sqlSelect(new OleDbCommand(sql,this.Connection),behavior));
		}
		public OleDbDataReader sqlSelect(string sql,string[] values)
		{
			OleDbCommand	command=new OleDbCommand(sql,this.Connection);
			foreach (string value in values)
				command.Parameters.AddWithValue("?",value);
			return (this.sqlSelect(command,CommandBehavior.Default));
		}
		private OleDbDataReader sqlSelect(OleDbCommand command,CommandBehavior behavior)
		{
			bool	toClose=this.Open();
			try
			{
				// When this call opened the connection, CloseConnection ties it to the reader, so
				// closing the reader also closes the connection; on failure it is closed here and
				// null returned.
				return (command.ExecuteReader(toClose?behavior|CommandBehavior.CloseConnection:behavior));
			}
			catch (Exception e)
			{
				this.lastError=e.Message;
				if (toClose)	this.Close();
				return (null);
			}
		}
		public object sqlExecuteScalar(string sql)
		{
			bool	toClose=this.Open();
			try
			{
				// Null comes back both on failure, with LastError set, and from ExecuteScalar
				// itself when the query yields no row.
				return (new OleDbCommand(sql,this.Connection).ExecuteScalar());
			}
			catch (Exception e)
			{
				this.lastError=e.Message;
				return (null);
			}
			finally
			{
				if (toClose)	this.Close();
			}
		}
		/// <summary>
		/// Reads the database from its element of database.xdb
		/// </summary>
		public void Read(XmlElement element)
		{
			this.Name=element.GetAttribute("name");
			// Goes through the property rather than the field so caches built from an earlier
			// string are dropped.
			this.ConnectionString=element.GetAttribute("connectionString");
		}
		/// <summary>
		/// Writes the database into its element of database.xdb
		/// </summary>
		public void Write(XmlNode node)
		{
			((XmlElement)node).SetAttribute("name",this.name);
			((XmlElement)node).SetAttribute("connectionString",this.connectionString);
		}
	}
}
