using System;
using System.IO;
using Dravenex.Database;

namespace Dravenex.Database.Tests
{
	/// <summary>
	/// Databases as a caller makes them: a DataBase from a DataBaseCollection, on a new SQLite file
	/// </summary>
	public static class Fixture
	{
		/// <summary>
		/// Append a file path to get a full connection string.
		/// </summary>
		public const string Jet="Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";

		public static string NewFile()
		{
			// The GUID gives each call a new file, so tests never share a database.
			return Path.Combine(Path.GetTempPath(),"dravenex-"+Guid.NewGuid().ToString("N")+".db");
		}

		public static DataBase NewDataBase(string provider=Jet,string extra="")
		{
			// The new DataBase comes from its own collection, the same way a caller would get one.
			return new DataBaseCollection().Add("test",provider+NewFile()+extra);
		}

		public static Field NewField(string name,string type,long precision=0,bool key=false,bool allowNull=true,int scale=0)
		{
			Field field=new Field();
			field.Name=name;
			field.TypeName=type;
			field.Precision=precision;
			field.Scale=scale;
			field.Key=key;
			field.AllowNull=allowNull;
			return field;
		}

		/// <summary>
		/// people(id INTEGER key, name VARCHAR(20) not null, born DATETIME, score DECIMAL(10,2)), created through db.Tables
		/// </summary>
		public static Table NewPeople(DataBase db,string name="people")
		{
			Table table=new Table(db,name);
			// AddNoAlter only builds the definition in memory. The table is created when
			// db.Tables.Add runs.
			table.Fields.AddNoAlter(NewField("id","INTEGER",key:true));
			table.Fields.AddNoAlter(NewField("name","VARCHAR",20,allowNull:false));
			table.Fields.AddNoAlter(NewField("born","DATETIME"));
			table.Fields.AddNoAlter(NewField("score","DECIMAL",10,scale:2));
			if (!db.Tables.Add(table))
				throw new InvalidOperationException(db.LastError);
			// Returns the entry that db.Tables holds under this name, not the local object.
			return db.Tables[name];
		}

		public static long CountRows(DataBase db,string sql)
		{
			// Convert.ToInt64 accepts whichever numeric type the scalar comes back as.
			return Convert.ToInt64(db.sqlExecuteScalar(sql));
		}
	}
}
