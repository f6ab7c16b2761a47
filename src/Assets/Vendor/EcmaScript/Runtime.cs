using System;
using System.Collections;
using System.Collections.Generic;

namespace EcmaScript
{
	// The evaluator's l-value: a name in an environment (read and written on baseObject), or a value held directly.
	public class Reference
	{
		public static Reference nullref = new Reference();

		public object nonreference = null;
		public object baseObject = null;
		public IdentifierEnvironment baseEnvironment = null;
		public string identifierName = null;
	}

	public class EcmaException : Exception
	{
		public EcmaException(string message) : base(message)
		{
		}
	}

	// Marks a class as a script type: ExplorerEnvironment registers it.
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public class TypeAttribute : Attribute
	{
	}

	// An object whose members are set by scripts: unknown members read and write its attributes.
	public class DynamicObject : IDisposable
	{
		private Hashtable attributes = new Hashtable();

		public object this[string name]
		{
			get { return attributes[name]; }
			set { attributes[name] = value; }
		}

		[ExposedFunction]
		public object GetAttribute(string name)
		{
			return attributes[name];
		}

		[ExposedFunction]
		public void PutAttribute(string name, object value)
		{
			attributes[name] = value;
		}

		[ExposedFunction]
		public bool HasAttribute(string name)
		{
			return attributes.ContainsKey(name);
		}

		public IDictionary GetDictionary()
		{
			return attributes;
		}

		public void Dispose()
		{
			attributes.Clear();
		}
	}

	// Counts how often scripts look members up in each prototype (type definition), while count is on.
	public static class PrototypeManager
	{
		public static bool count = true;

		private static Dictionary<string, int> counts = new Dictionary<string, int>();

		public static void Count(IdentifierEnvironment prototype)
		{
			if (count)
			{
				int n;
				counts.TryGetValue(prototype.name, out n);
				counts[prototype.name] = n + 1;
			}
		}

		public static void DumpCounts()
		{
			List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>(counts);
			list.Sort((a, b) => b.Value.CompareTo(a.Value));
			foreach (KeyValuePair<string, int> pair in list)
			{
				System.Console.WriteLine("prototype " + pair.Key + ": " + pair.Value);
			}
		}
	}
}
