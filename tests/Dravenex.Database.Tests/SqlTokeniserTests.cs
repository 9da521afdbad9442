/*
 * Exercises SqlTokeniser in both directions. Parse splits SQL text into typed tokens that Sql()
 * joins back, and the Set, Get and Remove methods build or edit INSERT, UPDATE, DELETE and SELECT
 * statements token by token. NewTokeniser attaches a database holding the fixture's people table,
 * which lets bare column names be recognised as fields and bracketed on output. A tokeniser with
 * no Database parses the same text but rebuilds to null. Variables are written as ?name?, and
 * GetVariables lists them in the order they appear.
 */
using System;
using System.Linq;
using Dravenex.Database;
using Xunit;

namespace Dravenex.Database.Tests
{
	public class SqlTokeniserTests
	{
		private static SqlTokeniser NewTokeniser()
		{
			DataBase db=Fixture.NewDataBase();
			Fixture.NewPeople(db);
			SqlTokeniser tokeniser=new SqlTokeniser();
			// Database is set before any Parse or Set call so that names can be checked against
			// the columns of people.
			tokeniser.Database=db;
			return tokeniser;
		}

		[Fact]
		public void ReadsAndRebuildsSql()
		{
			SqlTokeniser tokeniser=NewTokeniser();
			const string sql="SELECT * FROM [people] WHERE [name] = 'x' AND id >= ?low? OR score NOT IN (1, 2.5) AND born <> '?day?'";
			Assert.Equal(0,tokeniser.Parse(sql));
			// The rebuilt text differs from the input only in the brackets added around bare
			// fields. Literals, ?low?, NOT IN and spacing are all kept.
			Assert.Equal(sql.Replace("id >=","[id] >=").Replace("score","[score]").Replace("born","[born]"),tokeniser.Sql());
			Assert.Equal(new[]{"name","id","score","born"},tokeniser.SelectTokens(SqlTokenType.Field).Select(t=>t.Value));
			Assert.Equal("people",tokeniser.SelectTokens(SqlTokenType.Table).Single().Value);
			Assert.Single(tokeniser.SelectTokens(SqlTokenType.NotIn));
			Assert.Single(tokeniser.SelectTokens(SqlTokenType.GreaterEqual));
			Assert.Single(tokeniser.SelectTokens(SqlTokenType.Star));
			// The quoted '?day?' still counts as a variable, listed after low.
			Assert.Equal(new[]{"low","day"},tokeniser.GetVariables());
			// Verb is the statement's first keyword in title case.
			Assert.Equal("Select",tokeniser.Verb);

			// A newline after FROM, a NOT before a condition and an empty literal all round-trip
			// unchanged.
			const string edge="SELECT * FROM\n[people] WHERE NOT [name] = '' AND [id] = 1";
			Assert.Equal(0,tokeniser.Parse(edge));
			Assert.Equal(edge,tokeniser.Sql());
			Assert.Equal(new[]{"name","id"},tokeniser.SelectTokens(SqlTokenType.Field).Select(t=>t.Value));

			// Without a Database, Parse still returns 0 but Sql() gives null.
			Assert.Equal(0,new SqlTokeniser().Parse(sql));
			Assert.Null(new SqlTokeniser().Sql());
		}

		[Fact]
		public void NamesTokenTypes()
		{
			// GetType ignores case and accepts two-word keywords, and a word it does not know maps
			// to Unknown. GetName returns the title-case spelling, while a token built from a type
			// alone holds the upper-case keyword as its Value.
			Assert.Equal(SqlTokenType.NotBetween,SqlToken.GetType("not between"));
			Assert.Equal(SqlTokenType.Insert,SqlToken.GetType("Insert Into"));
			Assert.Equal(SqlTokenType.Unknown,SqlToken.GetType("nothing"));
			Assert.Equal("Is Not",SqlToken.GetName("IS NOT"));
			Assert.Equal("Like",SqlToken.GetName("LIKE"));
			Assert.Equal("ORDER BY",new SqlToken(SqlTokenType.OrderBy).Value);
		}

