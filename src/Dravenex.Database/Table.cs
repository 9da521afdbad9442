/*
 * Wraps one database table and the collection that holds a database's tables. A Table builds its
 * default SELECT from the database's quoting tags and optional schema, loads its field list
 * through db.Info, and caches rows in a DataSet filled by an OleDb adapter. Commit turns each
 * pending row into an INSERT, UPDATE or DELETE statement whose literals are wrapped in the column
 * type's Prefix and Suffix. TableCollection keeps tables by name and issues CREATE TABLE or DROP
 * TABLE as tables are added or removed. Clone, Rename and Alter rebuild tables by creating a copy
 * and moving rows into it.
 */
using System;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Data.OleDb;
using System.Collections.Generic;
using Dravenex.Database;
using Dravenex.Util;

namespace Dravenex.Database
{
	public class Table
	{
		private TableCollection tables;
		/// <summary>
		/// Row counts from the last Commit. Commit resets all three to zero, and each write adds
		/// db.AffectedRows.
		/// </summary>
		private int deletedRows, updatedRows, insertedRows;

		protected string lastError;
		protected string name;
		protected string description;
		/// <summary>
		/// filter is the SELECT that CreateDataSet() runs; defaultfilter keeps the one built by
		/// initialize.
		/// </summary>
		protected string filter, defaultfilter;
		protected bool created;
		protected int count;
		protected int currentRow;
		protected DataBase db;
		protected DataSet ds;
		protected System.Collections.ArrayList instructions;
		protected DateTime creation;				// Creation date
		protected DateTime modification;			// Date Modified
		protected TableType tableType;
		protected FieldCollection fields;

