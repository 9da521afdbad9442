/*
 * Field describes one column and builds its clause for CREATE TABLE or ALTER TABLE ADD from its
 * owning table's database. The clause uses the type's SQL from FieldTypes and the name inside the
 * database's tags, and adds NOT NULL, PRIMARY KEY or UNIQUE only where the Info supports them.
 * FieldCollection keeps fields in order and sets each one's Table, which Create needs. AddNoAlter
 * only lists a field, while Add also creates or alters the table.
 */
using System;
using System.Collections;
using Dravenex.Util;

namespace Dravenex.Database
{
	/// <summary>
	/// A field (column) of a table
	/// </summary>
	public class Field
	{
		private string name;
		private string typeName;
		private string description;
		private long precision;
		private int scale;
		private bool key,unique,allowNull,autoIncrement,readOnly;
		private Table table;

		public string Name
		{
			get {return (this.name);}
			set {this.name=value;}
		}
		public string TypeName
		{
			get {return (this.typeName);}
			set {this.typeName=value;}
		}
		public string Description
		{
			get {return (this.description);}
			set {this.description=value;}
		}
		public long Precision
		{
			get {return (this.precision);}
			set {this.precision=value;}
		}
		public int Scale
		{
			get {return (this.scale);}
			set {this.scale=value;}
		}
		public bool Key
		{
			get {return (this.key);}
			set {this.key=value;}
		}
		public bool Unique
		{
			get {return (this.unique);}
			set {this.unique=value;}
		}
		public bool AllowNull
		{
			get {return (this.allowNull);}
			set {this.allowNull=value;}
		}
		public bool AutoIncrement
		{
			get {return (this.autoIncrement);}
			set {this.autoIncrement=value;}
		}
		public bool ReadOnly
		{
			get {return (this.readOnly);}
			set {this.readOnly=value;}
		}
		public Table Table
		{
			get {return (this.table);}
			set {this.table=value;}
		}
		/// <summary>
		/// Gets the definition of the field inside CREATE TABLE
		/// </summary>
		public string Create
		{
			get
			{
				DataBase	db=this.table.Database;
				// A copy is made so this field's precision and scale leave the shared entry in
				// FieldTypes unchanged; precision overrides only when above 0, scale always.
				FieldType	ft=new FieldType(db.FieldTypes[this.typeName]);
				if (this.precision>0)	ft.Precision=this.precision;
				ft.Scale=this.scale;
				string		sql=db.OpenTag+this.name+db.CloseTag+" "+ft.Sql;
				if (!this.allowNull && db.Info.SupportNull)	sql+=" NOT NULL";
				// Key wins over Unique, but a key on a database without key support falls through
				// and still gets UNIQUE if Unique is set and supported. With tags [ and ], a type
				// SQL of INTEGER and both supported, a non-null key field id gives [id] INTEGER
				// NOT NULL PRIMARY KEY.
				if (this.key && db.Info.SupportKey)	sql+=" PRIMARY KEY";
				else if (this.unique && db.Info.SupportUnique)	sql+=" UNIQUE";
				return (sql);
			}
		}

		public Field()
		{
			// New fields allow null unless told otherwise.
			this.allowNull=true;
		}
		public Field(Field field)
		{
			this.name=field.name;
			this.typeName=field.typeName;
			this.description=field.description;
			this.precision=field.precision;
			this.scale=field.scale;
			this.key=field.key;
			this.unique=field.unique;
			this.allowNull=field.allowNull;
			this.autoIncrement=field.autoIncrement;
			this.readOnly=field.readOnly;
			// The copy refers to the same Table object, so its Create reads the same database.
			this.table=field.table;
		}
	}

	/// <summary>
	/// The fields of a table, in order
	/// </summary>
	public class FieldCollection:ICollection
	{
		private Table table;
		private ArrayList fields;

		public FieldCollection(Table table)
		{
			this.table=table;
			this.fields=new ArrayList();
		}
		public int Count
		{
			get {return (this.fields.Count);}
		}
		public Field this[int index]
		{
			get {return ((Field)this.fields[index]);}
		}
		public Field this[string name]
		{
			get
			{
				// Matches names ignoring case and returns the first match, or null when none
				// matches.
				foreach (Field f in this.fields)
					if (string.Compare(f.Name,name,true)==0)	return (f);
				return (null);
			}
		}
		/// <summary>
		/// Lists the field without changing the database
		/// </summary>
		public void AddNoAlter(Field field)
		{
			if (this.table!=null)	field.Table=this.table;
			this.fields.Add(field);
		}
		/// <summary>
		/// Lists the field and adds it to the table in the database (creating a table not yet created)
		/// </summary>
		public bool Add(Field field)
		{
			this.AddNoAlter(field);
			if (this.table==null)	return (true);
			// A table not yet in the database is created with all listed fields, this one
			// included, instead of altered; the field stays listed even when the ALTER fails.
			if (!this.table.Created)	return (this.table.Tables.Add(this.table));
			DataBase	db=this.table.Database;
			return (db.sqlExecute("ALTER TABLE "+db.OpenTag+this.table.Name+db.CloseTag+" ADD "+field.Create));
		}
		public void Clear()
		{
			this.fields.Clear();
		}
		public object SyncRoot
		{
			get {return (this);}
		}
		public bool IsSynchronized
		{
			get {return (false);}
		}
		public IEnumerator GetEnumerator()
		{
			return (this.fields.GetEnumerator());
		}
		public void CopyTo(Array a,int index)
		{
			this.fields.CopyTo(a,index);
		}
	}
}
