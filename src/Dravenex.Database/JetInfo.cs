/*
 * Adapts the OLE DB metadata layer in OleDbInfo to particular providers by overriding its virtual
 * members. JetInfo edits the provider type list held in the inherited types cache, and the other
 * classes build on it: SqlServerInfo hides MEMO again, reads schemas and formats EXECUTE calls,
 * AccessInfo drops the Is and Is Not operators, DBInfo swaps in a fixed type list with
 * eight-character table names and no keys, unique fields or nulls, and ExcelInfo reports itself
 * read-only. Each of the five classes answers false to SupportTableRenaming.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using ADODB;
using System.Runtime.InteropServices;
using Dravenex.Util;
namespace Dravenex.Database
{
	/// <summary>
	/// JET information class
	/// </summary>
	public class JetInfo:OleDbInfo
	{
		/// <summary>
		/// Gets the list of types supported
		/// </summary>
		public override FieldTypeCollection Types
		{
			get
			{
				// The base getter assigns and fills the shared types field as a side effect, so
				// the discarded GetType call only forces it to run; the loop then edits those
				// cached entries in place, and later calls return the edited list without querying
				// again.
				if (types==null)
				{
					bool	test=false;
					base.Types.GetType();
					foreach (FieldType ft in types)
					{
						// Only the display text changes; the name stays BIT, so lookups by name
						// still find it.
						if (ft.Name=="BIT")	ft.Text="Boolean";
						if (ft.Name=="MEMO")	test=true;
					}
					// A provider list with no MEMO entry gets a variable-size one with a maximum
					// of 1e9, so code asking for MEMO finds a type.
					if (!test)
					{
						types.Add(new FieldType("MEMO","Memo",false,0,0,1,1e9,"'","'",0,true,"SQL_LONGVARCHAR"));
					}
				}
				return (types);
			}
		}
		/// <summary>
		/// Determines if database support table renaming
		/// </summary>
		public override bool SupportTableRenaming
		{
			get {return(false);}
		}
		public JetInfo()
		{
		}
	}
	/// <summary>
	/// Information about SqlServer
	/// </summary>
	public class SqlServerInfo:JetInfo
	{
		/// <summary>
		/// Schema requests read the Schemata schema rowset and every other type goes to the base
		/// query; the connection is opened only if closed and closed again only when this call
		/// opened it. A failed Schemata query leaves the message in LastError and null as the
		/// result.
		/// </summary>
		public override DataTable GetTablesEx(TableType type)
		{
			bool	toClose=false;

			if (!db.IsOpened())
			{
				toClose=db.Open();
			}
			DataTable		dt=null;
			switch (type)
			{
				case TableType.Schema:
					try
					{
						dt=this.db.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Schemata,null);
					}
					catch (Exception exp)
					{
						this.db.LastError=exp.Message;
					}
					break;
				default:
					dt=base.GetTablesEx(type);
					break;
			}
			if (dt!=null)	dt.Dispose();
			if (toClose)
			{
				this.db.Close();
			}
			return (dt);
		}
		/// <summary>
		/// Gets schemas
		/// </summary>
		/// <returns></returns>
		public override ArrayList GetSchemas()
		{
			ArrayList		al=new ArrayList();
			// Yields an empty list when the schema query returns nothing or fails, since a null
			// table is counted as zero rows.
			DataTable		dtSchemas=this.GetTablesEx(TableType.Schema);
			int				n=(dtSchemas!=null)?dtSchemas.Rows.Count:0;
			if (dtSchemas!=null && n>0)
			{
				for (int i=0;i<n;i++)
				{
					al.Add(dtSchemas.Rows[i]["SCHEMA_NAME"].ToString());
				}
			}
			if (dtSchemas!=null)	dtSchemas.Dispose();
			return(al);
		}
		/// <summary>
		/// Builds "EXECUTE name " followed by each variable wrapped in its type's literal prefix
		/// and suffix, separated by commas. For a VARCHAR variable whose prefix and suffix are '
		/// and whose value is O'Neil, the text is 'O''Neil'.
		/// </summary>
		public override string Format(StoredProcedure p)
		{
			string					sql="EXECUTE "+p.Name+" ";
			FieldTypeCollection		types=this.Types;
			foreach (Variable v in p.Variables)
			{
				// Type names are upper-cased to match the keys of the Types list.
				FieldType		ft=types[v.TypeName.ToUpper()];
				string			prefix="\"",suffix="\"",name,value;
				// If reading Prefix or Suffix throws, the double-quote defaults set above are
				// kept.
				try
				{
					prefix=ft.Prefix;
				}
				catch
				{
				}
				try
				{
					suffix=ft.Suffix;
				}
				catch
				{
				}
				name=v.Name;
				try
				{
					if (v.Alias.Length>0)
					{
						name=v.Alias;
					}
				}
				catch
				{
				}
				// A variable with an empty value, or one whose value can't be read, is written as
				// ?name? using its alias when it has one.
				value="?"+name+"?";
				try
				{
					if (v.Value.ToString().Length>0)
					{
						// Doubling the suffix inside the value keeps an embedded quote from ending
						// the literal early.
						value=string.IsNullOrEmpty(suffix)?v.Value.ToString():v.Value.ToString().Replace(suffix,suffix+suffix);
					}
				}
				catch
				{
				}
				sql+=prefix+value+suffix+",";
			}
			// Drops the trailing comma; with no variables it drops the space instead, giving
			// "EXECUTE name".
			sql=sql.Substring(0,sql.Length-1);
			return (sql);
		}
		public override object GetValue(object value,Type type)
		{
			if (value==null || value is DBNull)	return(null);
			// Booleans go out as 1 or 0 instead of true or false.
			if (type==typeof(bool))	return(Convert.ToBoolean(value)?1:0);
			return (Convert.ChangeType(value,type));
		}
		/// <summary>
		/// Rebuilt on every call from the JetInfo list, leaving out the MEMO entry that JetInfo may
		/// have added.
		/// </summary>
		public override FieldTypeCollection Types
		{
			get
			{
				FieldTypeCollection		fieldTypes=new FieldTypeCollection();
				foreach (FieldType ft in base.Types)
				{
					if (ft.Name!="MEMO")	fieldTypes.Add(ft);
				}
				return (fieldTypes);
			}
		}
		public override bool SupportTableRenaming
		{
			get {return(false);}
		}
		public SqlServerInfo()
		{
		}
	}
	/// <summary>
	/// Information clas for Access
	/// </summary>
	public class AccessInfo:JetInfo
	{
		/// <summary>
		/// The base operator list without Is and Is Not.
		/// </summary>
		public override string[] Operators
		{
			get
			{
				return(new string[]{"=","<>","<",">","<=",">=",
									"In","Between","Like",
									"Not In","Not Between","Not Like"});
			}
		}
		/// <summary>
		/// Determines if database support table renaming
		/// </summary>
		public override bool SupportTableRenaming
		{
			get {return(false);}
		}
		public AccessInfo()
		{
		}
	}
	/// <summary>
	/// Reports no support for keys, unique fields or nulls, and GetFields below clears those
	/// settings on every field to match.
	/// </summary>
	public class DBInfo:JetInfo
	{
		public override bool SupportKey
		{
			get {return(false);}
		}
		public override bool SupportUnique
		{
			get {return(false);}
		}
		public override bool SupportNull
		{
			get {return(false);}
		}
		public override bool SupportTableRenaming
		{
			get {return(false);}
		}
		/// <summary>
		/// Gets the list of types supported
		/// </summary>
		public override FieldTypeCollection Types
		{
			get
			{
				// A fixed list cached in the shared field; the provider's own types are never
				// queried here.
				if (types==null)
				{
					types=new FieldTypeCollection();
					types.Add(new FieldType("CHAR","Char",false,25,0,0,254,"'","'",1,true,"SQL_VARCHAR"));
					types.Add(new FieldType("DATE","Date",true,15,0,0,0,"'","'",0,true,"SQL_DATE"));
					types.Add(new FieldType("FLOAT","Float",true,15,3,0,0,"","",0,true,"SQL_DOUBLE"));
					types.Add(new FieldType("LOGICAL","Logical",true,1,0,0,0,"","",0,true,"SQL_BIT"));
					types.Add(new FieldType("MEMO","Memo",false,500,0,0,65500,"'","'",0,true,"SQL_LONGVARCHAR"));
					types.Add(new FieldType("OLEOBJECT","OleObject",false,254,0,0,8000,"'","'",0,true,"SQL_LONGBINARY"));
				}
				return (types);
			}
		}
		/// <summary>
		/// Retrieves compatible types (if a type doesn't exist in the database)
		/// </summary>
		public override HashTable	CompatibleTypes
		{
			get
			{
				// Starts from the base mapping and overwrites or adds entries so that common names
				// resolve to the six local types, for example BOOLEAN and BIT to LOGICAL and
				// DOUBLE and LONG to FLOAT.
				HashTable	ht=base.CompatibleTypes;
				ht["BOOLEAN"]=new FieldType("LOGICAL","Logical",true,1,0,0,0,"","",0,true,"SQL_BIT");
				ht["BIT"]=new FieldType("LOGICAL","Logical",true,1,0,0,0,"","",0,true,"SQL_BIT");
				ht["VARCHAR"]=new FieldType("CHAR","Char",false,25,0,0,254,"'","'",1,true,"SQL_VARCHAR");
				ht["VARCHAR2"]=new FieldType("CHAR","Char",false,25,0,0,254,"'","'",1,true,"SQL_VARCHAR");
				ht["DOUBLE"]=new FieldType("FLOAT","Float",true,15,3,0,0,"","",0,true,"SQL_DOUBLE");
				ht["LONG"]=new FieldType("FLOAT","Float",true,15,3,0,0,"","",0,true,"SQL_DOUBLE");
				ht["DATETIME"]=new FieldType("DATE","Date",true,15,3,0,0,"'","'",0,true,"SQL_DATE");
				return (ht);
			}
		}
		/// <summary>
		/// Checks table name
		/// </summary>
		/// <param name="name">Requested name</param>
		/// <returns>Compatible name</returns>
		public override string CheckTableName(string name)
		{
			// Short names are only upper-cased. A longer name keeps its first 8 - digits(n)
			// characters and appends n, trying n = 1, 2, … until no existing table name matches
			// exactly: "CUSTOMERS" becomes "CUSTOME1", then "CUSTOME2", and at n = 10 "CUSTOM10".
			if (name.Length<=8)	return (name.ToUpper());
			else
			{
				string[]		names=this.GetTableNames();
				string			s="";
				bool			isBroken=true;
				int				n=1;
				while(isBroken)
				{
					isBroken=false;
					s=name.Substring(0,8).Substring(0,8-n.ToString().Length)+n.ToString();
					foreach (string t in names)
					{
						if (t==s)
						{
							isBroken=true;
							break;
						}
					}
					n++;
				}
				return (s);
			}
		}
		/// <summary>
		/// Gets the fields of specified table
		/// </summary>
		/// <param name="tableName">Table Name</param>
		/// <returns>Fields collection</returns>
		public override FieldCollection	GetFields(string tableName)
		{
			// Every field is set nullable and neither key nor unique, whatever the provider
			// reported.
			FieldCollection			fields=base.GetFields(tableName);
			foreach (Field field in fields)
			{
				field.AllowNull=true;
				field.Key=field.Unique=false;
			}
			return (fields);
		}
	}
	public class ExcelInfo:JetInfo
	{
		/// <summary>
		/// Both the read-write-only and read-only flags are true.
		/// </summary>
		public override bool ReadWriteOnly
		{
			get
			{
				return true;
			}
		}
		public override bool ReadOnly
		{
			get
			{
				return true;
			}
		}
		public override bool SupportTableRenaming
		{
			get {return(false);}
		}
		public override string[] GetTableNames(params TableType[] types)
		{
			// Copies the base result into a new string array, one element per name in the same
			// order.
			ArrayList	aal=new ArrayList(base.GetTableNames(types));
			ArrayList	aal2=new ArrayList();
			for(int n=0;n<aal.Count;n++)
			{
				string	str=aal[n] as string;
				aal2.Add(str);
			}
			return aal2.ToArray(typeof(string)) as string[];
		}
	}
}
