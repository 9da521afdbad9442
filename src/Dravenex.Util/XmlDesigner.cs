using System;
using System.IO;
using System.Xml;

namespace Dravenex.Util
{
	/// <summary>
	/// XML document read from and written to a file
	/// </summary>
	public class XmlDesigner:XmlDocument
	{
		private string lastError;

		public string LastError
		{
			get {return (this.lastError);}
		}
		public void LoadFromFile(string path)
		{
			using (FileStream stream=File.OpenRead(path))
			{
				this.Load(stream);
			}
		}
		public bool SaveToFile(string path)
		{
			try
			{
				this.Save(path);
				return (true);
			}
			catch (Exception e)
			{
				this.lastError=e.Message;
				return (false);
			}
		}
		/// <summary>
		/// Appends a new element to parent
		/// </summary>
		/// <returns>The new element</returns>
		public XmlNode AppendChild(XmlNode parent,string name)
		{
			return (parent.AppendChild(this.CreateElement(name)));
		}
	}
}
