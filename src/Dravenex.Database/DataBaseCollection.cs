/*
 * Keeps a named set of OLE DB data sources in memory, persists them as XML under the machine-wide
 * application data folder, and lets the user create or edit a connection string through the OLE DB
 * Data Links dialog. Every entry is a DataBase object keyed by its Name in a HashTable that is
 * reached both by name and by position. Load and LoadFromFile clear the set before reading, and
 * SaveToFile rewrites the whole datasources element from the current contents in index order.
 * DatabaseEnumerator walks the collection by position through the int indexer, so foreach, Exists
 * and the unique-name loops in Add all see changes made during a walk.
 */
using	System;
using	System.Collections;
using	System.Windows.Forms;
using	System.IO;
using   ADODB;
using   MSDASC;
using System.Xml;

using Dravenex.Util;


namespace Dravenex.Database
{
    /// <summary>
    /// Name-keyed collection of DataBase entries; names are the keys, so adding a name that is
    /// already present updates or replaces that entry rather than adding a second one.
    /// </summary>
    public class DataBaseCollection : ICollection
    {
        /// <summary>
        /// Message from the most recent failed load or save; a later success does not clear it.
        /// </summary>
        public string LastError
        {
            get
            {
                return lastError;
            }
        }

        /// <summary>
        /// Base folder for Load and Save; the setter appends a backslash when one is missing, so
        /// "C:\Data" becomes "C:\Data\" and the file name can simply be concatenated.
        /// </summary>
        public string Folder
        {
            get
            {
                return folder;
            }
            set
            {
                folder = value;
                if (!folder.EndsWith("\\"))
                    folder += '\\';
            }
        }


        /// <summary>
        /// With full support on, IsSupportedDatabase accepts any connection string; with it off,
        /// only Jet and, when SQL support is on, SQL Server OLE DB providers pass.
        /// </summary>
        public bool DB_MANAGER_FULL_DB_SUPPORT { get; set; }
        public bool DB_MANAGER_SQL_SUPPORT { get; set; }

