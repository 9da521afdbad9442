/*
 * Declares the contract each database back end fulfils: identifier quoting, capability flags, the
 * type tables and the calls that read tables, fields, schemas and stored procedures, plus the
 * ArgumentMode and QueryType enums.
 */
using System;
using System.Data.OleDb;
using Dravenex.Database;
using Dravenex.Util;

namespace Dravenex.Database
{
	public enum ArgumentMode { ModeIn, ModeOut, ModeInOut }

	public interface Info
	{
		string Owner
		{
			get;
			set;
		}

		string OpenTag
		{
			get;
		}
		string CloseTag
		{
			get;
		}
		string OpenQuote
		{
			get;
		}
		string CloseQuote
		{
			get;
		}

		bool ReadOnly
		{
			get;
		}
		bool ReadWriteOnly
		{
			get;
		}
		DataBase Database
		{
			get;
			set;
		}
		FieldTypeCollection Types
		{
			get;
		}
		HashTable CompatibleTypes
		{
			get;
		}
		bool SupportKey
		{
			get;
		}
		bool SupportUnique
		{
			get;
		}
		bool SupportNull
		{
			get;
		}
		bool SupportTableRenaming
		{
			get;
		}
		string[] Operators
		{
			get;
		}
		object Schema
		{
			get;
			set;
		}

		FieldCollection GetFields(string tableName);
		TableCollection GetTables(params TableType[] types);
		Table GetTable(string name);
		string[] GetTableNames();
		string[] GetTableNames(params TableType[] types);
		string GetCatalogue();
		System.Collections.ArrayList GetSchemas();
		void GetDatesAndDesc(Table table);
		StoredProcedureCollection GetStoredProcedures(bool system);
		string Format(StoredProcedure p);
		/// <summary>
		/// Table calls this on each row value before writing it into INSERT, UPDATE or DELETE text,
		/// and treats a null result as SQL NULL or as a column to leave out.
		/// </summary>
		object GetValue(object value, Type type);
		string CheckTableName(string name);
	}

	public enum QueryType { Select, Insert, Update, Delete }
}
