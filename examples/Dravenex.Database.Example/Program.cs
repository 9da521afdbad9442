/*
 * Runs the library end to end on the database file named by the one argument. It registers a
 * database, defines and creates a three-field table, inserts and commits two rows, prints the
 * schema read back, runs a built UPDATE and saves the registered databases beside the file.
 * Failures show as false or a LastError message rather than an exception.
 */
using System;
using System.IO;
using Dravenex.Database;

namespace Dravenex.Database.Example
{
	/// <summary>
	/// A caller's part: usage is "mono Dravenex.Database.Example.exe FILE", FILE being the database's Data Source
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length!=1)
			{
				Console.Error.WriteLine("usage: Dravenex.Database.Example FILE");
				// Any argument count other than one ends here with exit code 2, before any
				// database object exists.
				return 2;
			}
			DataBaseCollection databases=new DataBaseCollection();
			DataBase db=databases.Add("example","Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+args[0],true);
			Console.WriteLine("registered "+db.Name+" with "+db.Info.GetType().Name);

			Table people=new Table(db,"people");
			// AddNoAlter only lists each field; FieldCollection.Add would instead create the still
			// uncreated table as soon as the first field arrived.
			people.Fields.AddNoAlter(NewField("id","INTEGER",0,true,false));
			people.Fields.AddNoAlter(NewField("name","VARCHAR",30,false,false));
			people.Fields.AddNoAlter(NewField("born","DATETIME",0,false,true));
			Console.WriteLine(people.CreateString+" -> "+(db.Tables.Add(people)?"created":db.LastError));

			people.Rows.Add(1,"Ann",new DateTime(1990,5,17));
			people.Rows.Add(2,"Bob",DBNull.Value);
			Console.WriteLine("commit -> "+people.Commit()+", inserted "+people.InsertedRows+", count "+people.Count);

			foreach (string name in db.Info.GetTableNames())
				foreach (Field field in db.Info.GetTable(name).Fields)
					Console.WriteLine(name+"."+field.Name+" "+field.TypeName+(field.Precision>0?"("+field.Precision+")":"")+(field.Key?" key":"")+(field.AllowNull?"":" not null"));

			SqlTokeniser update=new SqlTokeniser();
			update.Database=db;
			update.Verb="UPDATE";
			update.SetTable("people");
			update.SetField("name",true,null,"'Bobby'");
			update.SetWhere(null,false,"id","=",null,"2");
			// Concatenation runs left to right, so sqlExecute finishes before AffectedRows is
			// read, and the count shown is that of this UPDATE.
			Console.WriteLine(update.Sql()+" -> "+db.sqlExecute(update.Sql())+", "+db.AffectedRows+" row(s)");

			// Path.ChangeExtension swaps the extension, so data/people.db gives data/people.xdb.
			string list=Path.ChangeExtension(args[0],".xdb");
			Console.WriteLine("saved "+list+" -> "+databases.SaveToFile(list));
			return 0;
		}

		private static Field NewField(string name,string type,long precision,bool key,bool allowNull)
		{
			Field field=new Field();
			field.Name=name;
			field.TypeName=type;
			field.Precision=precision;
			field.Key=key;
			field.AllowNull=allowNull;
			return field;
		}
	}
}
