// Stands for Python32, the outside runtime library that src/PoseDB.cs was translated from Python against: Python's
// built-ins (dict, list, set, tuple, len, repr, sum, print, ValueError) over .NET collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Python32
{
	public class python32
	{
		public static Hashtable dict()
		{
			return new Hashtable();
		}

		public static ArrayList list()
		{
			return new ArrayList();
		}

		public static HashSet<object> set()
		{
			return new HashSet<object>();
		}

		public static object[] tuple(IEnumerable items)
		{
			return items.Cast<object>().ToArray();
		}

		public static int len(object o)
		{
			ICollection collection = o as ICollection;
			return collection != null ? collection.Count : ((IEnumerable)o).Cast<object>().Count();
		}

		public static double sum(IEnumerable items)
		{
			return items.Cast<object>().Sum(o => Convert.ToDouble(o));
		}

		public static string repr(object o)
		{
			if (o == null)
			{
				return "None";
			}
			if (o is string)
			{
				// No escaping here; Python's repr escapes special characters and uses double
				// quotes when the string holds a single quote.
				return "'" + o + "'";
			}
			IDictionary d = o as IDictionary;
			if (d != null)
			{
				return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => repr(k) + ": " + repr(d[k]))) + "}";
			}
			IEnumerable items = o as IEnumerable;
			if (items == null)
			{
				return o.ToString();
			}
			string inner = string.Join(", ", items.Cast<object>().Select(repr));
			if (o is object[])
			{
				return "(" + inner + (((object[])o).Length == 1 ? ",)" : ")");
			}
			if (o is HashSet<object>)
			{
				return inner.Length == 0 ? "set()" : "{" + inner + "}";
			}
			return "[" + inner + "]";
		}

		public static void print(object o)
		{
			Console.WriteLine(o);
		}
	}

	public static class list
	{
		public static void append(ArrayList l, object item)
		{
			l.Add(item);
		}

		public static void extend(ArrayList l, IEnumerable items)
		{
			foreach (object item in items)
			{
				l.Add(item);
			}
		}

		public static void remove(ArrayList l, object item)
		{
			// A missing item is ignored here; Python's list.remove raises ValueError.
			l.Remove(item);
		}
	}

	public static class dict
	{
		public static bool __contains__(IDictionary d, object key)
		{
			return d.Contains(key);
		}

		public static ICollection keys(IDictionary d)
		{
			return d.Keys;
		}

		public static ICollection values(IDictionary d)
		{
			return d.Values;
		}

		public static void clear(IDictionary d)
		{
			d.Clear();
		}
	}

	public static class set
	{
		public static void add(HashSet<object> s, object item)
		{
			s.Add(item);
		}

		public static void remove(HashSet<object> s, object item)
		{
			// A missing item is ignored here; Python's set.remove raises KeyError.
			s.Remove(item);
		}

		public static bool __contains__(HashSet<object> s, object item)
		{
			return s.Contains(item);
		}

		public static void clear(HashSet<object> s)
		{
			s.Clear();
		}

		public static void update(HashSet<object> s, IEnumerable items)
		{
			foreach (object item in items)
			{
				s.Add(item);
			}
		}
	}

	public static class tuple
	{
		public static object[] __add__(object[] a, object[] b)
		{
			return a.Concat(b).ToArray();
		}
	}

	public class ValueError : Exception
	{
	}
}
