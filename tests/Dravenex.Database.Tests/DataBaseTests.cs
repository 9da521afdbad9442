/*
 * Tests for DataBase on a new SQLite file: opening, running SQL, reporting failures through
 * LastError, how a reader keeps a connection it opened, choosing the Info class from the provider,
 * and reading tables, views and fields back.
 */
using System;
using System.Data;
using System.Linq;
using Dravenex.Database;
using Xunit;

namespace Dravenex.Database.Tests
{
	public class DataBaseTests
	{
		[Fact]
		public void OpensAndRunsSql()
		{
			DataBase db=Fixture.NewDataBase();
			Assert.True(db.Open());
			// Open returns false when the connection is already open.
			Assert.False(db.Open());
			Assert.True(db.IsOpened());
			Assert.True(db.sqlExecute("CREATE TABLE [t] ([id] INTEGER, [name] VARCHAR(10))"));
			Assert.True(db.sqlExecute("INSERT INTO [t] VALUES (1,'a')"));
			Assert.True(db.sqlExecute("INSERT INTO [t] VALUES (2,'b')"));
			Assert.True(db.sqlExecute("UPDATE [t] SET [name]='c'"));
			Assert.Equal(2,db.AffectedRows);
			// SQLite returns integers as long, hence 2L.
			Assert.Equal(2L,db.sqlExecuteScalar("SELECT MAX([id]) FROM [t]"));
			var reader=db.sqlSelect("SELECT [name] FROM [t] ORDER BY [id]",CommandBehavior.Default);
			Assert.True(reader.Read());
			Assert.Equal("c",reader.GetValue(0));
			reader.Close();
			db.Close();
			Assert.True(db.IsClosed());

			// These calls run on a closed database; each failure gives false or null, with
			// SQLite's message in LastError.
			Assert.False(db.sqlExecute("INSERT INTO [none] VALUES (1)"));
			Assert.Contains("no such table",db.LastError);
			Assert.Null(db.sqlExecuteScalar("SELECT [x] FROM [t]"));
			Assert.Contains("no such column",db.LastError);
			Assert.Null(db.sqlSelect("SELEC 1",CommandBehavior.Default));
			Assert.Contains("syntax error",db.LastError);
		}

		[Fact]
		public void AReaderKeepsTheConnectionItOpenedUntilItCloses()
		{
			DataBase db=Fixture.NewDataBase();
			// Values bind in order to the ? marks; the reader opened the connection, so closing
			// the reader closes it again.
			var reader=db.sqlSelect("SELECT ? || ?",new[]{"a","b"});
			Assert.True(db.IsOpened());
			Assert.True(reader.Read());
			Assert.Equal("ab",reader.GetValue(0));
			reader.Close();
			Assert.False(db.IsOpened());
			// A statement on a closed database leaves it closed afterwards.
			Assert.True(db.sqlExecute("SELECT 1"));
			Assert.False(db.IsOpened());

			// The file's folder does not exist, so Open fails and sets LastError.
			DataBase bad=new DataBaseCollection().Add("bad",Fixture.Jet+"/none/x.db");
			Assert.False(bad.Open());
			Assert.NotNull(bad.LastError);
		}

		[Theory]
		[InlineData("Provider=SQLOLEDB.1;Data Source=",typeof(SqlServerInfo))]
		[InlineData("Provider=SQLNCLI11;Data Source=",typeof(SqlServerInfo))]
		[InlineData("Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0;HDR=YES\";Data Source=",typeof(ExcelInfo))]
		[InlineData("Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=dBASE IV;Data Source=",typeof(DBInfo))]
		[InlineData("Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=Text;Data Source=",typeof(JetInfo))]
		[InlineData(Fixture.Jet,typeof(AccessInfo))]
		[InlineData("Provider=MSDAORA;Data Source=",typeof(OleDbInfo))]
		public void ChoosesTheInfoByProvider(string connectionString,Type info)
		{
			// The Info class follows the provider and, for Jet and ACE, the Extended Properties:
			// Excel, dBASE and Text each get their own class, plain Jet gets AccessInfo, and an
			// unknown provider gets OleDbInfo.
			DataBase db=new DataBaseCollection().Add("x",connectionString+Fixture.NewFile(),false);
			Assert.IsType(info,db.Info);
			Assert.Same(db,db.Info.Database);
			Assert.Equal("[",db.OpenTag);
		}