		public string LastError
		{
			get { return lastError; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Filter
		{
			get { return filter; }
			set { filter = value;}
		}

		public string DefaultFilter
		{
			get { return defaultfilter;	}
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public bool Created
		{
			get { return created; }
		}

		public int CurrentRow
		{
			get { return currentRow; }
			set { currentRow = value; }
		}

		public int DeletedRows
		{
			get { return deletedRows; }
			set { deletedRows = value; }
		}

		public int UpdatedRows
		{
			get { return updatedRows; }
			set { updatedRows = value; }
		}

		public int InsertedRows
		{
			get { return insertedRows; }
			set { insertedRows = value; }
		}

		public virtual DataBase Database
		{
			get
			{
				return db;
			}
			// Also replaces the cached collection with the new database's Tables, so a null
			// database throws here.
			set
			{
				db = value;
				tables = db.Tables;
			}
		}

		public TableCollection Tables
		{
			get
			{
				return tables;
			}
		}

		public DateTime Creation
		{
			get { return creation; }
			set	{ creation = value;	}
		}

		public DateTime Modification
		{
			get { return modification; }
			set	{ modification = value;	}
		}

		public FieldCollection Fields
		{
			get 
			{
				return fields;
			}
		}

		public object[] FieldNames
		{
			get 
			{
				object[] list = new object[fields.Count];
				for (int i = 0; i < list.Length; i++)
					list[i] = fields[i].Name;
				return list;
			}
		}

		public TableType TableType
		{
			get { return tableType;	}
		}

		public long Count
		{
			get 
			{
				// Runs a COUNT(*) query on every read. Unlike the default filter, the table name
				// here is not schema-qualified.
				return Convert.ToInt64(db.sqlExecuteScalar("SELECT COUNT(*) FROM "+db.OpenTag+name+db.CloseTag));
			}
		}

		public void SetDescription(string description)
		{
			this.description = description;
		}

		public Table(DataBase db, string name)
		{
			initialize(db,name);
		}

		public Table(DataBase db, string name, TableType type)
		{
			initialize(db,name);
			tableType = type;
		}

		/// <summary>
		/// Shared by both constructors. With OpenTag "[" and CloseTag "]", schema "dbo" and name
		/// "Orders", the filter is SELECT * FROM [dbo].[Orders]. With no schema or an empty one it
		/// is SELECT * FROM [Orders].
		/// </summary>
		private void initialize(DataBase db, string name)
		{
			this.name = name;
			instructions = new System.Collections.ArrayList();
			currentRow = -1;
			created = true;
			Database = db;
			tables = db.Tables;
			fields = new FieldCollection(this);
			tableType = TableType.Table;
			if (db.Schema != null && db.Schema.ToString() != "")
				defaultfilter = filter = "SELECT * FROM " + db.OpenTag + db.Schema + db.CloseTag + "." + db.OpenTag + name + db.CloseTag;
			else
				defaultfilter = filter = "SELECT * FROM " + db.OpenTag + name + db.CloseTag;
		}

		public void Load()
		{
			Load(db,name);
		}

		/// <summary>
		/// Rebuilds the field list from the database. The connection is opened only if it was
		/// closed and is closed again in the finally block, so a connection the caller left open
		/// stays open.
		/// </summary>
		public void Load(DataBase db, string name)
		{
			this.name = name;
			instructions.Clear();
			currentRow = -1;
			created = true;
			Database = db;
			tables = db.Tables;
			fields.Clear();
			bool wasClosed = db.IsClosed();
			if (wasClosed)
				db.Open();
			try
			{
				if (db.IsOpened())
				{
					// Adopts the database's spelling of a name that matches ignoring case, so
					// GetFields receives the exact stored name.
					foreach (string tname in db.TableNames)
						if (tname.Equals(name, StringComparison.CurrentCultureIgnoreCase))
						{
							Name = tname;
							break;
						}
					foreach (Field f in db.Info.GetFields(this.name))
					{
						f.Table = this;
						Fields.AddNoAlter(f);
					}
				}
			}
			finally
			{
				if (wasClosed)
					db.Close();
			}
		}

		public bool IsView
		{
			get
			{
				return (tableType == TableType.View || tableType == TableType.SystemView);
			}
		}

		public bool IsNotView
		{
			get
			{
				return (tableType != TableType.View && tableType != TableType.SystemView);
			}
		}

		public bool AlterAllowed
		{
			get
			{
				return (tableType != TableType.View && tableType != TableType.SystemView
					&& tableType != TableType.Link);
			}
		}

		/// <summary>
		/// Joins each field's Create text with commas, giving CREATE TABLE [T] (a, b). A table with
		/// no fields yields CREATE TABLE [T] ().
		/// </summary>
		public virtual string CreateString
		{
			get
			{
				string ret = "CREATE TABLE " + db.OpenTag + name + db.CloseTag + " (";
				for (int i = 0; i < fields.Count; i++)
				{
					ret += fields[i].Create;
					if (i < fields.Count-1)
						ret += ", ";
				}
				return ret + ')';
			}
		}

		/// <summary>
		/// Refuses when either read-only flag is set. Otherwise Created reflects whether the
		/// database ran the statement, and on failure the database's error is copied into
		/// LastError.
		/// </summary>
		public bool Create()
		{
			if (db.ReadWriteOnly || db.ReadOnly)
			{
				lastError = "Read only operation allowed";
				return false;
			}
			created = db.sqlExecute(CreateString);

			if (!created)
				lastError = db.LastError;		// Retrieve error message
			return created;
		}

		/// <summary>
		/// Delegates to TableCollection.Remove, which issues DROP TABLE and removes the entry only
		/// if that succeeds.
		/// </summary>
		public void Drop()
		{
			if (db.ReadWriteOnly || db.ReadOnly)
			{
				lastError = "Read only operation allowed";
				return;
			}
			db.Tables.Remove(this);
		}

		/// <summary>
		/// Fills the cache only when it is empty. Later calls return the same DataSet even if
		/// Filter has changed, until ClearDataSet is called.
		/// </summary>
		public DataSet CreateDataSet()
		{
			if (ds == null)
				try
				{
					ds = new DataSet(name);	
					OleDbDataAdapter oleDbDataAdapter1 = new OleDbDataAdapter(filter, db.Connection);
					oleDbDataAdapter1.Fill(ds,name);
					count = ds.Tables[0].Rows.Count;
				}
				catch (Exception ex)
				{
					lastError = ex.Message;     // Retrieve error message
					ds = null;					// Report no DataSet
				}
			return ds;
		}

		/// <summary>
		/// Shares the cache with CreateDataSet(), so command is ignored when a DataSet already
		/// exists.
		/// </summary>
		public DataSet CreateDataSet(string command)
		{
			if (ds == null)
				try
				{
					ds = new DataSet(name);
					OleDbDataAdapter oleDbDataAdapter1 = new OleDbDataAdapter(command, db.Connection);
					oleDbDataAdapter1.Fill(ds,name);
					count = ds.Tables[0].Rows.Count;
				}
				catch (Exception ex) 
				{
					lastError = ex.Message;		// Retrieve error message
					ds = null;					// Report no DataSet
				}
			return ds;
		}
			
		public void ClearDataSet()
		{
			ds = null;
		}

		public OleDbDataReader CreateDataReader()
		{
			return db.sqlSelect("SELECT * FROM " + db.OpenTag + name + db.CloseTag, new string[0]);
		}
		public OleDbDataReader CreateDataReader(string command)
		{
			return db.sqlSelect(command, new string[0]);
		}

		public override string ToString()
		{
			return CreateString;
		}

		/// <summary>
		/// Loads the DataSet on first use and throws DataException carrying LastError if it cannot
		/// be filled.
		/// </summary>
		public DataRowCollection Rows
		{
			get 
			{
				if (ds == null)
					ds = CreateDataSet();
				if (ds == null)
					throw new DataException(lastError);
				return ds.Tables[0].Rows; 
			}
		}
		/// <summary>
		/// Writes pending changes row by row and returns false if any row failed, without stopping
		/// at the first failure. Returns true when no DataSet was ever loaded.
		/// </summary>
		public bool Commit()
		{
			deletedRows = updatedRows = insertedRows = 0;
			if (ds != null) 
			{
				bool success = true;
				// Iterates over a copy because AcceptChanges on a deleted row removes it from the
				// Rows collection, which would break a live enumeration. Unchanged rows fall
				// through the switch and count as written.
				foreach (DataRow row in new System.Collections.ArrayList(ds.Tables[0].Rows))
				{
					bool written = true;
					switch (row.RowState)
					{
						case DataRowState.Added :
							written = insertRow(row);
							break;
						case DataRowState.Modified :
							written = updateRow(row);
							break;
						case DataRowState.Deleted :
							written = deleteRow(row);
							break;
					}
					if (written)
						row.AcceptChanges();		// A row not written stays pending
					success = success && written;
				}
				return success;
			}
			return true;
		}

		public void Rollback()
		{
			if (ds != null)
				ds.RejectChanges();
		}

		/// <summary>
		/// Builds INSERT INTO [T] ([A],[B]) VALUES(x,y) from the row's columns. Numbers use
		/// invariant formatting, so the decimal separator is a dot. Other values have single quotes
		/// doubled, and each literal is wrapped in its type's Prefix and Suffix; with both set to a
		/// quote, O'Brien becomes 'O''Brien'. A column whose converted value is null is left out.
		/// </summary>
		private bool insertRow(DataRow row)
		{
			string command = "INSERT INTO " + db.OpenTag + row.Table.TableName + db.CloseTag + " (";
			string values = " VALUES(";
			for (int i = 0; i < row.ItemArray.Length; i++)
			{
				string field = row.Table.Columns[i].ColumnName;
				object val = db.Info.GetValue(row[i], row.Table.Columns[i].DataType);
				FieldType fT = db.FieldTypes[fields[field].TypeName];
				// A column whose type is unknown aborts the insert, and Commit then leaves the row
				// pending.
				if (fT == null) return false;
				string nval = fT.Prefix;
				if (val is float || val is double || val is decimal)
					nval += Convert.ToString(val,System.Globalization.NumberFormatInfo.InvariantInfo);
				else
					nval += (val == null ? "NULL" : val.ToString().Replace("'", "''" ));
				nval += fT.Suffix;
				
				if (nval != "" && val != null)
				{
					command += db.OpenTag + row.Table.Columns[i].ColumnName + db.CloseTag + ',';
					values += nval + ',';
				}
			}
			command = command.Substring(0,command.Length-1) + ')';
			values = values.Substring(0,values.Length-1) + ')';
			bool success = db.sqlExecute(command + values);
			insertedRows += db.AffectedRows;
			return success;
		}

		/// <summary>
		/// The WHERE clause uses the key fields whose value did not change. If there are none, it
		/// matches the original value of every column that is written. Only columns that Sys.Same
		/// reports as changed go into SET. A row with no such column sends no statement and counts
		/// as written.
		/// </summary>
		private bool updateRow(DataRow row)
		{
			string command = "UPDATE " + db.OpenTag + row.Table.TableName + db.CloseTag + " SET ";
			string where = " WHERE ";
			bool uKey = false, changed = false;
			foreach (Field f in fields)
				if (f.Key)
				{
					object oldVal = db.Info.GetValue(row[f.Name,DataRowVersion.Original], row.Table.Columns[f.Name].DataType);
					object newVal = db.Info.GetValue(row[f.Name], row.Table.Columns[f.Name].DataType);
					if (oldVal != null && oldVal.Equals(newVal))
					{
						FieldType fT = db.FieldTypes[f.TypeName];
						if (fT == null) return false;
						string nval = fT.Prefix;
						if (newVal is float || newVal is double || newVal is decimal)
							nval += Convert.ToString(newVal,System.Globalization.NumberFormatInfo.InvariantInfo);
						else
							nval += (newVal == null ? "NULL" : newVal.ToString().Replace("'", "''" ));
						nval += fT.Suffix;
						where += db.OpenTag + f.Name + db.CloseTag + '=' + nval + " AND ";
						uKey = true;
					}
				}
			for (int i = 0; i < row.ItemArray.Length; i++)
			{
				string field = row.Table.Columns[i].ColumnName;
				object oldVal = db.Info.GetValue(row[i,DataRowVersion.Original], row.Table.Columns[i].DataType);
				object newVal = db.Info.GetValue(row[i], row.Table.Columns[i].DataType);
				FieldType fT = db.FieldTypes[fields[field].TypeName];
				if (fT == null) return false;
				string nval = fT.Prefix;
				string oval = fT.Prefix;
				if (newVal is float || newVal is double || newVal is decimal)
					nval += Convert.ToString(newVal,System.Globalization.NumberFormatInfo.InvariantInfo);
				else if (newVal is bool)
					nval += newVal.ToString().ToUpper();
				else if (newVal == null)
					nval = "NULL";
				else
					nval += newVal.ToString().Replace("'", "''" ) + fT.Suffix;
				// DBNull and array values are neither written into SET nor matched in WHERE.
				if (nval != "" && !(newVal is System.DBNull) && !(newVal is System.Array))
				{
					if (!uKey && oldVal != null)
					{
						if (oldVal is float || oldVal is double || oldVal is decimal)
							oval += Convert.ToString(oldVal,System.Globalization.NumberFormatInfo.InvariantInfo);
						else if (oldVal is bool)
							oval += oldVal.ToString().ToUpper();
						else
							oval += oldVal.ToString().Replace("'", "''") + fT.Suffix;
						where += db.OpenTag + row.Table.Columns[i].ColumnName + db.CloseTag + '=' + oval + " AND ";
					}
					if (!Sys.Same(newVal, oldVal))
					{
						command += db.OpenTag + row.Table.Columns[i].ColumnName + db.CloseTag + '=' + nval + ',';
						changed = true;
					}
				}
			}
			// Suppose key ID stays 5 and NAME changes from a to b, with quotes as the string
			// type's Prefix and Suffix and no Prefix for the number type. Once the last comma and
			// the trailing " AND " are trimmed, this sends UPDATE [T] SET [NAME]='b' WHERE [ID]=5.
			if (changed)
			{
				if (where.EndsWith(" AND "))
					where = where.Substring(0,where.Length-5);
				command = command.Substring(0,command.Length-1) + where;
				bool success = db.sqlExecute(command);
				updatedRows += db.AffectedRows;
				return success;
			}
			return true;
		}

		/// <summary>
		/// Deleted rows only expose their Original version, so every value is read from it. Key
		/// fields form the WHERE clause when the table has any. Otherwise every column with a
		/// non-null, non-array value is matched.
		/// </summary>
		private bool deleteRow(DataRow row)
		{
			bool success = false;
			string where = "DELETE FROM " + db.OpenTag + row.Table.TableName + db.CloseTag + " WHERE ";
			bool key = false;
			foreach (Field f in fields)
				if (f.Key)
				{
					FieldType fT = db.FieldTypes[f.TypeName];
					if (fT == null) return false;
					string val = fT.Prefix;
					object vl = db.Info.GetValue(row[f.Name,DataRowVersion.Original], row.Table.Columns[f.Name].DataType);
					if (vl is float || vl is double || vl is decimal)
						val += Convert.ToString(vl,System.Globalization.NumberFormatInfo.InvariantInfo);
					else
						val += (vl == null ? "NULL" : vl.ToString().Replace("'", "''" ));
					val += fT.Suffix;
					where += (key ? " AND " : "") + db.OpenTag + f.Name + db.CloseTag + '=' + val;
					key = true;
				}
			if (key)
			{
				success = db.sqlExecute(where);
				deletedRows += db.AffectedRows;
				return success;
			}

			for (int i = 0; i < row.Table.Columns.Count; i++)
			{
				string field = row.Table.Columns[i].ColumnName;
				object val = db.Info.GetValue(row[i,DataRowVersion.Original], row.Table.Columns[i].DataType);
				FieldType fT = db.FieldTypes[fields[field].TypeName];
				if (fT == null) return false;
				string nval = fT.Prefix;
				if (val is float || val is double || val is decimal)
					nval += Convert.ToString(val,System.Globalization.NumberFormatInfo.InvariantInfo);
				else
					nval += (val == null ? "NULL" : val.ToString().Replace("'", "''" ));
				nval += fT.Suffix;
				if (nval != "" && val != null && !(val is Array))
				{
					where += db.OpenTag + field + db.CloseTag + '=' + nval;
					// A separator follows every column but the last, so a skipped last column
					// leaves a trailing " AND " that the next step trims.
					if (i < row.Table.Columns.Count - 1)
						where += " AND ";
				}
			}
			if (where.EndsWith(" AND "))
				where = where.Substring(0,where.Length-5);
			success = db.sqlExecute(where);
			deletedRows += db.AffectedRows;
			return success;
		}
	}
	
	public class TableCollection : System.Collections.ICollection
	{
		private DataBase db;
		private HashTable tables;

		public DataBase Database
		{
			get
			{
				return db;
			}
			// Passes the new database to every table, which also refreshes each table's Tables
			// reference.
			set
			{
				db = value;
				for (int i = 0; i < tables.Count; i++)
					((Table)tables[i]).Database = value;
			}
		}

		public TableCollection(DataBase db)
		{
			tables = new HashTable();
			this.db = db;
		}
		public int Count
		{
			get
			{
				return tables.Count;
			}
		}
		/// <summary>
		/// Tries the exact key first, then a case-insensitive scan of the keys. Returns null when
		/// neither matches.
		/// </summary>
		public Table this[string name]
		{
			get
			{
				Table table = (Table)tables[name];			// fast access
				if (table == null)
				{
					name = name.ToUpper();
					for (int i = 0; i < tables.Count; i++)
						if (tables.Keys[i].ToString().ToUpper() == name)
						{
							table = (Table)tables[i];
							break;
						}
				}
				return table;
			}
		}
		public Table this[int index]
		{
			get
			{
				if (index > -1 && index < tables.Count)
					return (Table) tables[index];
				return null;
			}
		}

		/// <summary>
		/// Registers a table without issuing CREATE TABLE. A name already present keeps its first
		/// table.
		/// </summary>
		public void AddNoAlter(Table table)
		{
			Table test = (Table)tables[table.Name];
			if (test == null)
				tables.Add(table.Name, table);
		}
		
		/// <summary>
		/// Creates the table in the database and registers it only if that succeeds. An existing
		/// name returns true without creating anything. The check uses the exact name, so a
		/// differently cased name is created as new.
		/// </summary>
		public bool Add(Table table)
		{
			bool success = true;
			Table test = (Table)tables[table.Name];
			if (test == null)
			{
				success = table.Create();
				if (success)
					tables.Add(table.Name, table);
			}
			return success;
		}

		/// <summary>
		/// Keeps going after a failed Create and returns false if any table failed.
		/// </summary>
		public bool AddRange(Table[] tables)
		{
			bool success = true;
			foreach (Table table in tables)
			{
				Table test = (Table)this.tables[table.Name];
				if (test == null)
				{
					if (table.Create())
						this.tables.Add(table.Name, table);
					else
						success = false;
				}
			}
			return success;
		}

		public bool AddRange(TableCollection tables)
		{
			bool success = true;
			foreach (Table table in tables)
			{
				Table test = (Table)this.tables[table.Name];
				if (test == null)
				{
					if (table.Create())
						this.tables.Add(table.Name, table);
					else
						success = false;
				}
			}
			return success;
		}

		/// <summary>
		/// Copies the field definitions, creates the new table and fills it with INSERT ... SELECT
		/// *. If the copy fails, the new table is dropped and null is returned; db.LastError is
		/// saved first because the DROP overwrites it. A source with no fields is only registered,
		/// with no CREATE.
		/// </summary>
		public Table Clone(Table table, string name)
		{
			Table newTable = new Table(db, name);
			foreach (Field f in table.Fields)
			{
				Field newField = new Field(f);
				newTable.Fields.AddNoAlter(newField);
			}
			if (newTable.Fields.Count > 0)
			{
				if (Add(newTable))
				{
					string error;
					if (!db.sqlExecute("INSERT INTO " + db.OpenTag + name + db.CloseTag + " SELECT * FROM " + db.OpenTag + table.Name + db.CloseTag))
					{
						error = db.LastError;
						Remove(newTable);
						db.LastError = error;
						newTable = null;
					}
					db.Commit();
				}
				else
					return null;
			}
			else
				AddNoAlter(newTable);
			return newTable;
		}

		/// <summary>
		/// Issues RENAME and, on success, moves the entry to the new name without DROP TABLE.
		/// Returns null if the statement fails. A source with no fields is only registered under
		/// the new name.
		/// </summary>
		public Table Rename(Table table, string name)
		{
			Table newTable = new Table(db, name);
			foreach (Field f in table.Fields)
			{
				Field newField = new Field(f);
				newTable.Fields.AddNoAlter(newField);
			}
			if (newTable.Fields.Count > 0)
			{
				if (!db.sqlExecute("RENAME " + db.OpenTag + table.Name + db.CloseTag + " TO " + db.OpenTag + name + db.CloseTag))
				{
					newTable = null;
				}
				else
				{
					tables.Add(name, newTable);
					tables.Remove(table.Name);
					db.Commit();
				}
			}
			else
				AddNoAlter(newTable);
			return newTable;
		}

		/// <summary>
		/// Changes one field by rebuilding the table. A temporary copy is named after the table
		/// plus the low 12 bits of the clock ticks, 0 to 4095, such as Orders1234. It receives the
		/// fields with source replaced by dest, then every row.
		/// </summary>
		public Table Alter(Table table, Field source, Field dest)
		{
			Table tempTable = new Table(db, table.Name+(DateTime.Now.Ticks & 4095));
			Add(tempTable);

			foreach(Field f in table.Fields)
				tempTable.Fields.Add(f.Name == source.Name ? dest : f);
			for (int r = 0; r < table.Rows.Count; r++)
			{
				string cmd = "INSERT INTO " + db.OpenTag + tempTable.Name + db.CloseTag + " VALUES(";
				foreach (Field f in tempTable.Fields)
				{
					// The dest column is filled from the row's source column, so the data follows
					// the renamed or retyped field.
					object o = table.Rows[r][(f.Name == dest.Name ? source.Name : f.Name)];
					// Int32, Single, Double and Int64 values go in bare. Every other type is
					// wrapped in OpenQuote and CloseQuote with single quotes doubled, and
					// positional order must match the temporary table's fields.
					if (o is DBNull)
						cmd += "NULL,";
					else if (o.GetType() == typeof(Int32) || o.GetType() == typeof(Single) || o.GetType() == typeof(Double) || o.GetType() == typeof(Int64))
						cmd += Convert.ToString(o,System.Globalization.NumberFormatInfo.InvariantInfo) + ',';
					else
						cmd += db.OpenQuote + Convert.ToString(o,System.Globalization.NumberFormatInfo.InvariantInfo).Replace("'", "''") + db.CloseQuote + ',';
				}
				if (!db.sqlExecute(cmd.Substring(0,cmd.Length-1)+')'))
				{
					string error = db.LastError;		// The table stays as it was
					Remove(tempTable);
					db.LastError = error;
					return null;
				}
			}
			db.Commit();
			// The original is dropped before the copy takes its name back, by Rename where
			// supported or by Clone otherwise.
			Remove(table);
			if (this.Database.Info.SupportTableRenaming)
				Rename(tempTable, table.Name);
			else
				Clone(tempTable, table.Name);

			// After a successful Rename the temporary name is no longer a key, so this finds
			// nothing. After Clone it drops the temporary table.
			Remove(tempTable);
			dest.Table = table;
			// Returns the original Table object, with dest now pointing at it.
			return table;
		}

		public bool Remove(Table table)
		{
			return Remove(table.Name);
		}

		/// <summary>
		/// A name not in the collection returns true with nothing done, and read-only databases
		/// return false. The entry is removed only after DROP TABLE succeeds.
		/// </summary>
		public bool Remove(string name)
		{
			bool success = true;
			Table table = (Table)(tables[name]);
			if (table != null)
			{
				if (db.ReadWriteOnly || db.ReadOnly)
					return false;

				success = db.sqlExecute("DROP TABLE " + db.OpenTag + name + db.CloseTag);
				if (success)
					tables.Remove(name);
			}
			return success;
		}

		/// <summary>
		/// Returns the dropped table, or null when the database is read-only or DROP TABLE fails.
		/// </summary>
		public Table Remove(int index)
		{
			Table table = (Table)(tables[index]);
			if (table != null)
			{
				if (db.ReadWriteOnly || db.ReadOnly)
					return null;
				if (!db.sqlExecute("DROP TABLE " + db.OpenTag + table.Name + db.CloseTag))
					return null;
				tables.RemoveAt(index);
			}
			return table;
		}

		/// <summary>
		/// Only releases cached DataSets and empties the collection; no tables are dropped in the
		/// database.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < tables.Count; i++)
				if (tables[i] is Table)
					((Table)tables[i]).ClearDataSet();
			tables.Clear();
		}

		/// <summary>
		/// Compares names ignoring case, unlike Add and Remove.
		/// </summary>
		public bool Exists(string name)
		{
			foreach (Table t in this)
				if (t.Name.ToUpper() == name.ToUpper())
					return true;
			return false;
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new TableEnumerator(this);
		}

		public void CopyTo(Array a, int index)
		{
			tables.CopyTo(a,index);
		}
	}

	public class TableEnumerator : System.Collections.IEnumerator
	{
		private int pos;
		private TableCollection tables;

		public TableEnumerator(TableCollection tables)
		{
			pos = -1;
			this.tables = tables;
		}

		public object Current
		{
			get
			{
				return tables[pos];
			}
		}

		public void Reset()
		{
			pos = -1;
		}

		public bool MoveNext()
		{
			pos++;
			return pos < tables.Count;
		}
	}
}
