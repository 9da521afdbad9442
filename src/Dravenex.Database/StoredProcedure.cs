/*
 * Plain holders for procedure metadata. A StoredProcedure keeps its name, type, return type and an
 * ordered list of variables; StoredProcedureCollection keeps procedures in the order added; a
 * Variable holds a parameter's name, type names, alias and value.
 */
using System;
using System.Collections;

namespace Dravenex.Database
{
	/// <summary>
	/// A stored procedure and its variables (parameters)
	/// </summary>
	public class StoredProcedure
	{
		private DataBase db;
		private string name;
		private string returnType;
		private StoredProcedureType procedureType;
		private ArrayList variables;

		public string Name
		{
			get {return (this.name);}
			set {this.name=value;}
		}
		public StoredProcedureType ProcedureType
		{
			get {return (this.procedureType);}
			set {this.procedureType=value;}
		}
		public string ReturnType
		{
			get {return (this.returnType);}
			set {this.returnType=value;}
		}
		/// <summary>
		/// Gets the variables of the procedure, in order
		/// </summary>
		public ArrayList Variables
		{
			get {return (this.variables);}
		}

		public StoredProcedure(DataBase db)
		{
			this.db=db;
			// The list is made here so Variables is never null; the getter hands out this same
			// list, so callers add variables to it directly.
			this.variables=new ArrayList();
		}
	}

	public class StoredProcedureCollection
	{
		private DataBase db;
		private ArrayList procedures;

		public StoredProcedureCollection(DataBase db)
		{
			this.db=db;
			this.procedures=new ArrayList();
		}
		public int Count
		{
			get {return (this.procedures.Count);}
		}
		public StoredProcedure this[int index]
		{
			get {return ((StoredProcedure)this.procedures[index]);}
		}
		public void Add(StoredProcedure procedure)
		{
			// Duplicates are allowed; the same procedure added twice is listed twice.
			this.procedures.Add(procedure);
		}
		public void Remove(StoredProcedure procedure)
		{
			// ArrayList.Remove drops the first entry equal to the argument and does nothing when
			// there is none.
			this.procedures.Remove(procedure);
		}
	}

	/// <summary>
	/// A variable of a stored procedure or statement
	/// </summary>
	public class Variable
	{
		private DataBase db;
		private string name,typeName,typeText,alias;
		private object value;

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
		public string TypeText
		{
			get {return (this.typeText);}
			set {this.typeText=value;}
		}
		public string Alias
		{
			get {return (this.alias);}
			set {this.alias=value;}
		}
		public object Value
		{
			get {return (this.value);}
			set {this.value=value;}
		}

		public Variable(DataBase db)
		{
			this.db=db;
		}
	}
}
