// Stand-in for the Windows OLE DB "Data Link Properties" dialog: the COM interop namespaces MSDASC
// (DataLinks) and ADODB (Connection), which run on Windows only. A plain Windows Forms dialog in which
// the user types or edits the connection string, with OK and Cancel.
using System;
using System.Windows.Forms;

namespace ADODB
{
	public interface Connection
	{
		string ConnectionString
		{
			get;
			set;
		}
	}

	public class ConnectionClass:Connection
	{
		private string connectionString;

		public string ConnectionString
		{
			get {return (this.connectionString);}
			set {this.connectionString=value;}
		}
	}
}

namespace MSDASC
{
	public interface DataLinks
	{
		int hWnd
		{
			get;
			set;
		}
		object PromptNew();
		bool PromptEdit(ref object connection);
	}

	public class DataLinksClass:DataLinks
	{
		private int handle;

		/// <summary>
		/// Gets or sets the window that owns the dialog
		/// </summary>
		public int hWnd
		{
			get {return (this.handle);}
			set {this.handle=value;}
		}
		/// <summary>
		/// Asks for a new connection string
		/// </summary>
		/// <returns>A new ADODB.Connection holding it, or null on Cancel</returns>
		public object PromptNew()
		{
			string	connectionString=this.prompt("");
			if (connectionString==null)	return (null);
			ADODB.Connection	connection=new ADODB.ConnectionClass();
			connection.ConnectionString=connectionString;
			return (connection);
		}
		/// <summary>
		/// Edits the connection string of an ADODB.Connection
		/// </summary>
		/// <returns>true when OK was pressed</returns>
		public bool PromptEdit(ref object connection)
		{
			ADODB.Connection	adoConnection=(ADODB.Connection)connection;
			string				connectionString=this.prompt(adoConnection.ConnectionString);
			if (connectionString==null)	return (false);
			adoConnection.ConnectionString=connectionString;
			return (true);
		}
		private string prompt(string connectionString)
		{
			using (Form form=new Form())
			{
				TextBox	text=new TextBox();
				Button	ok=new Button(),cancel=new Button();
				form.Text="Data Link Properties";
				form.Width=410;
				form.Height=100;
				text.Name="connectionString";
				text.Text=connectionString;
				text.SetBounds(5,5,390,20);
				ok.Text="OK";
				ok.DialogResult=DialogResult.OK;
				ok.SetBounds(240,32,75,23);
				cancel.Text="Cancel";
				cancel.DialogResult=DialogResult.Cancel;
				cancel.SetBounds(320,32,75,23);
				form.Controls.AddRange(new Control[]{text,ok,cancel});
				form.AcceptButton=ok;
				form.CancelButton=cancel;
				if (form.ShowDialog(Control.FromHandle(new IntPtr(this.handle)))!=DialogResult.OK)	return (null);
				return (text.Text);
			}
		}
	}
}
