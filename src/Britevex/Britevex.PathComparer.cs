/*
 * Treats two paths as equal when they match after every backslash becomes a forward slash, and
 * hashes that same normalized form, so it works as a dictionary key comparer.
 */
using System.Collections.Generic;

namespace Britevex
{
	// compare paths using the forward slash instead of the backslash
	public class PathComparer : IEqualityComparer<string>
	{
		public bool Equals(string path0, string path1)
		{
			return path0.Replace('\\', '/') == path1.Replace('\\', '/');
		}

		public static bool StaticEquals(string path0, string path1)
		{
			return path0.Replace('\\', '/') == path1.Replace('\\', '/');
		}

		public int GetHashCode(string path)
		{
			return path.Replace('\\', '/').GetHashCode();
		}
	}

}
