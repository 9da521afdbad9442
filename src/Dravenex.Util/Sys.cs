using System;

namespace Dravenex.Util
{
	public class Sys
	{
		/// <summary>
		/// Determines whether two values are the same (both null, or equal)
		/// </summary>
		public static bool Same(object a,object b)
		{
			if (a==null)	return (b==null);
			return (a.Equals(b));
		}
	}
}