		[Fact]
		public void ANewConnectionStringDropsWhatWasBuiltFromTheOldOne()
		{
			DataBase db=Fixture.NewDataBase();
			Fixture.NewPeople(db);
			Info info=db.Info;
			// A new connection string replaces Info and clears the tables and field types built
			// from the old one.
			db.ConnectionString="Provider=SQLOLEDB;Data Source="+Fixture.NewFile();
			Assert.NotSame(info,db.Info);
			Assert.Empty(db.Tables);
			Assert.Null(db.FieldTypes["MEMO"]);
		}

		[Fact]
		public void ReadsTheSchema()
		{
			DataBase db=Fixture.NewDataBase();
			db.sqlExecute("CREATE TABLE [b] ([id] INTEGER PRIMARY KEY, [code] VARCHAR(8) UNIQUE, [note] VARCHAR, [price] DECIMAL(10,2), [ok] BIT, [at] DATETIME)");
			db.sqlExecute("CREATE TABLE [a] ([x] DOUBLE)");
			db.sqlExecute("CREATE VIEW [v] AS SELECT [x] FROM [a]");

			// Table names come back sorted and without views, which are asked for separately by
			// TableType.
			Assert.Equal(new[]{"a","b"},db.Info.GetTableNames());
			Assert.Equal(new[]{"a","b"},db.TableNames);
			Assert.Equal(new[]{"v"},db.Info.GetTableNames(TableType.View));
			Assert.Equal(new[]{"a","b","v"},db.Info.GetTables(TableType.Table,TableType.View).Cast<Table>().Select(t=>t.Name));
			Assert.Equal(3,db.Tables.Count);
			// Tables includes the view, and lookup by name ignores case.
			Assert.True(db.Tables["V"].IsView);

			FieldCollection fields=db.Info.GetFields("b");
			Assert.Equal("id,code,note,price,ok,at",string.Join(",",fields.Cast<Field>().Select(f=>f.Name)));
			// A VARCHAR with no declared length is reported as MEMO.
			Assert.Equal("INTEGER,VARCHAR,MEMO,DECIMAL,BIT,DATETIME",string.Join(",",fields.Cast<Field>().Select(f=>f.TypeName)));
			Assert.True(fields["id"].Key);
			// The INTEGER PRIMARY KEY is unique and not nullable; "code" is unique through its
			// single-column UNIQUE index without being a key.
			Assert.True(fields["id"].Unique);
			Assert.False(fields["id"].AllowNull);
			Assert.False(fields["code"].Key);
			Assert.True(fields["code"].Unique);
			Assert.True(fields["code"].AllowNull);
			// Precision takes the declared length, 8, and for DECIMAL(10,2) it is 10, with scale
			// 2.
			Assert.Equal(8,fields["code"].Precision);
			Assert.False(fields["note"].Unique);
			Assert.True(fields["note"].AllowNull);
			Assert.Equal(10,fields["price"].Precision);
			Assert.Equal(2,fields["price"].Scale);

			Table b=db.Info.GetTable("b");
			Assert.Same(b,b.Fields["CODE"].Table);
			// The statement is rebuilt from the fields, so the key gets NOT NULL and "note"
			// becomes MEMO.
			Assert.Equal("CREATE TABLE [b] ([id] INTEGER NOT NULL PRIMARY KEY, [code] VARCHAR(8) UNIQUE, [note] MEMO, [price] DECIMAL(10,2), [ok] BIT, [at] DATETIME)",b.CreateString);

			Table loaded=new Table(db,"B");
			loaded.Load();
			// Loading "B" takes the stored name "b" and leaves the connection closed.
			Assert.Equal("b",loaded.Name);
			Assert.Equal(6,loaded.Fields.Count);
			Assert.False(db.IsOpened());
			Assert.Empty(db.Info.GetFields("none"));
		}
	}
}
