using System;
using System.Collections.Generic;
using System.Reflection;

namespace EcmaScript
{
	/// <summary>
	/// The program's script environment: ExplorerHooks over the GlobalEnvironment, and every type of the program
	/// that exposes members to scripts, registered in the TypeLibrary and named: a singleton (a class with a static
	/// Get()) by its instance, another class by its definition (for its static members).
	/// </summary>
	public class ExplorerEnvironment
	{
		public IdentifierEnvironment identifierEnvironment;

		private static ExplorerEnvironment instance = null;
		public static ExplorerEnvironment Get()
		{
			if (instance == null)
			{
				instance = new ExplorerEnvironment();
			}
			return instance;
		}

		private ExplorerEnvironment()
		{
			identifierEnvironment = new IdentifierEnvironment("explorer", typeof(ExplorerHooks));
			identifierEnvironment.parent = GlobalEnvironment.Get().identifierEnvironment;

			List<Type> types = new List<Type>();
			foreach (Type type in typeof(ExplorerHooks).Assembly.GetTypes())
			{
				if (IsScriptType(type))
				{
					types.Add(type);
				}
			}
			// base classes first, so each definition is built once and derived ones find theirs
			types.Sort((a, b) => Depth(a).CompareTo(Depth(b)));

			foreach (Type type in types)
			{
				IdentifierEnvironment definition = new IdentifierEnvironment(type.Name, type);
				if (type.IsNested || identifierEnvironment.HasIdentifier(type.Name))
				{
					continue;
				}
				MethodInfo get = type.GetMethod("Get", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
				if (get != null && get.ReturnType == type)
				{
					identifierEnvironment.PutIdentifier(type.Name, new Singleton(get));
				}
				else
				{
					identifierEnvironment.PutIdentifier(type.Name, definition);
				}
			}
		}

		// Types with exposed members or [Type], but not the interpreter's own (the GlobalEnvironment's) nor the nested
		// types that their declaring type's definition already holds.
		private static bool IsScriptType(Type type)
		{
			if (type.Namespace == "EcmaScript" || type.ContainsGenericParameters || (type.IsNested && type.IsDefined(typeof(ExposedMemberAttribute), false)))
			{
				return false;
			}
			if (type.IsDefined(typeof(TypeAttribute), false))
			{
				return true;
			}
			foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
			{
				if (member.IsDefined(typeof(ExposedMemberAttribute), false) || member.IsDefined(typeof(ExposedFunctionAttribute), false))
				{
					return true;
				}
			}
			return false;
		}

		private static int Depth(Type type)
		{
			int depth = 0;
			for (Type t = type.BaseType; t != null; t = t.BaseType)
			{
				depth++;
			}
			return depth;
		}

		// A singleton, read through its Get() when a script uses it.
		private class Singleton : IFieldProperty
		{
			private MethodInfo get;

			public Singleton(MethodInfo get)
			{
				this.get = get;
			}

			public bool isStatic { get { return true; } }
			public bool isWritable { get { return false; } }

			public object Get(object baseObj, CharacterPosition characterPosition)
			{
				return NativeCallableProperty.Call(get, null, null);
			}

			public void Put(object baseObj, object value, CharacterPosition characterPosition)
			{
				throw new EcmaException(characterPosition + " Cannot put value into read-only property.");
			}
		}
	}
}
