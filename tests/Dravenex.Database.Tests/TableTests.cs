/*
 * Covers the Table lifecycle on the fixture database. It creates and drops tables from Field
 * lists, commits added, edited and deleted DataRows back as INSERT, UPDATE and DELETE, and
 * rebuilds tables through Clone, Alter and Rename while keeping their data. Rows are edited in the
 * table and reach the database only on Commit, which reports its counts in InsertedRows,
 * UpdatedRows and DeletedRows. Failures in these facts return false or null and leave a message in
 * LastError.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Dravenex.Database;
using Xunit;

namespace Dravenex.Database.Tests
{
	public class TableTests
	{
		/// <summary>
		/// One shared value is used for every DATETIME column, so rows read back can be compared
		/// with Assert.Equal.
		/// </summary>
		private static readonly DateTime born=new DateTime(2026,12,11,6,30,0);

		[Fact]
		public void CreatesAndDropsTables()
		{
			DataBase db=Fixture.NewDataBase();
			Table people=Fixture.NewPeople(db);
			// CreateString follows the field order and puts each constraint after its type.
			Assert.Equal("CREATE TABLE [people] ([id] INTEGER PRIMARY KEY, [name] VARCHAR(20) NOT NULL, [born] DATETIME, [score] DECIMAL(10,2))",people.CreateString);
			Assert.Equal(new[]{"people"},db.Info.GetTableNames());

			Table a=new Table(db,"a"),b=new Table(db,"b");
			a.Fields.AddNoAlter(Fixture.NewField("x","DOUBLE"));
			b.Fields.AddNoAlter(Fixture.NewField("y","MEMO"));
			// AddRange creates every table, and GetTableNames then lists the names in alphabetical
			// order.
			Assert.True(db.Tables.AddRange(new[]{a,b}));
			Assert.True(db.Tables.Exists("B"));
			Assert.Equal(new[]{"a","b","people"},db.Info.GetTableNames());

			// Removing by name through the collection and calling Drop on the table both delete it
			// from the database.
			Assert.True(db.Tables.Remove("a"));
			b.Drop();
			Assert.False(db.Tables.Exists("b"));
			Assert.Equal(new[]{"people"},db.Info.GetTableNames());

			Table bad=new Table(db,"bad");
			bad.Fields.AddNoAlter(Fixture.NewField("x","DOUBLE"));
			// Two fields with the same name make the CREATE fail: Add returns false, Created stays
			// false and the error is kept on the table.
			bad.Fields.AddNoAlter(Fixture.NewField("x","DOUBLE"));
			Assert.False(db.Tables.Add(bad));
			Assert.False(bad.Created);
			Assert.NotNull(bad.LastError);
			Assert.False(db.Tables.Exists("bad"));
			TableCollection more=new TableCollection(db);
			// AddNoAlter fills the collection without touching the database. AddRange then returns
			// false because its first table fails, and bad is still absent.
			more.AddNoAlter(bad);
			more.AddNoAlter(b);
			Assert.False(db.Tables.AddRange(more));
			Assert.False(db.Tables.Exists("bad"));
		}

		[Fact]
		public void WritesEditedRowsBack()
		{
			DataBase db=Fixture.NewDataBase();
			Table people=Fixture.NewPeople(db);
			// Values follow the column order id, name, born, score, with DBNull for the nullable
			// columns.
			people.Rows.Add(1,"O'Neil",born,12.5m);
			people.Rows.Add(2,"Smith",DBNull.Value,DBNull.Value);
			people.Rows.Add(3,"Doe",born,1m);
			Assert.True(people.Commit(),db.LastError);
			Assert.Equal(3,people.InsertedRows);

			people.Rows[0]["score"]=13.25m;
			people.Rows[1]["born"]=born;
			// Row 1 is edited and then deleted, so it counts only as a delete. That gives one
			// update (row 0) and two deletes.
			people.Rows[1].Delete();
			people.Rows[2].Delete();
			Assert.True(people.Commit(),db.LastError);
			Assert.Equal(1,people.UpdatedRows);
			Assert.Equal(2,people.DeletedRows);

			people.Rows[0]["name"]="Changed";
			// Rollback discards the uncommitted edit.
			people.Rollback();
			Assert.Equal("O'Neil",people.Rows[0]["name"]);

			Assert.Equal(1,people.Count);
			// The reader returns the committed data with name at index 1, born at 2 and score at
			// 3. Closing it leaves the database closed.
			var reader=people.CreateDataReader();
			Assert.True(reader.Read());
			Assert.Equal("O'Neil",reader.GetValue(1));
			Assert.Equal(born,reader.GetValue(2));
			Assert.Equal(13.25m,reader.GetValue(3));
			Assert.False(reader.Read());
			reader.Close();
			Assert.False(db.IsOpened());

			people.Rows.Add(4,DBNull.Value,born,1m);
			people.Rows.Add(5,"Lee",born,1m);
			// The null name breaks the NOT NULL rule, so Commit returns false and the failed row
			// stays in the Added state.
			Assert.False(people.Commit());
			Assert.Equal(2,people.Count);
			Assert.Equal(DataRowState.Added,people.Rows[1].RowState);
		}

		[Fact]
		public void DeletesARowByItsWholeKey()
		{
			DataBase db=Fixture.NewDataBase();
			db.sqlExecute("CREATE TABLE [m] ([a] INTEGER, [b] INTEGER, PRIMARY KEY ([a],[b]))");
			db.sqlExecute("INSERT INTO [m] VALUES (1,1)");
			db.sqlExecute("INSERT INTO [m] VALUES (1,2)");
			Table m=db.Tables["m"];
			// With a two-column key, the delete has to match both a and b, since both rows share
			// a=1. One row remains.
			m.Rows[0].Delete();
			Assert.True(m.Commit(),db.LastError);
			Assert.Equal(1,m.Count);
		}

		[Fact]
		public void ATableWithoutKeyFindsItsRowsByAllTheirOldValues()
		{
			DataBase db=Fixture.NewDataBase();
			db.sqlExecute("CREATE TABLE [log] ([at] DATETIME, [what] VARCHAR(10), [ok] BIT)");
			Table log=db.Tables["log"];
			log.Rows.Add(born,"a",true);
			log.Rows.Add(born,"b",false);
			Assert.True(log.Commit(),db.LastError);
			// ClearDataSet reloads the rows. With no key, the following UPDATE and DELETE find
			// their rows by every original value, including the DATETIME and BIT ones.
			log.ClearDataSet();
			log.Rows[1]["what"]="c";
			log.Rows[0].Delete();
			Assert.True(log.Commit(),db.LastError);
			Assert.Equal(1,log.UpdatedRows);
			Assert.Equal(1,log.DeletedRows);
			log.ClearDataSet();
			// Only the updated second row remains.
			Assert.Equal(new object[]{born,"c",false},log.Rows.Cast<DataRow>().Single().ItemArray);
		}

		[Fact]
		public void ClonesAltersAndRenamesTables()
		{
			DataBase db=Fixture.NewDataBase();
			Table people=Fixture.NewPeople(db);
			people.Rows.Add(1,"Ann",born,2.5m);
			people.Rows.Add(2,"Bob",DBNull.Value,DBNull.Value);
			Assert.True(people.Commit(),db.LastError);

			// Clone copies the structure and the rows under the new name and registers the copy in
			// db.Tables.
			Table copy=db.Tables.Clone(people,"copy");
			Assert.Same(copy,db.Tables["copy"]);
			Assert.Equal(2,copy.Count);
			Assert.Equal(people.CreateString.Replace("[people]","[copy]"),copy.CreateString);

			Field score=people.Fields["score"];
			Field total=Fixture.NewField("total","VARCHAR",12);
			total.Unique=true;
			// Alter replaces score with a unique VARCHAR(12). The definition read back shows id as
			// NOT NULL, 2.5 converted to "2.5", nulls kept and id read as long.
			db.Tables.Alter(people,score,total);
			Table altered=db.Tables["people"];
			Assert.Equal("CREATE TABLE [people] ([id] INTEGER NOT NULL PRIMARY KEY, [name] VARCHAR(20) NOT NULL, [born] DATETIME, [total] VARCHAR(12) UNIQUE)",db.Info.GetTable("people").CreateString);
			Assert.Equal(new[]{"copy","people"},db.Info.GetTableNames());
			Assert.Equal(new object[]{1L,"Ann",born,"2.5"},altered.Rows[0].ItemArray);
			Assert.Equal(new object[]{2L,"Bob",DBNull.Value,DBNull.Value},altered.Rows[1].ItemArray);

			// Rename moves both the database table and the collection entry.
			Table renamed=db.Tables.Rename(copy,"renamed");
			Assert.Same(renamed,db.Tables["renamed"]);
			Assert.Null(db.Tables["copy"]);
			Assert.Equal(new[]{"people","renamed"},db.Info.GetTableNames());
			Assert.Equal(2,Fixture.CountRows(db,"SELECT COUNT(*) FROM [renamed]"));
			// Making born NOT NULL fails because a row holds null there, so Alter returns null and
			// the table keeps both rows.
			Assert.Null(db.Tables.Alter(renamed,renamed.Fields["born"],Fixture.NewField("born","DATETIME",allowNull:false)));
			Assert.Equal(2,Fixture.CountRows(db,"SELECT COUNT(*) FROM [renamed]"));
		}

		[Fact]
		public void AltersWithADecimalPointUnderAnyCulture()
		{
			DataBase db=Fixture.NewDataBase();
			db.sqlExecute("CREATE TABLE [n] ([x] DOUBLE, [y] DECIMAL(5,2))");
			db.sqlExecute("INSERT INTO [n] VALUES (2.5,1.25)");
			Table n=db.Tables["n"];
			CultureInfo culture=CultureInfo.CurrentCulture;
			// Under a culture with a comma decimal separator, converting 1.25 to text must still
			// give "1.25". The finally block restores the culture for the other tests.
			CultureInfo.CurrentCulture=new CultureInfo("fr-FR");
			try
			{
				db.Tables.Alter(n,n.Fields["y"],Fixture.NewField("z","VARCHAR",8));
			}
			finally
			{
				CultureInfo.CurrentCulture=culture;
			}
			// The untouched column x keeps its double value.
			Assert.Equal(new object[]{2.5,"1.25"},db.Tables["n"].Rows[0].ItemArray);
		}
	}
}
