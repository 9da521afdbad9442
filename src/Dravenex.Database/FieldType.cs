/*
 * Describes database column types and keeps them in a lookup collection. Each FieldType holds a
 * type name, display text, size limits and the Prefix and Suffix text that Table wraps around
 * literal values when it builds SQL statements. FieldTypeCollection stores types under upper-cased
 * names so that lookups ignore case, and falls back to the database's CompatibleTypes table when a
 * name is not found. FieldTypeEnumerator walks the collection by position through its integer
 * indexer.
 */
using System;
using System.ComponentModel;
using Dravenex.Database;
using Dravenex.Util;

namespace Dravenex.Database
{
	public class FieldType
	{
		string text;
		string name;
		string prefix;
		string suffix;
		bool fixedSize;
		bool isNullable;
		bool canAutoIncrement;
		int scale;
		/// <summary>
		/// Number of size arguments the type takes in SQL. Sql reads 0 as none, 2 as precision and
		/// scale, and any other positive count as precision alone.
		/// </summary>
		int parameters;
		double min, max;
		double precision;
		object defaultVal;
		object comment;
		
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		public string Suffix
		{
			get
			{
				return suffix;
			}
			set
			{
				suffix = value;
			}
		}
		public string Prefix
		{
			get
			{
				return prefix;
			}
			set
			{
				prefix = value;
			}
		}
		public bool CanAutoIncrement
		{
			get
			{
				return canAutoIncrement;
			}
			set
			{
				canAutoIncrement = value;
			}
		}
		public bool IsNullable
		{
			get
			{
				return isNullable;
			}
			set
			{
				isNullable = value;
			}
		}
		public bool FixedSize
		{
			get
			{
				return fixedSize;
			}
			set
			{
				fixedSize = value;
			}
		}
		public int Scale
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
			}
		}
		public int Parameters
		{
			get
			{
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}
		public double Min
		{
			get
			{
				return min;
			}
			set
			{
				min = value;
			}
		}
		public double Max
		{
			get
			{
				return max;
			}
			set
			{
				max = value;
			}
		}
		public double Precision
		{
			get
			{
				return precision;
			}
			set
			{
				precision = value;
			}
		}
		public object DefaultValue
		{
			get
			{
				return defaultVal;
			}
			set
			{
				defaultVal = value;
			}
		}
		public object Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}

		public FieldType()
		{
		}

		/// <summary>
		/// The first character of text is upper-cased, so text must be non-empty; "integer" becomes
		/// "Integer". CanAutoIncrement and DefaultValue are not set here and stay false and null.
		/// </summary>
		public FieldType(string name, string text, bool fixedSize, long precision, 
			int scale, double min, double max, string prefix, string suffix, int parameters, 
			bool isNullable, string comment)
		{
			this.name = name;
			this.text = text[0].ToString().ToUpper() + text.Substring(1);
			this.fixedSize = fixedSize;
			this.precision = precision;
			this.scale = scale;
			this.min = min;
			this.max = max;
			this.prefix = prefix;
			this.suffix = suffix;
			this.parameters = parameters;
			this.isNullable = isNullable;
			this.comment = comment;
		}
		/// <summary>
		/// Copies every member of the source; a null source leaves all members at their defaults.
		/// </summary>
		public FieldType(FieldType fieldType)
		{
			if (fieldType != null)
			{
				name = fieldType.name;
				text = fieldType.text;
				fixedSize = fieldType.fixedSize;
				precision = fieldType.precision;
				scale = fieldType.scale;
				min = fieldType.min;
				max = fieldType.max;
				prefix = fieldType.prefix;
				suffix = fieldType.suffix;
				parameters = fieldType.parameters;
				isNullable = fieldType.isNullable;
				canAutoIncrement = fieldType.canAutoIncrement;
				defaultVal = fieldType.defaultVal;
				comment = fieldType.comment;
			}
		}
		/// <summary>
		/// Builds the type clause from Name and the size arguments. With Name "DECIMAL", Parameters
		/// 2, Precision 10 and Scale 2 the result is "DECIMAL(10,2)". With Parameters 1 and
		/// Precision 50 on "VARCHAR" it is "VARCHAR(50)". With Parameters 0 only the name is
		/// returned.
		/// </summary>
		public string Sql
		{
			get
			{
				string sql = name;
				if (parameters > 0)
				{
					sql += "(" + precision;
					if (parameters == 2)
						sql += "," + scale;
					sql += ')';
				}
				return sql;
			}
		}
	}
	
	public class FieldTypeCollection : System.Collections.ICollection
	{
		/// <summary>
		/// Looked up both by upper-cased name and by integer position.
		/// </summary>
		private HashTable types;
		private DataBase db;

		public DataBase Database
		{
			get
			{
				return db;
			}
			set
			{
				db = value;
			}
		}

		public FieldTypeCollection()
		{
			db = null;
			types = new HashTable();
		}
		public FieldTypeCollection(DataBase db)
		{
			this.db = db;
			types = new HashTable();
		}

		public int Count
		{
			get
			{
				return types.Count;
			}
		}

		/// <summary>
		/// The name is upper-cased before the try block, so a null name throws there. Inside the
		/// block, a failed lookup or cast yields null instead of an exception.
		/// </summary>
		public FieldType this[string name]
		{
			get
			{
				name = name.ToUpper();
				try
				{
					FieldType f = (FieldType)(types[name]);
					if (f == null && db != null && db.CompatibleTypes != null)
						f = (FieldType)(db.CompatibleTypes[name]);
					return f;
				}
				catch
				{
					return null;
				}
			}
		}

		public FieldType this[int index]
		{
			get
			{
				if (index > -1 && index < types.Count)
					return (FieldType) types[index];
				return null;
			}
		}

		public FieldType GetFromDataTypeIndex(int index)
		{
			return null;
		}

		public FieldType GetFromDataType(Type dataType)
		{
			return null;
		}

		/// <summary>
		/// Keys are upper-cased to match the indexer. When a type with the same name in any casing
		/// already exists, the new one is ignored and the first one stays.
		/// </summary>
		public void Add(FieldType field)
		{
			string name = field.Name;
			name = name.ToUpper();
			if (types[name] == null)
				types.Add(name, field);
		}
		public void Clear()
		{
			types.Clear();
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
			return new FieldTypeEnumerator(this);
		}

		public void CopyTo(Array a, int index)
		{
			types.CopyTo(a,index);
		}
	}

	/// <summary>
	/// Walks the collection through its integer indexer. Current read before the first MoveNext
	/// asks for index -1 and gets null.
	/// </summary>
	public class FieldTypeEnumerator : System.Collections.IEnumerator
	{
		private int pos;
		private FieldTypeCollection types;

		public FieldTypeEnumerator(FieldTypeCollection types)
		{
			pos = -1;
			this.types = types;
		}

		public object Current
		{
			get
			{
				return types[pos];
			}
		}

		public void Reset()
		{
			pos = -1;
		}

		public bool MoveNext()
		{
			pos++;
			return pos < types.Count;
		}
	}
}