        /// <summary>
        /// Both support flags start true, so every connection string counts as supported until a
        /// caller turns full support off.
        /// </summary>
        public DataBaseCollection()
        {
            DB_MANAGER_FULL_DB_SUPPORT = true;
            DB_MANAGER_SQL_SUPPORT = true;
            databases = new HashTable();
            // The folder is created here rather than in Folder's setter, so a folder assigned
            // later must already exist before Save can write to it.
            folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\OBTETRA\\DalvaDorEngine\\";

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        #region ICollection Members

        public int Count
        {
            get
            {
                return databases.Count;
            }
        }
        /// <summary>
        /// Looks up by exact key; Add relies on an absent name coming back as null.
        /// </summary>
        public DataBase this[string name]
        {
            get
            {
                return (DataBase)databases[name];
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the index is outside 0..Count-1;
        /// DatabaseEnumerator.Current depends on this, because it reads position -1 before MoveNext
        /// is called.
        /// </summary>
        public DataBase this[int index]
        {
            get
            {
                if (index > -1 && index < databases.Count)
                    return (DataBase)databases[index];
                return null;
            }
        }
        public void Clear()
        {
            databases.Clear();
        }

        /// <summary>
        /// A null database is reported as unsupported rather than passed on.
        /// </summary>
        public bool IsSupportedDatabase(DataBase database)
        {
            if (database != null)
            {
                return IsSupportedDatabase(database.ConnectionString);
            }
            return false;
        }

        public bool IsSupportedDatabase(string connectionstring)
        {
			// Upper-casing lets provider names match whatever case the connection string uses.
			connectionstring = connectionstring.ToUpper();

			if (DB_MANAGER_FULL_DB_SUPPORT)
				return true;

            // A provider name counts as found only when LastIndexOf returns a position above zero.
            if (connectionstring.LastIndexOf("MICROSOFT.JET") > 0)
            {
                return true;
            }
            // SQL Server providers are accepted only while DB_MANAGER_SQL_SUPPORT is set;
            // otherwise they fall through to false.
            if (connectionstring.LastIndexOf("SQLOLEDB") > 0 || connectionstring.LastIndexOf("SQLNCLI") > 0)
            {
                if (DB_MANAGER_SQL_SUPPORT)
                    return true;
            }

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
                return false; // This one really isn't.
            }
        }

        /// <summary>
        /// Each call returns a fresh positional enumerator that starts before the first entry.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new DatabaseEnumerator(this);
        }

        public void CopyTo(System.Array a, int index)
        {
            databases.CopyTo(a, index);
        }

        /// <summary>
        /// If the name already exists, only its connection string is overwritten; the existing
        /// object and any other settings on it are kept and returned.
        /// </summary>
        public DataBase Add(string name, string connectionString)
        {
            DataBase db = (DataBase)databases[name];
            if (db == null)
            {
                db = new DataBase();
                db.ConnectionString = connectionString;
                db.Name = name;
                databases.Add(name, db);
            }
            else
            {
                db.ConnectionString = connectionString;
            }

            return db;
        }

        /// <summary>
        /// Unlike the name-and-string overload, an existing entry with the same name is replaced by
        /// the passed object, and the object that was stored before is dropped from the collection.
        /// </summary>
        public DataBase Add(DataBase database)
        {
            DataBase db = (DataBase)databases[database.Name];
            if (db == null)
            {
                databases.Add(database.Name, database);
            }
            else
            {
                databases[database.Name] = database;
            }

            return database;
        }

        /// <summary>
        /// With bUniqueName set, the passed object's Name is changed in place to the first free
        /// variant before it is stored.
        /// </summary>
        public DataBase Add(DataBase database, bool bUniqueName)
        {
            if (bUniqueName)
            {
                string name;
                string copybase = "Copy";
                string of = "of";
                int i;
                // The test ignores case, so "sales" blocks "Sales". Trace: if "Sales" and "Copy of
                // Sales" both exist, the first pass yields "Copy of Sales", the second yields
                // "Copy (2) of Sales", and that name is free, so the loop stops there.
                for (i = 1, name = database.Name; Exists(name, true); i++)
                {
                    if (i == 1)
                        name = copybase + " " + of + " " + database.Name;
                    else
                        name = copybase + " (" + i + ") " + of + " " + database.Name;
                }
                database.Name = name;
            }
            // After the renaming loop the name is normally free, so this usually takes the insert
            // branch.
            DataBase db = (DataBase)databases[database.Name];
            if (db == null)
            {
                databases.Add(database.Name, database);
            }
            else
            {
                databases[database.Name] = database;
            }

            return database;
        }

        /// <summary>
        /// The same "Copy of" / "Copy (n) of" renaming as the DataBase overload, applied to the
        /// name string before the lookup.
        /// </summary>
        public DataBase Add(string name, string connectionString, bool bUniqueName)
        {
            if (bUniqueName)
            {
                string newname;
                string copybase = "Copy";
                string of = "of";
                int i;
                for (i = 1, newname = name; Exists(newname, true); i++)
                {
                    if (i == 1)
                        newname = copybase + " " + of + " " + name;
                    else
                        newname = copybase + " (" + i + ") " + of + " " + name;
                }
                name = newname;
            }
            DataBase db = (DataBase)databases[name];
            if (db == null)
            {
                db = new DataBase();
                db.ConnectionString = connectionString;
                db.Name = name;
                // Only entries created by this overload get OpenTag and CloseTag from Info, and
                // they are copied after ConnectionString has been assigned.
                db.OpenTag = db.Info.OpenTag;
                db.CloseTag = db.Info.CloseTag;
                databases.Add(name, db);
            }
            else
            {
                db.ConnectionString = connectionString;
            }

            return db;
        }

        /// <summary>
        /// Removes by the object's current Name, so an object renamed after it was added is looked
        /// up under its new name.
        /// </summary>
        public DataBase Remove(DataBase database)
        {
            databases.Remove(database.Name);
            return database;
        }

        public DataBase Remove(string name)
        {
            DataBase db = (DataBase)databases[name];
            if (db != null)
                databases.Remove(name);
            return db;
        }

        /// <summary>
        /// Returns the entry that was at that position, or null when the lookup finds nothing, in
        /// which case nothing is removed.
        /// </summary>
        public DataBase Remove(int index)
        {
            DataBase db = (DataBase)databases[index];
            if (db != null)
                databases.RemoveAt(index);
            return db;
        }

        public DataBase Edit(string name, Control parent)
        {
            return Edit(name, parent.Handle);
        }
        /// <summary>
        /// With no name, a new data source is prompted for and added; with a known name, its
        /// connection string is edited. Null is returned for an unknown name, a cancelled dialog or
        /// an exception.
        /// </summary>
        public DataBase Edit(string name, IntPtr Handle)
        {
            Connection conn = null;
            DataLinks pOleDbLinks = new DataLinksClass();
            // The dialog is parented to the caller's window through a 32-bit handle value.
            pOleDbLinks.hWnd = Handle.ToInt32();
            if (name == null || name == string.Empty)
            {
                conn = (Connection)pOleDbLinks.PromptNew();
                if (conn != null)
                {
                    // Ticks masked with 4095 give a suffix from 0 to 4095, for example
                    // "connexion_1234"; adding with bUniqueName turns a clash into "Copy of
                    // connexion_1234".
                    name = "connexion_" + (DateTime.Now.Ticks & 4095).ToString();
                    DataBase db = Add(name, conn.ConnectionString, true);

                    return db;
                }
            }
            else
            {
                DataBase db = (DataBase)databases[name];
                if (db != null)
                {
                    conn = new ConnectionClass();
                    conn.ConnectionString = db.ConnectionString;
                    // PromptEdit needs a ref object; since connObject refers to the same
                    // ConnectionClass, edits made in the dialog appear on conn.
                    Object connObject = conn;
                    try
                    {
                        if (db.ConnectionString == string.Empty)
                        {
                            conn = (Connection)pOleDbLinks.PromptNew();
                            if (conn != null)
                            {
                                db.ConnectionString = conn.ConnectionString;
                                return db;
                            }
                        }
                        else
                        {
                            // An entry with a stored connection string is edited in place; the
                            // dialog returns false when the user cancels, and the entry is then
                            // left unchanged.
                            if (pOleDbLinks.PromptEdit(ref connObject))
                            {
                                // An open connection is closed before the string changes, so it
                                // never stays open under settings that no longer match the entry.
                                if (db.IsOpened())
                                    db.Close();
                                db.ConnectionString = conn.ConnectionString;
                                return db;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from the dialog or from the connection string are shown to the
                        // user together with the stored string, and the method then returns null.
                        MessageBox.Show(e.Message + "\r\n" + db.ConnectionString);
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Returns the edited string when the user confirms, and the input unchanged when the
        /// dialog is cancelled.
        /// </summary>
        public string EditConnection(string connectionstring, IntPtr Handle)
        {
            Connection conn = null;
            DataLinks pOleDbLinks = new DataLinksClass();
            pOleDbLinks.hWnd = Handle.ToInt32();

            conn = new ConnectionClass();
            conn.ConnectionString = connectionstring;

            Object connObject = conn;
            if (pOleDbLinks.PromptEdit(ref connObject))
            {
                connectionstring = conn.ConnectionString;
            }

            return connectionstring;
        }

        public void Load()
        {
            LoadFromFile(folder + "database.xdb");
        }
        public void LoadFromFile(string path)
        {
            // Clearing happens before the file check, so a missing file leaves the collection
            // empty.
            Clear();

            if (File.Exists(path))
            {
                XmlDesigner xml = new XmlDesigner();
                try
                {
                    xml.LoadFromFile(path);
                    XmlNodeList list = xml.SelectNodes("/datasources/database");
                    DataBase db;

                    foreach (XmlElement e in list)
                    {
                        db = new DataBase();
                        db.Read(e);
                        // Entries go through Add(DataBase), so a repeated name in the file
                        // replaces the earlier entry with the later one.
                        this.Add(db);
                    }

                }
                catch (XmlException e)
                {
                    // Only XML parse errors are caught and recorded; entries read before the error
                    // stay in the collection.
                    lastError = e.Message;
                }
            }
        }

        public bool Save()
        {
            return SaveToFile(folder + "database.xdb");
        }
        /// <summary>
        /// Returns true only when the XML writer reports success; any exception is turned into
        /// false with the message kept in LastError.
        /// </summary>
        public bool SaveToFile(string path)
        {
            bool rc = false;
            try
            {
                XmlDesigner xml = new XmlDesigner();
                XmlNode root = null;
                // Reusing an existing file keeps its XML declaration and anything outside the
                // datasources element.
                if (File.Exists(path))
                {
                    xml.LoadFromFile(path);
                    root = xml.SelectSingleNode("/datasources");
                    if (root != null)
                    {
                        // XmlNode.RemoveAll drops both child nodes and attributes, so the element
                        // is rebuilt from the collection alone.
                        root.RemoveAll();
                    }
                    else
                    {
                        // A file whose root element is something else has that root replaced by a
                        // fresh datasources element.
                        if (xml.DocumentElement != null)
                            xml.RemoveChild(xml.DocumentElement);
                        root = xml.AppendChild(xml, "datasources");
                    }
                }
                else
                {
                    xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
                    root = xml.AppendChild(xml, "datasources");
                }

                // Entries are written in positional order, the same order the int indexer and the
                // enumerator use.
                for (int i = 0; i < databases.Count; i++)
                {
                    DataBase db = (DataBase)databases[i];
                    XmlNode n = xml.AppendChild(root, "database");
                    db.Write(n);
                }
                if ((rc = xml.SaveToFile(path)) == false)
                    lastError = xml.LastError;
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }

            return rc;
        }

        /// <summary>
        /// The name comparison is case-sensitive; the overload below can ignore case.
        /// </summary>
        public bool Exists(string name)
        {
            foreach (DataBase db in this)
            {
                if (db.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used with IgnoreCase true by the unique-name Add overloads, so names differing only in
        /// case are treated as taken.
        /// </summary>
        public bool Exists(string name, bool IgnoreCase)
        {
            foreach (DataBase db in this)
            {
                if (string.Compare(db.Name,name,IgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        #endregion



        private string lastError;
        /// <summary>
        /// Stores each DataBase under its Name and is also read by position.
        /// </summary>
        private HashTable databases;

        private string folder;
    }


    /// <summary>
    /// Reads the collection live by index, so entries added or removed during a walk change what
    /// later steps return.
    /// </summary>
    public class DatabaseEnumerator : System.Collections.IEnumerator
    {
        public DatabaseEnumerator(DataBaseCollection databases)
        {
            // Starting at -1 means the first MoveNext lands on index 0.
            pos = -1;
            this.databases = databases;
        }

        public object Current
        {
            get
            {
                // Before the first MoveNext, or after the last one, this returns null through the
                // range check in the int indexer.
                return databases[pos];
            }
        }

        public void Reset()
        {
            pos = -1;
        }

        /// <summary>
        /// The position moves forward even when the result is false, so calling again after the end
        /// still returns false.
        /// </summary>
        public bool MoveNext()
        {
            pos++;

            return (pos < databases.Count);
        }

        private int pos;
        private DataBaseCollection databases;
    }
}
