/*
 * Checks that DataBase.FieldTypes and DataBase.Info change with the provider named in the
 * connection string. The facts cover type lookup by name or alias, SQL rendering of precision and
 * scale, operators, supported features, value conversion, table-name shortening and
 * stored-procedure call formatting. Each fact builds its databases through Fixture. Some facts
 * also create tables to show how a provider reports keys or refuses writes.
 */
using System;
using System.Linq;
using Dravenex.Database;
using Xunit;

namespace Dravenex.Database.Tests
{
	public class InfoTests
	{
		[Fact]
		public void FollowsEachProvidersRules()
		{
			// Aliases resolve to a canonical type, so "char" gives VARCHAR and LONGVARCHAR gives
			// MEMO, while an unknown name gives null. Copying a FieldType and setting Precision
			// and Scale is what adds "(20)" or "(10,2)" to Sql.
			DataBase access=Fixture.NewDataBase();
			Assert.Equal("Boolean",access.FieldTypes["BIT"].Text);
			Assert.Equal("MEMO",access.FieldTypes["MEMO"].Name);
			Assert.Equal("VARCHAR(20)",new FieldType(access.FieldTypes["VARCHAR"]){Precision=20}.Sql);
			Assert.Equal("DECIMAL(10,2)",new FieldType(access.FieldTypes["DECIMAL"]){Precision=10,Scale=2}.Sql);
			Assert.True(new FieldType(access.FieldTypes["INTEGER"]).CanAutoIncrement);
			Assert.Equal("VARCHAR",access.FieldTypes["char"].Name);
			Assert.Equal("MEMO",access.FieldTypes["LONGVARCHAR"].Name);
			Assert.Null(access.FieldTypes["NONE"]);
			Assert.DoesNotContain("Is",access.Info.Operators);
			// This default provider returns null for both the catalogue and the schemas, not empty
			// lists.
			Assert.Null(access.Info.GetCatalogue());
			Assert.Null(access.Info.GetSchemas());
			Assert.False(access.Info.SupportTableRenaming);

			// Owner comes back as the User ID in upper case. MEMO is not a type here, and "Is Not"
			// is among the operators.
			DataBase sql=Fixture.NewDataBase("Provider=SQLOLEDB;User ID=sa;Data Source=");
			Assert.Null(sql.FieldTypes["MEMO"]);
			Assert.Equal("SA",sql.Info.Owner);
			Assert.Contains("Is Not",sql.Info.Operators);
			Assert.Equal(new object[]{"main"},sql.Info.GetSchemas().ToArray());
			// GetValue converts both ways: true is written as 1 here, a long 1 reads back as true
			// on the default database, and DBNull becomes null whatever the target type.
			Assert.Equal(1,sql.Info.GetValue(true,typeof(bool)));
			Assert.Equal(true,access.Info.GetValue(1L,typeof(bool)));
			Assert.Null(access.Info.GetValue(DBNull.Value,typeof(int)));
			Assert.True(sql.Info.SupportKey && sql.Info.SupportUnique && sql.Info.SupportNull);
		}

