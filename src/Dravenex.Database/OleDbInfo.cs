/*
 * Reads database metadata from OLE DB schema rowsets and turns it into the library's type, field,
 * table and stored-procedure objects. All queries go through the DataBase assigned to Database.
 * Methods open the connection when it is closed and close it afterwards only if they opened it,
 * using either a local flag from db.Open() or the OpenTemp/CloseTemp pair that shares the
 * autoclose field. Provider types are read once into the types field, which CompatibleTypes and
 * the subclass overrides rely on. GetTables combines GetTableNames, GetTablesEx and GetFields.
 * Most failures are caught, their message goes to the database's LastError, and the caller gets
 * null or partial results.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.OleDb;
using ADODB;
using System.Runtime.InteropServices;
using Dravenex.Util;
namespace Dravenex.Database
{
	/// <summary>
	/// OleDb Information Class
	/// </summary>
	public class OleDbInfo:Info
	{
		internal object schema=null;
		internal DataBase db;
		/// <summary>
		/// Cache behind the Types getter, where null means not loaded yet; the JetInfo and DBInfo
		/// getters fill or edit the same field.
		/// </summary>
		internal FieldTypeCollection types=null;
		/// <summary>
		/// Filled from the connection string whenever Database is set.
		/// </summary>
		internal string owner=null;
		/// <summary>
		/// True only while a connection opened by OpenTemp is waiting for the matching CloseTemp.
		/// </summary>
		internal bool autoclose;

		/// <summary>
		/// Gets or sets the database schema
		/// </summary>
		public object Schema
		{
			get {return this.schema;}
			set {this.schema=value;}
		}
		/// <summary>
		/// Gets or sets the database owner
		/// </summary>
		public string Owner
		{
			get {return (owner);}
			set {owner=value;}
		}
		/// <summary>
		/// Gets the table open tag (default = [")
		/// </summary>
		public virtual string OpenTableTag
		{
			get{return("[");}
		}
		/// <summary>
		/// Gets the close table tag (default = ])
		/// </summary>
		public virtual string CloseTableTag
		{
			get{return("]");}
		}
		/// <summary>
		/// Gets the open tag (default = [")
		/// </summary>
		public virtual string OpenTag
		{
			get{return("[");}
		}
		/// <summary>
		/// Gets the close tag (default = ])
		/// </summary>
		public virtual string CloseTag
		{
			get{return("]");}
		}
		/// <summary>
		/// Gets the quote open tag (default = ')
		/// </summary>
		public virtual string OpenQuote
		{
			get{return("'");}
		}
		/// <summary>
		/// Gets the quote close tag (default = ')
		/// </summary>
		public virtual string CloseQuote
		{
			get{return("'");}
		}
		/// <summary>
		/// Gets the read only flag
		/// </summary>
		public virtual bool ReadOnly
		{
			get {return(false);}
		}
		/// <summary>
		/// Gets the read write only flag
		/// </summary>
		public virtual bool ReadWriteOnly
		{
			get {return(false);}
		}
		/// <summary>
		/// Determines if database support key field
		/// </summary>
		public virtual bool SupportKey
		{
			get {return(true);}
		}
		/// <summary>
		/// Determines if database supports unique field
		/// </summary>
		public virtual bool SupportUnique
		{
			get {return(true);}
		}
		/// <summary>
		/// Determines if database support null value
		/// </summary>
		public virtual bool SupportNull
		{
			get {return(true);}
		}
		/// <summary>
		/// Determines if database support table renaming
		/// </summary>
		public virtual bool SupportTableRenaming
		{
			get {return(false);}
		}
		/// <summary>
		/// Retrieves comparison operators available
		/// </summary>
		public virtual string[] Operators
		{
			get
			{
				return(new string[]{"=","<>","<",">","<=",">=",
									"Is","Is Not",
									"In","Between","Like",
									"Not In","Not Between","Not Like"});
			}
		}
		/// <summary>
		/// Retrieves compatible types (if a type doesn't exist in the database)
		/// </summary>
		public virtual HashTable	CompatibleTypes
		{
			get
			{
				// Built fresh on each read, looking targets up through the virtual Types so an
				// override's list decides what each name maps to.
				HashTable	ht=new HashTable();
				ht["VARCHAR2"]=this.Types["VARCHAR"];
				ht["CHAR"]=this.Types["VARCHAR"];
				ht["BIT"]=this.Types["BOOLEAN"];
				ht["NUMBER"]=this.Types["DECIMAL"];
				ht["DATE"]=this.Types["DATETIME"];
				ht["LONGVARCHAR"]=this.Types["MEMO"];
				ht["DECIMAL"]=this.Types["DOUBLE"];

				return (ht);
			}
		}
		/// <summary>
		/// Gets or Sets the database
		/// </summary>
		public DataBase Database
		{
			get
			{
				return (db);
			}
			set
			{
				this.db=value;

				//Get username
				string USERID="USER ID=";
				// Takes the text after "USER ID=" up to the next semicolon in the upper-cased
				// connection string: "Provider=X;User ID=sa;Password=y" gives "SA". The match is
				// literal, so "User Id =" with a space before the equals sign is not found and
				// owner stays empty.
				owner=string.Empty;
				if (value.ConnectionString!=null && value.ConnectionString.ToUpper().IndexOf(USERID)!=-1)
				{
					owner=value.ConnectionString.ToUpper();
					owner=owner.Remove(0,owner.IndexOf(USERID)+USERID.Length);
					int end=owner.IndexOf(';');
					if (end!=-1)	owner=owner.Substring(0,end);
				}
			}
		}
		/// <summary>
		/// Gets the list of types supported
		/// </summary>
		public virtual FieldTypeCollection Types
		{
			get
			{
				bool	toClose=false;

				// types is assigned before the query runs, so after an error the partly filled or
				// empty collection stays cached and is not loaded again.
				if (types==null)
				{
					if (!this.db.IsOpened())
					{
						toClose=this.db.Open();
					}
					types=new FieldTypeCollection();
					try
					{
						OleDbConnection	cnx=this.db.Connection;
						DataTable		dt;
						FieldType			ft;
						// The restriction array leaves DATA_TYPE open and sets BEST_MATCH to true,
						// giving one row per best-matching provider type.
						dt=cnx.GetOleDbSchemaTable(OleDbSchemaGuid.Provider_Types,new object[]{null,true});
						if (dt!=null)
						{
							foreach (DataRow dr in dt.Rows)
							{
								ft=new FieldType();
								ft.Name=dr[0].ToString().ToUpper();
								// Display text is the name with only its first letter upper-case:
								// "VARCHAR" gives "Varchar".
								ft.Text=ft.Name[0].ToString().ToUpper()+ft.Name.Substring(1).ToLower();
								ft.Prefix=dr[3].ToString();ft.Suffix=dr[4].ToString();
								// The parameter count is the number of comma-separated entries in
								// CREATE_PARAMS: "precision,scale" gives 2, and a null gives 0.
								ft.Parameters=(dr[5] is DBNull)?0:dr[5].ToString().Split(',').Length;
								// COLUMN_SIZE supplies both the precision and the maximum; the
								// minimum is fixed at 0.
								ft.Precision=(long)dr[2];
								ft.Min=0;ft.Max=(long)dr[2];
								ft.IsNullable=(bool)dr[6];
								try
								{
									// A null AUTO_UNIQUE_VALUE makes the cast throw, so the type
									// is treated as unable to auto-increment.
									ft.CanAutoIncrement=(bool)dr[11];
								}
								catch
								{
									ft.CanAutoIncrement=false;
								}
								ft.FixedSize=(bool)dr[20];
								types.Add(ft);
							}
						}
					}
					catch (Exception ex)
					{
						this.db.LastError=ex.Message;
					}
					finally
					{
						if (toClose)
						{
							this.db.Close();
						}
					}
				}
				return (types);
			}
		}
		/// <summary>
		/// Gets the fields of specified table
		/// </summary>
		/// <param name="tableName">Table Name</param>
		/// <returns>Fields collection</returns>
		public virtual FieldCollection	GetFields(string tableName)
		{
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			// Any early return or caught error hands back this collection, so callers get whatever
			// fields were built, possibly none.
			FieldCollection				fields=new FieldCollection(null);
			DataTable					columns,schema,types;
			OleDbDataReader				odr;
			Field						field;
			try
			{
				// COLUMNS rows restricted to the database's catalogue, schema and this table
				// supply nullability, size, precision, scale, description and data type.
				columns=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,new object[]{this.db.Catalogue,this.db.Schema,tableName});
				schema=null;
				types=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Provider_Types,new object[]{null,true});
				string	closeTag=this.db.CloseTag;
				// Closing tags inside the name are doubled so the bracketed name stays intact:
				// "a]b" with "]" becomes "a]]b".
				string	quotedName=(tableName!=null && !string.IsNullOrEmpty(closeTag))?tableName.Replace(closeTag,closeTag+closeTag):tableName;
				// A KeyInfo select of the whole table is used only for its schema table, which
				// carries the key, unique, auto-increment and read-only flags that COLUMNS does
				// not.
				odr=this.db.sqlSelect("SELECT * FROM "+this.db.OpenTag+quotedName+this.db.CloseTag,System.Data.CommandBehavior.KeyInfo);
				// An unreadable table yields the empty collection, after the finally block closes
				// any connection opened here.
				if (odr==null)	return (fields);
				schema=odr.GetSchemaTable();
				odr.Close();
				if (columns!=null)
				{
					try
					{
						//Search key
						foreach (DataRow dr in schema.Rows)
						{
							// First pass, in result-set column order: name from column 0, IsKey
							// from column 12, IsAutoIncrement from 13, IsUnique from 11 and
							// IsReadOnly from 9. A null in the optional flags makes the cast
							// throw, and the flag falls back to false.
							field=new Field();
							field.Name=(string)dr[0];
							field.Key=(bool)dr[12];
							try
							{
								field.AutoIncrement=(bool)dr[13];
							}
							catch
							{
								field.AutoIncrement=false;
							}
							try
							{
								// A key column is always counted as unique.
								field.Unique=(bool)dr[11] || field.Key;
							}
							catch
							{
								field.Unique=false;
							}
							try
							{
								field.ReadOnly=(bool)dr[9];		
							}
							catch
							{
								field.ReadOnly=false;
							}
							fields.AddNoAlter(field);
						}

						foreach (DataRow dr in columns.Rows)
						{
							// Second pass: each COLUMNS row is matched by COLUMN_NAME to a field
							// from the first pass, and any exception here ends the loop with the
							// message in LastError.
							field=fields[(string)dr[3]];
							field.AllowNull=(bool)dr[10];
							if (!(dr[13] is DBNull))
							{
								field.Precision=(long)dr[13];
							}
							// NUMERIC_PRECISION, when present, replaces the character length just
							// taken from CHARACTER_MAXIMUM_LENGTH.
							if (!(dr[15] is DBNull))
							{
								field.Precision=(int)dr[15];
							}
							if (!(dr[16] is DBNull))
							{
								field.Scale=(short)dr[16];
							}
							if (!(dr[27] is DBNull))
							{
								field.Description=(string)dr[27];
							}

							foreach (DataRow dr2 in types.Rows)
							{
								// The type name comes from the first provider type whose DATA_TYPE
								// equals the column's.
								if ((int)dr2[1]==(int)dr[11])
								{
									field.TypeName=dr2[0].ToString().ToUpper();
									// A VARCHAR with no length or precision is reported as MEMO.
									if (field.Precision==0 && field.TypeName=="VARCHAR")
									{
										field.TypeName="MEMO";
									}
									break;
								}
							}
						}
					}
					catch (Exception exp)
					{
						this.db.LastError=exp.Message;
						return (fields);
					}
				}
			}
			catch (Exception exp)
			{
				this.db.LastError=exp.Message;
				return (fields);
			}
			finally
			{
				if (toClose)
				{
					db.Close();
				}
			}
			return (fields);
		}
		/// <summary>
		/// Gets the list of tables in the database
		/// </summary>
		/// <returns>Table collection</returns>
		public virtual TableCollection GetTables(params TableType[] types)
		{
			// For each requested type, in order, loads the names and then each table's fields,
			// giving every field a back-reference to its new Table. If GetFields returns null, the
			// whole result is null and any connection opened here is left open.
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			TableCollection	tables=new TableCollection(db);
			string[]		names;
			FieldCollection	fields;
			Table			table;
			foreach (TableType type in types)
			{
				names=GetTableNames(new TableType[]{type});
				foreach (string name in names)
				{
					fields=GetFields(name);
					if (fields==null)	return (null);
					table=new Table(this.db,name,type);
					foreach (Field f in fields)
					{
						f.Table=table;
						table.Fields.AddNoAlter(f);
					}
					tables.AddNoAlter(table);
				}
			}
			if (toClose)
			{
				db.Close();
			}
			return (tables);
		}
		/// <summary>
		/// Gets the specified Table
		/// </summary>
		/// <param name="name">Table name</param>
		/// <returns>Table</returns>
		public virtual Table GetTable(string name)
		{
			Table			table;
			bool			toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			// Unlike GetTables this does not check for a null collection.
			FieldCollection	fields=GetFields(name);
			table=new Table(this.db,name);
			foreach (Field f in fields)
			{
				f.Table=table;
				table.Fields.AddNoAlter(f);
			}
			if (toClose)
			{
				db.Close();
			}
			return (table);
		}
		/// <summary>
		/// Gets the list of tables in the database
		/// </summary>
		/// <returns>Table names</returns>
		public virtual string[] GetTableNames()
		{
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			DataTable		dt=null;
			try
			{
				// Asks only for rows whose TABLE_TYPE is TABLE; a failed query leaves dt null, so
				// the method returns null rather than an empty array.
				dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"TABLE"});
			}
			catch (Exception exp)
			{
				this.db.LastError=exp.Message;
			}
			finally
			{
				if (toClose)
				{
					this.db.Close();
				}
			}
			string[]		names=null;
			if (dt!=null)	names=this.getNames(dt);
			return (names);
		}
		/// <summary>
		/// Gets the list of tables in the database
		/// </summary>
		/// <returns>Table names</returns>
		public virtual string[] GetTableNames(params TableType[] types)
		{
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			ArrayList		als=new ArrayList();
			DataTable		dt;
			foreach (TableType type in types)
			{
				// Names from each type are appended in the order the types are given; types whose
				// query returns null are skipped, so the result may be empty but is never null.
				dt=this.GetTablesEx(type);
				if (dt!=null)
				{
					als.AddRange(this.getNames(dt));
				}
			}
			if (toClose)
			{
				db.Close();
			}
			string[]		names=new string[als.Count];
			for (int i=0;i<als.Count;i++)
			{
				names[i]=als[i].ToString();
			}
			return (names);
		}
		/// <summary>
		/// Gets the schema information of the specified table type
		/// </summary>
		/// <returns>Schema table</returns>
		public virtual DataTable GetTablesEx(TableType type)
		{
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			DataTable		dt=null;
			try
			{
				// Each TableType maps to the TABLE_TYPE string the provider uses in the TABLES
				// rowset; Procedure reads the PROCEDURES rowset instead, whose name is also in
				// column 2, so getNames works for both.
				switch (type)
				{
					case (TableType.Alias):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"ALIAS"});
						break;
					case (TableType.GlobalTemporary):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"TEMPORARY"});
						break;
					case (TableType.Link):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"LINK"});
						break;
					case (TableType.LocalTemporary):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"LOCAL TEMPORARY"});
						break;
					case (TableType.Synonym):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"SYNONYM"});
						break;
					case (TableType.SystemTable):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"SYSTEM TABLE"});
						break;
					case (TableType.SystemView):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"SYSTEM VIEW"});
						break;
					case (TableType.Table):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"TABLE"});
						break;
					case (TableType.View):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,null,"VIEW"});
						break;
					case (TableType.Procedure):
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures,new object[]{this.db.Catalogue,this.db.Schema,null,null});
						break;
					default:
						// Unknown types give an empty table with no columns, which getNames turns
						// into an empty array; an exception instead leaves dt null.
						dt=new DataTable();
						break;
				}
			}
			catch (Exception exp)
			{
				this.db.LastError=exp.Message;
			}	
			finally
			{
				if (toClose)
				{
					this.db.Close();
				}
			}
			return (dt);
		}
		/// <summary>
		/// Gets the list of stored procedures in the database
		/// </summary>
		/// <returns>Stored procedure collection</returns>
		public virtual StoredProcedureCollection GetStoredProcedures(bool system)
		{
			// Opens only if closed; the CloseTemp calls below close only in that case.
			this.OpenTemp();
			StoredProcedureCollection		spc=new StoredProcedureCollection(this.db);
			string							name="";
			DataTable						dt=null;
			object[]						restrict;
			restrict=new object[]{this.db.Catalogue,this.db.Schema,null,null};
			try
			{
				//PROCEDURE_CATALOG,PROCEDURE_SCHEMA,PROCEDURE_NAME,PROCEDURE_TYPE
				dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures,restrict);
				for (int n=0;n<dt.Rows.Count;n++)
				{
					name=dt.Rows[n][2].ToString();
					// Names starting with "dt_" are skipped unless system is true.
					if (system || (!system && !name.StartsWith("dt_")))
					{
						StoredProcedure	sp=new StoredProcedure(this.db);
						// Text after a semicolon is dropped: "MyProc;1" becomes "MyProc".
						sp.Name=name.Split(';')[0];
						// The enum value is PROCEDURE_TYPE minus one, so a provider value of 1
						// becomes enum value 0.
						sp.ProcedureType=(StoredProcedureType)(int.Parse(dt.Rows[n][3].ToString())-1);
						spc.Add(sp);
					}
				}	
			}
			catch (Exception exp)
			{
				this.db.LastError=exp.Message;
				this.CloseTemp();
				return (spc);
			}
			// Second pass reads each procedure's parameters from column 15, the type name;
			// "@RETURN_VALUE" sets the return type and every other row becomes a Variable in
			// rowset order.
			for (int i=0;i<spc.Count;i++)
			{
				StoredProcedure	sp=spc[i];
				//PROCEDURE_CATALOG,PROCEDURE_SCHEMA,PROCEDURE_NAME,PARAMETER_NAME
				try
				{
					dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedure_Parameters,new object[]{this.db.Catalogue,this.db.Schema,sp.Name,null});
					for (int n=0;n<dt.Rows.Count;n++)
					{
						string		sname=dt.Rows[n][3].ToString();
						if (sname=="@RETURN_VALUE")
						{
							sp.ReturnType=dt.Rows[n][15].ToString();
						}
						else
						{
							Variable	variable=new Variable(this.db);
							variable.Name=sname;
							variable.TypeName=dt.Rows[n][15].ToString();
							FieldType	ft=this.db.FieldTypes[variable.TypeName];
							// Uses the known type's display text, or else the type name with only
							// its first letter upper-case.
							variable.TypeText=(ft!=null)?ft.Text:variable.TypeName[0].ToString().ToUpper()+variable.TypeName.Substring(1).ToLower();
							sp.Variables.Add(variable);
						}
					}
				}
				catch
				{
					// A procedure whose parameters can't be read is dropped, and i is stepped back
					// so the item that moved into its slot is not skipped.
					spc.Remove(sp);
					i--;
				}
			}
			this.CloseTemp();
			return (spc);
		}
		/// <summary>
		/// Gets the catalogue name if any
		/// </summary>
		/// <returns>Catalogue Name</returns>
		public virtual string	GetCatalogue()
		{
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			object		o=null;
			DataTable	dt=null;
			try
			{
				//CATALOGUE,SCHEMA,NAME,TYPE
				dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{null,null,null,"TABLE"});
			}
			catch
			{
			}
			if (dt!=null && dt.Rows.Count>0)
			{
				// The catalogue comes from the first table row's TABLE_CATALOG, and DBNull becomes
				// null.
				o=dt.Rows[0][0];
				if (o.GetType()==typeof(DBNull))	o=null;
			}
			if (toClose)
			{
				db.Close();
			}
			return ((string)o);
		}
		/// <summary>
		/// Searchs if the ArrayList contains value
		/// </summary>
		/// <param name="al">ArrayList</param>
		/// <param name="oValue">Value to search</param>
		/// <returns></returns>
		public int FindString(ArrayList al,object oValue)
		{
			int		index=-1;
			int		n=0;
			int		nMax=al.Count;

			// Sorts the caller's list in place, so the returned index is a position in the sorted
			// order: for ["b","a"] and "b" the list becomes ["a","b"] and the result is 1.
			// Matching uses String.Compare, which is culture-sensitive and case-sensitive, and -1
			// means not found.
			al.Sort();
			while((n<nMax)&&(index==-1))
			{
				if (String.Compare(al[n].ToString(),oValue.ToString())==0)
				{
					index=n;
				}
				else
				{
					++n;
				}
			}
			return(index);
		}
		/// <summary>
		/// Gets schemas
		/// </summary>
		/// <returns></returns>
		public virtual ArrayList GetSchemas()
		{
			return(null);
		}
		/// <summary>
		/// Gets creation and modification dates from database
		/// </summary>
		/// <param name="table">Table object</param>
		public virtual void GetDatesAndDesc(Table table)
		{
			this.OpenTemp();
			DataTable		dt=null;
			try
			{
				// Errors are ignored; the table is then left unchanged.
				dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{this.db.Catalogue,this.db.Schema,table.Name,"TABLE"});
			}
			catch
			{
			}
			// Closing before the rows are read is fine because the DataTable is already filled and
			// disconnected.
			this.CloseTemp();
			if (dt!=null && dt.Rows.Count>0)
			{
				// Columns 5, 7 and 8 of the TABLES rowset are DESCRIPTION, DATE_CREATED and
				// DATE_MODIFIED; null values leave the table's existing values.
				if (!(dt.Rows[0][5] is DBNull))	table.Description=dt.Rows[0][5].ToString();
				if (!(dt.Rows[0][7] is DBNull))	table.Creation=Convert.ToDateTime(dt.Rows[0][7]);
				if (!(dt.Rows[0][8] is DBNull))	table.Modification=Convert.ToDateTime(dt.Rows[0][8]);
			}
		}
		public virtual void OpenTemp()
		{
			// Sets autoclose only when this call opened the connection, so CloseTemp leaves alone
			// a connection that was already open.
			if (this.db.IsClosed())
			{
				this.db.Open();
				this.autoclose=true;
			}
		}
		public virtual void CloseTemp()
		{
			if (this.autoclose)
			{
				this.db.Close();
				this.autoclose=false;
			}
		}
		/// <summary>
		/// Base version returns an empty string; SqlServerInfo builds an EXECUTE statement.
		/// </summary>
		public virtual string Format(StoredProcedure p)
		{
			return("");
		}
		public virtual object GetValue(object value,Type type)
		{
			if (value==null || value is DBNull)	return(null);
			return (Convert.ChangeType(value,type));
		}
		public virtual string CheckTableName(string name)
		{
			return name;
		}
		/// <summary>
		/// Reads column 2, which holds TABLE_NAME in the TABLES rowset and PROCEDURE_NAME in
		/// PROCEDURES; a null table gives null.
		/// </summary>
		internal string[]	getNames(DataTable dt)
		{
			string[]	names=null;
			if (dt!=null)
			{
				names=new string[dt.Rows.Count];
				for (int i=0;i<dt.Rows.Count;i++)
				{
					names[i]=dt.Rows[i][2].ToString();
				}
			}
			return (names);
		}
		internal string[]	getNames(OleDbDataReader rd)
		{
			// Reads the first column of every row as a string and closes the reader when it is
			// done.
			if (rd==null)	return (null);
			ArrayList		list=new ArrayList();
			while (rd.Read())
			{
				list.Add(rd.GetString(0));
			}
			rd.Close();
			string[]		names=new string[list.Count];
			for (int i=0;i<list.Count;i++)
			{
				names[i]=list[i].ToString();
			}
			return (names);
		}
	}
}
