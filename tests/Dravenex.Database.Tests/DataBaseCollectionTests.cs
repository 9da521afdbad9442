/*
 * Tests for a DataBaseCollection of named connections: adding, renaming clashing names, lookups by
 * name and position, removal, provider support flags, saving and loading the list as XML, and
 * editing through the Data Links dialog. The dialog tests call Answer before Edit because the
 * dialog is modal, so only the already-running timer can press its buttons.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Dravenex.Database;
using Xunit;

namespace Dravenex.Database.Tests
{
	public class DataBaseCollectionTests
	{
		[Fact]
		public void AddsRemovesAndFindsNamedConnections()
		{
			DataBaseCollection dbs=new DataBaseCollection();
			// Adding under a name already present, without the copy flag, gives back the existing
			// entry with its connection string replaced, not a second entry.
			DataBase a=dbs.Add("a",Fixture.Jet+"a.db");
			dbs.Add("a",Fixture.Jet+"a2.db");
			Assert.Same(a,dbs["a"]);
			Assert.Equal(Fixture.Jet+"a2.db",a.ConnectionString);

			// With the copy flag, "A" clashes with "a" regardless of case, and the new entry is
			// numbered upward: "Copy of A", "Copy (2) of A", then "Copy (3) of a" in the added
			// object's own case.
			Assert.Equal("Copy of A",dbs.Add("A",Fixture.Jet+"b.db",true).Name);
			Assert.Equal("Copy (2) of A",dbs.Add("A",Fixture.Jet+"c.db",true).Name);
			DataBase d=new DataBase();
			d.Name="a";
			dbs.Add(d,true);
			Assert.Equal("Copy (3) of a",d.Name);
			Assert.Equal(4,dbs.Count);
			Assert.Equal("Copy of A",dbs[1].Name);
			// Positions start at 0 in insertion order, and an index past the end gives null rather
			// than throwing.
			Assert.Null(dbs[4]);

			Assert.True(dbs.Exists("a"));
			// By default Exists matches case; passing true ignores it.
			Assert.False(dbs.Exists("copy of a"));
			Assert.True(dbs.Exists("copy of a",true));
			Assert.Same(a,dbs.Remove("a"));
			Assert.Null(dbs.Remove("a"));
			// Once "a" is removed, position 1 holds "Copy (2) of A", which Remove returns.
			Assert.Equal("Copy (2) of A",dbs.Remove(1).Name);
			dbs.Remove(d);
			Assert.Equal("Copy of A",((DataBase)Assert.Single(dbs)).Name);
		}

		[Fact]
		public void SupportsEveryDatabaseUnlessLimitedToJetAndSqlServer()
		{
			DataBaseCollection dbs=new DataBaseCollection();
			// Every provider is accepted by default, and a null DataBase never is.
			Assert.True(dbs.IsSupportedDatabase("Provider=MSDAORA;Data Source=x"));
			Assert.False(dbs.IsSupportedDatabase((DataBase)null));
			dbs.DB_MANAGER_FULL_DB_SUPPORT=false;
			Assert.False(dbs.IsSupportedDatabase("Provider=MSDAORA;Data Source=x"));
			Assert.True(dbs.IsSupportedDatabase(dbs.Add("j",Fixture.Jet+"x.db")));
			Assert.True(dbs.IsSupportedDatabase("Provider=SQLNCLI11;Data Source=x"));
			dbs.DB_MANAGER_SQL_SUPPORT=false;
			Assert.False(dbs.IsSupportedDatabase("Provider=SQLOLEDB;Data Source=x"));
		}

		[Fact]
		public void SavesAndLoadsTheList()
		{
			string path=Fixture.NewFile()+".xdb";
			DataBaseCollection dbs=new DataBaseCollection();
			dbs.Add("first",Fixture.Jet+"1.db;Extended Properties=\"dBASE IV;\"");
			dbs.Add("second","Provider=SQLOLEDB;Data Source=server;User ID=sa");
			Assert.True(dbs.SaveToFile(path),dbs.LastError);
			dbs.Remove("first");
			// A second save overwrites the first, so the file holds only "second".
			Assert.True(dbs.SaveToFile(path),dbs.LastError);

			DataBaseCollection loaded=new DataBaseCollection();
			loaded.Add("stale",Fixture.Jet+"s.db");
			// Loading replaces the whole list, dropping "stale", and picks each entry's Info from
			// its provider.
			loaded.LoadFromFile(path);
			Assert.Single(loaded);
			Assert.Equal("Provider=SQLOLEDB;Data Source=server;User ID=sa",loaded["second"].ConnectionString);
			Assert.IsType<SqlServerInfo>(loaded["second"].Info);

			dbs.Folder=Path.GetTempPath()+Guid.NewGuid().ToString("N");
			Assert.True(dbs.Save(),dbs.LastError);
			loaded.Folder=dbs.Folder;
			loaded.Load();
			Assert.Equal("second",loaded[0].Name);
		}

		[Fact]
		public void LoadingABrokenFileLeavesAnEmptyListAndAFailedSaveSaysWhy()
		{
			string path=Fixture.NewFile();
			// The XML is cut off mid-element; loading it still empties the list.
			File.WriteAllText(path,"<datasources><database");
			DataBaseCollection dbs=new DataBaseCollection();
			dbs.Add("a",Fixture.Jet+"a.db");
			dbs.LoadFromFile(path);
			Assert.Empty(dbs);

			dbs.Add("a",Fixture.Jet+"a.db");
			// The parent folder does not exist, so the save fails and LastError carries the
			// reason.
			Assert.False(dbs.SaveToFile(Path.Combine(Fixture.NewFile(),"none","database.xdb")));
			Assert.NotNull(dbs.LastError);
		}

		/// <summary>
		/// Answers the Data Links dialog once it is open: types text (unless null) and presses OK or Cancel
		/// </summary>
		private static Timer Answer(string text,bool ok)
		{
			// A Windows Forms timer ticks on the UI thread, so it fires inside the dialog's modal
			// loop; it stops on the first open form, so it answers only once.
			Timer timer=new Timer();
			timer.Interval=50;
			timer.Tick+=delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					timer.Stop();
					if (text!=null)
						form.Controls["connectionString"].Text=text;
					((Button)(ok?form.AcceptButton:form.CancelButton)).PerformClick();
					return;
				}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void EditsConnectionsInTheDataLinksDialog()
		{
			DataBaseCollection dbs=new DataBaseCollection();
			string file=Fixture.NewFile();
			Answer(Fixture.Jet+file,true);
			// An empty name creates a new entry named "connexion_" plus digits and adds it to the
			// collection.
			DataBase db=dbs.Edit("",IntPtr.Zero);
			Assert.Matches("^connexion_[0-9]+$",db.Name);
			Assert.Same(db,dbs[db.Name]);
			Assert.Equal(Fixture.Jet+file,db.ConnectionString);

			Assert.True(db.Open());
			// Changing the string of an open database closes it and rebuilds its Info for the new
			// provider.
			Answer("Provider=SQLOLEDB;Data Source="+file,true);
			Assert.Same(db,dbs.Edit(db.Name,IntPtr.Zero));
			Assert.False(db.IsOpened());
			Assert.IsType<SqlServerInfo>(db.Info);

			// Cancel returns null and leaves the entry untouched; on a new entry it adds nothing.
			Answer(null,false);
			Assert.Null(dbs.Edit(db.Name,IntPtr.Zero));
			Assert.Equal("Provider=SQLOLEDB;Data Source="+file,db.ConnectionString);
			Answer(null,false);
			Assert.Null(dbs.Edit("",IntPtr.Zero));
			Assert.Single(dbs);

			Answer("Provider=MSDAORA;Data Source=x",true);
			Assert.Equal("Provider=MSDAORA;Data Source=x",dbs.EditConnection("Provider=X",IntPtr.Zero));
			// On Cancel, EditConnection returns the string it was given, ignoring any typed text.
			Answer("ignored",false);
			Assert.Equal("Provider=X",dbs.EditConnection("Provider=X",IntPtr.Zero));
		}
	}
}