		[Fact]
		public void DBaseHasItsOwnTypesNoKeysAndShortNames()
		{
			// With these extended properties the type list shrinks to six names in this order, and
			// wider names map onto them, so VARCHAR(30) is emitted as CHAR(30).
			DataBase db=Fixture.NewDataBase(Fixture.Jet,";Extended Properties=dBASE IV");
			Assert.Equal("CHAR,DATE,FLOAT,LOGICAL,MEMO,OLEOBJECT",string.Join(",",db.FieldTypes.Cast<FieldType>().Select(t=>t.Name)));
			Assert.Equal("CHAR",db.FieldTypes["VARCHAR"].Name);
			Assert.Equal("LOGICAL",db.FieldTypes["BIT"].Name);
			Assert.Equal("DATE",db.FieldTypes["DATETIME"].Name);

			// CheckTableName upper-cases the name here, and CreateString leaves out the key and
			// NOT NULL flags set on id.
			Table table=new Table(db,db.Info.CheckTableName("clients"));
			table.Fields.AddNoAlter(Fixture.NewField("id","FLOAT",key:true,allowNull:false));
			table.Fields.AddNoAlter(Fixture.NewField("name","VARCHAR",30));
			Assert.Equal("CREATE TABLE [CLIENTS] ([id] FLOAT, [name] CHAR(30))",table.CreateString);
			Assert.True(db.Tables.Add(table),db.LastError);
			db.sqlExecute("CREATE TABLE [abcdefg1] ([x] FLOAT)");
			// With abcdefg1 taken, a ten-letter name is cut to seven characters plus a digit, and
			// the digit moves on to 2 to avoid the clash.
			Assert.Equal("abcdefg2",db.Info.CheckTableName("abcdefghij"));

			db.sqlExecute("CREATE TABLE [k] ([id] INTEGER PRIMARY KEY NOT NULL)");
			// The field was created with PRIMARY KEY NOT NULL, yet reading it back through
			// GetFields reports no key, no unique flag and nulls allowed.
			Field id=db.Info.GetFields("k")["id"];
			Assert.False(id.Key || id.Unique);
			Assert.True(id.AllowNull);
		}

		[Fact]
		public void ExcelIsReadOnly()
		{
			// The sheet can be created, but removing it, dropping it or adding another table all
			// fail, and the table list stays as it was.
			DataBase db=Fixture.NewDataBase("Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0\";Data Source=");
			db.sqlExecute("CREATE TABLE [Sheet1$] ([a] VARCHAR(5))");
			Assert.Equal(new[]{"Sheet1$"},db.Info.GetTableNames(TableType.Table));
			Table sheet=db.Tables["Sheet1$"];
			Assert.False(db.Tables.Remove(sheet));
			sheet.Drop();
			Assert.Equal("Read only operation allowed",sheet.LastError);
			// Exists matches table names without regard to case.
			Assert.True(db.Tables.Exists("sheet1$"));

			Table table=new Table(db,"t");
			table.Fields.AddNoAlter(Fixture.NewField("a","VARCHAR",5));
			Assert.False(db.Tables.Add(table));
			Assert.Equal("Read only operation allowed",table.LastError);
			Assert.Equal(new[]{"Sheet1$"},db.TableNames);
		}

		[Fact]
		public void ListsStoredProceduresAndFormatsTheirCall()
		{
			DataBase db=Fixture.NewDataBase("Provider=SQLOLEDB;Data Source=");
			Assert.Equal(0,db.Info.GetStoredProcedures(true).Count);

			StoredProcedure p=new StoredProcedure(db);
			p.Name="sp_find";
			// With no variables the call is only EXECUTE followed by the name.
			Assert.Equal("EXECUTE sp_find",db.Info.Format(p));
			Variable name=new Variable(db){Name="@name",TypeName="varchar",Value="O'Neil"};
			Variable count=new Variable(db){Name="@count",TypeName="INTEGER",Alias="n"};
			Variable other=new Variable(db){Name="@x",TypeName="GEOGRAPHY"};
			p.Variables.Add(name);
			p.Variables.Add(count);
			p.Variables.Add(other);
			// Each argument is written by its type: varchar as a quoted literal with the
			// apostrophe doubled, INTEGER with an Alias as ?n?, and an unlisted type as its ?name?
			// inside double quotes.
			Assert.Equal("EXECUTE sp_find 'O''Neil',?n?,\"?@x?\"",db.Info.Format(p));
			// A database added to a DataBaseCollection over a new Jet file formats the same
			// procedure as an empty string.
			Assert.Equal("",new DataBaseCollection().Add("a",Fixture.Jet+Fixture.NewFile()).Info.Format(p));
		}
	}
}
