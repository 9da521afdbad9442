using System;
using System.Collections;

namespace Dravenex.Util
{
	/// <summary>
	/// Keyed table that keeps its values in insertion order
	/// </summary>
	public class HashTable
	{
		private ArrayList keys;
		private Hashtable values;

		public HashTable()
		{
			this.keys=new ArrayList();
			this.values=new Hashtable();
		}
		/// <summary>
		/// Gets the value of the key (null when absent), or sets it (adds or replaces)
		/// </summary>
		public object this[string key]
		{
			get {return (this.values[key]);}
			set
			{
				if (!this.values.ContainsKey(key))	this.keys.Add(key);
				this.values[key]=value;
			}
		}
		/// <summary>
		/// Gets the value at the position, in insertion order
		/// </summary>
		public object this[int index]
		{
			get {return (this.values[this.keys[index]]);}
		}
		public int Count
		{
			get {return (this.keys.Count);}
		}
		public object[] Keys
		{
			get {return (this.keys.ToArray());}
		}
		public void Add(string key,object value)
		{
			this.values.Add(key,value);
			this.keys.Add(key);
		}
		public void Remove(string key)
		{
			this.values.Remove(key);
			this.keys.Remove(key);
		}
		public void RemoveAt(int index)
		{
			this.values.Remove(this.keys[index]);
			this.keys.RemoveAt(index);
		}
		public void Clear()
		{
			this.values.Clear();
			this.keys.Clear();
		}
		public void CopyTo(Array a,int index)
		{
			for (int i=0;i<this.keys.Count;i++)
			{
				a.SetValue(this.values[this.keys[i]],index+i);
			}
		}
	}
}