		[Fact]
		public void EditsAnUpdate()
		{
			SqlTokeniser tokeniser=NewTokeniser();
			// Verb accepts any case and reads back in title case. Table, fields and conditions are
			// then set in that order.
			tokeniser.Verb="update";
			tokeniser.SetTable("people");
			// With literal true the value appears quoted in the SQL, and GetField later returns it
			// without quotes, with literal set and variable cleared.
			tokeniser.SetField("name",true,null,"'Ann'");
			tokeniser.SetField("score",false,null,"2.5");
			// The first condition takes a null connector and later ones name And or Or. Operators
			// are written in upper case in both the SQL and op.
			tokeniser.SetWhere(null,false,"id","=",null,"1");
			tokeniser.SetWhere("And",false,"born","Is",null,"NULL");
			Assert.Equal("UPDATE [people] SET [name]='Ann', [score]=2.5 WHERE [id] = 1 AND [born] IS NULL",tokeniser.Sql());
			Assert.Equal("Update",tokeniser.Verb);
			Assert.Equal(new[]{"name","score"},tokeniser.GetFields());
			bool literal=false,variable=true;
			Assert.Equal("Ann",tokeniser.GetField("name",ref literal,ref variable));
			Assert.True(literal);
			Assert.False(variable);
			string boolean=null,op=null;
			Assert.Equal("NULL",tokeniser.GetWhere("born",ref boolean,ref literal,ref variable,ref op));
			Assert.Equal("And",boolean);
			Assert.Equal("IS",op);
			tokeniser.Reset();
			// GetWheres, read here after Reset, lists the condition fields in the order they were
			// set.
			Assert.Equal(new[]{"id","born"},tokeniser.GetWheres());

			// Removing the first condition also drops the connector of the one that becomes first.
			tokeniser.RemoveWhere("id");
			tokeniser.RemoveField("name");
			Assert.Equal("UPDATE [people] SET [score]=2.5 WHERE [born] IS NULL",tokeniser.Sql());

			DataBase db=tokeniser.Database;
			db.sqlExecute("INSERT INTO [people] ([id],[name]) VALUES (1,'Bob')");
			// The built statement runs against a table holding one row and updates exactly that
			// row.
			Assert.True(db.sqlExecute(tokeniser.Sql()),db.LastError);
			Assert.Equal(1,db.AffectedRows);
		}

		[Fact]
		public void EditsAnInsert()
		{
			SqlTokeniser tokeniser=NewTokeniser();
			tokeniser.Verb="INSERT";
			tokeniser.SetTable("people");
			tokeniser.SetField("id",false,null,"7");
			tokeniser.SetField("name",true,"who",null);
			tokeniser.SetField("score",false,null,"1.5");
			// A variable with literal true is written as '?who?'. GetField returns the variable
			// name and sets both flags.
			Assert.Equal("INSERT INTO [people] ([id], [name], [score]) VALUES (7, '?who?', 1.5)",tokeniser.Sql());
			bool literal=false,variable=false;
			Assert.Equal("who",tokeniser.GetField("name",ref literal,ref variable));
			Assert.True(literal && variable);
			Assert.Equal("1.5",tokeniser.GetField("score",ref literal,ref variable));
			// Only the variable is reported here, not the literal values.
			Assert.Equal(new[]{"who"},tokeniser.GetVariables());

			tokeniser.RemoveField("name");
			Assert.Equal(new[]{"id","score"},tokeniser.GetFields());
			// SetTable on an already built statement swaps the table name, and the column and
			// value lists stay aligned after the removal.
			tokeniser.SetTable("other");
			Assert.Equal("INSERT INTO [other] ([id], [score]) VALUES (7, 1.5)",tokeniser.Sql());
		}

		[Fact]
		public void SetsConditionsBeforeOrderByAndReplacesAFieldsOwn()
		{
			SqlTokeniser tokeniser=NewTokeniser();
			Assert.Equal(0,tokeniser.Parse("SELECT * FROM [people] WHERE [id] = 1 ORDER BY [name]"));
			// New conditions are placed before ORDER BY. Setting a field that already has a
			// condition replaces it in place, so id = 1 becomes id = 2, and the second born
			// condition replaces the first along with its connector.
			tokeniser.SetWhere("And",false,"born","Is",null,"NULL");
			tokeniser.SetWhere(null,false,"id","=",null,"2");
			tokeniser.SetWhere("Or",false,"born","Is Not",null,"NULL");
			Assert.Equal("SELECT * FROM [people] WHERE [id] = 2 OR [born] IS NOT NULL ORDER BY [name]",tokeniser.Sql());
		}

		[Fact]
		public void EditsADeletesWhere()
		{
			SqlTokeniser tokeniser=NewTokeniser();
			tokeniser.Verb="Delete";
			tokeniser.SetTable("people");
			tokeniser.SetWhere(null,false,"id","Between",null,"1 AND 5");
			tokeniser.SetWhere("Or",true,"name","Not In",null,"('a', 'b')");
			// The field "none" is not a column of people, and no condition for it appears in the
			// output.
			tokeniser.SetWhere("And",false,"none","=",null,"1");
			Assert.Equal("DELETE FROM [people] WHERE [id] BETWEEN 1 AND 5 OR [name] NOT IN ('a', 'b')",tokeniser.Sql());
			bool literal=false,variable=false;
			string boolean=null,op=null;
			Assert.Equal("1 AND 5",tokeniser.GetWhere("id",ref boolean,ref literal,ref variable,ref op));
			Assert.Equal("('a', 'b')",tokeniser.GetWhere("name",ref boolean,ref literal,ref variable,ref op));
			// op holds the operator in upper case, as written in the SQL.
			Assert.Equal("NOT IN",op);

			tokeniser.RemoveWhere("id");
			Assert.Equal("DELETE FROM [people] WHERE [name] NOT IN ('a', 'b')",tokeniser.Sql());
			tokeniser.RemoveWhere("name");
			// Once the last condition is gone the WHERE keyword goes too, leaving a trailing
			// space.
			Assert.Equal("DELETE FROM [people] ",tokeniser.Sql());
			tokeniser.Verb="select";
			// Here Verb reads back empty after being set to "select".
			Assert.Equal("",tokeniser.Verb);
		}
	}
}
