/*
 * Maps identifier names to values in a chain of scopes: each lookup starts in one environment and
 * walks parent links until it finds a match or runs out of parents. The reflection constructor
 * turns a .NET type into such a scope. Public fields, properties and nested types carrying
 * ExposedMember become FieldProperty, PropertyProperty and nested environment entries, methods
 * carrying ExposedFunction become NativeCallableProperty entries, and the base type's environment
 * becomes the parent. TypeLibrary caches these per type: each reflection-built environment
 * registers itself there, and base environments are reused from it when present. Values live in a
 * Hashtable, and names live in a sorted array kept in step with it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using EcmaScript;

namespace EcmaScript
{
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public class ExposedMemberAttribute : Attribute
	{
		public ExposedMemberAttribute()
		{
		}
	}
	
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
	public class ExposedFunctionAttribute : Attribute
	{
		public ExposedFunctionAttribute()
		{
		}
	}

	public class IdentifierEnvironment
	{
		/// <summary>
		/// Next scope to search when a name is not found here; null ends every lookup walk.
		/// </summary>
		public IdentifierEnvironment parent = null;
		
		private string _name = string.Empty;
		[ExposedMember]
		public string name { get { return _name; } }
		
		/// <summary>
		/// Kept sorted and holding the same names as hashTable's keys; RemoveIdentifier
		/// binary-searches it, so every insert goes through SortedAdd.
		/// </summary>
		private string[] identifierKeys;
		public string[] identifierNames { get { return identifierKeys; } }
		
		private Hashtable hashTable;

		public IdentifierEnvironment(string name)
		{
			_name = name;
			hashTable = new Hashtable();
			identifierKeys = ArrayUtil<string>.Create(0);
		}
		
		/// <summary>
		/// Builds a scope from a type's members by reflection; the parent is resolved first, then
		/// members, then methods, and the finished environment is registered in TypeLibrary last.
		/// </summary>
		public IdentifierEnvironment(string name, Type type)
		{
			_name = name;
			hashTable = new Hashtable();
			identifierKeys = ArrayUtil<string>.Create(0);
			
			// Only types without a base (object, interfaces) stop here, so the recursive build
			// below ends once the chain reaches object.
			if (type.BaseType != null)
			{
				IdentifierEnvironment iEnv = TypeLibrary.Get().GetTypeDefinition(type.BaseType);
				if (iEnv == null)
				{
					// This recursive build registers itself in TypeLibrary at the end of its
					// constructor, so the next type sharing this base finds it cached.
					iEnv = new IdentifierEnvironment(type.BaseType.Name, type.BaseType);
				}
				
				parent = iEnv;
			}
			
			// GetMembers returns public members, inherited ones included; hashTable.Add throws if
			// a name is already present in this environment.
			foreach (MemberInfo info in type.GetMembers())
			{
				string memberName = info.Name;
				
				switch (info.MemberType)
				{
					case MemberTypes.Field:
					{
						FieldInfo fIInfo = type.GetField(info.Name);
						
						if (fIInfo != null)
						{
							object[] attribs = fIInfo.GetCustomAttributes(typeof(ExposedMemberAttribute), true);
							
							// Fields need both the attribute and public visibility.
							bool validField = (attribs.Length > 0) && fIInfo.IsPublic;
							if (validField)
							{
								FieldProperty fieldProperty = new FieldProperty(fIInfo);
								hashTable.Add(memberName, fieldProperty);
								ArrayUtil<string>.SortedAdd(ref identifierKeys, memberName);
							}
						}
						break;
					}
					case MemberTypes.Property:
					{
						PropertyInfo pIInfo = type.GetProperty(info.Name);
						
						if (pIInfo != null)
						{
							object[] attribs = pIInfo.GetCustomAttributes(typeof(ExposedMemberAttribute), true);
							
							bool validProperty = (attribs.Length > 0);
							if (validProperty)
							{
								PropertyProperty propertyProperty = new PropertyProperty(pIInfo);
								hashTable.Add(memberName, propertyProperty);
								ArrayUtil<string>.SortedAdd(ref identifierKeys, memberName);
							}
						}
						break;
					}
					case MemberTypes.NestedType:
					{
						Type t3 = type.GetNestedType(info.Name);
						
						if (t3 != null)
						{
							object[] attribs = t3.GetCustomAttributes(typeof(ExposedMemberAttribute), true);
							
							bool validType = attribs.Length > 0;
							if (validType)
							{
								// A nested type becomes a child environment stored as a value; its
								// own parent comes from its own base type, not from this
								// environment.
								IdentifierEnvironment typeDef = new IdentifierEnvironment(memberName, t3);
								
								hashTable.Add(memberName, typeDef);
								ArrayUtil<string>.SortedAdd(ref identifierKeys, memberName);
							}
						}
						
						break;
					}
				}
			}
			
			// Methods get a separate pass; the indexer assignment lets a later overload with the
			// same name replace the earlier value instead of throwing.
			foreach (MethodInfo method in type.GetMethods())
			{
				string funcName = method.Name;
				
				object[] attribs = method.GetCustomAttributes(typeof(ExposedFunctionAttribute), true);

				bool validMethod = attribs.Length > 0;
				if (validMethod)
				{
					object[] constructorCheckAttribs = method.GetCustomAttributes(typeof(ExposedFunctionAttribute), true);
					bool methodIsConstructor = constructorCheckAttribs.Length > 0;
					
					if (methodIsConstructor)
					{
						NativeCallableProperty methodProperty = new NativeCallableProperty(method);
						hashTable[funcName] = methodProperty;
						ArrayUtil<string>.SortedAdd(ref identifierKeys, funcName);
					}
				}
			}
			
			TypeLibrary.Get().AddTypeDefinition(type, this);
		}
		
		public delegate IdentifierEnvironment DefinitionCreationFunction(string environmentName, Type type);
		
		/// <summary>
		/// The factory delegate decides how the environment is built, for example
		/// CreateDefinitionFromType; the result is stored here under environmentName.
		/// </summary>
		public void AddDefinition(string environmentName, Type type, DefinitionCreationFunction definitionCreationFunction)
		{
			IdentifierEnvironment definition = definitionCreationFunction(environmentName, type);
			this.PutIdentifier(environmentName, definition);
		}
		
		public static IdentifierEnvironment CreateDefinitionFromType(string environmentName, Type type)
		{
			return new IdentifierEnvironment(environmentName, type);
		}
		
		/// <summary>
		/// Uses key presence, so a name stored with a null value still counts as found here or in
		/// any ancestor.
		/// </summary>
		[ExposedFunction]
		public bool HasIdentifier(string identifierName)
		{
			for (IdentifierEnvironment name = this; name != null; name = name.parent)
			{
				if (name.hashTable.Contains(identifierName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Joins names root first, e.g. chain block -&gt; func -&gt; global gives
		/// "global:func:block"; used only in messages.
		/// </summary>
		private string parents()
		{
			List<string> parents = new List<string>();
			for (IdentifierEnvironment parent = this; parent != null; parent = parent.parent)
			{
				parents.Add(parent.name);
			}
			string output = parents[parents.Count - 1];
			for (int i = parents.Count - 2; i >= 0; i--)
			{
				output += ":" + parents[i];
			}
			return output;
		}

		/// <summary>
		/// The nearest environment holding the name wins, so a name in this scope shadows the same
		/// name in any parent.
		/// </summary>
		[ExposedFunction]
		public object GetIdentifier(string identifierName)
		{
			for (IdentifierEnvironment name = this; name != null; name = name.parent)
			{
				if (name.hashTable.Contains(identifierName))
				{
					return name.hashTable[identifierName];
				}
			}
			
			throw new EcmaException("Cannot find identifier '" + identifierName + "' in environment '" + _name + "' or above. " + parents());
		}
		
		/// <summary>
		/// Searches this environment only and ignores parents.
		/// </summary>
		[ExposedFunction]
		public object GetIdentifierFlat(string identifierName)
		{
			if (this.hashTable.Contains(identifierName))
			{
				return this.hashTable[identifierName];
			}
			
			throw new EcmaException("Cannot find identifier '" + identifierName + "' in environment '" + _name + "'.");
		}
		
		/// <summary>
		/// Returns the same environment GetIdentifier would read the value from; throws the same
		/// way when no scope holds the name.
		/// </summary>
		[ExposedFunction]
		public IdentifierEnvironment GetEnvironmentOfIdentifier(string identifierName)
		{
			for (IdentifierEnvironment name = this; name != null; name = name.parent)
			{
				if (name.hashTable.Contains(identifierName))
				{
					return name;
				}
			}
			
			throw new EcmaException("Cannot find identifier '" + identifierName + "' in environment '" + _name + "' or above. " + parents());
		}
		
		/// <summary>
		/// Writes only to this environment, never to a parent, so assigning a name that exists only
		/// above creates a shadowing entry here. Storing null keeps the name, and HasIdentifier
		/// still reports it.
		/// </summary>
		[ExposedFunction]
		public void PutIdentifier(string identifierName, object obj)
		{
			if (!hashTable.Contains(identifierName))
			{
				if (Script.verboseScriptIdentifierDebugging)
				{
					System.Console.WriteLine("Added " + _name + "." + identifierName + " to " + parents() + " with a " + ((obj == null) ? "NULL" : obj.GetType().ToString()));
				}
				
				ArrayUtil<string>.SortedAdd(ref identifierKeys, identifierName);
			}
			else
			{
				if (Script.verboseScriptIdentifierDebugging)
				{
					System.Console.WriteLine(((obj == null) ? "Removed " : "Changed ") + _name + "." + identifierName + " in " + parents() + ((obj == null) ? string.Empty : " to a " + ((obj == null) ? "NULL" : obj.GetType().ToString())));
				}
			}

			hashTable[identifierName] = obj;
		}
		
		/// <summary>
		/// Needs identifierKeys sorted for the binary search; a name that is absent, or held only
		/// by a parent, is left alone.
		/// </summary>
		[ExposedFunction]
		public void RemoveIdentifier(string identifierName)
		{
			int removeIndex = Array.BinarySearch(identifierKeys, identifierName);
			if (removeIndex >= 0)
			{
				hashTable.Remove(identifierName);
				ArrayUtil<string>.RemoveAt(ref identifierKeys, removeIndex);
			}
		}
		
		/// <summary>
		/// Empties this scope only; the parent link stays.
		/// </summary>
		[ExposedFunction]
		public void ClearEnviornment()
		{
			hashTable.Clear();
			ArrayUtil<string>.Truncate(ref identifierKeys, 0);
		}

		/// <summary>
		/// Lists this environment and each ancestor, indenting two spaces per depth level. Nested
		/// environments expand at depth + 1 when recursively is set, and their own parent chains
		/// are listed again each time. A field entry at depth 1 reads like "  : static field:
		/// System.Int32, count".
		/// </summary>
		public string[] GetAllIdentifiers(int depth, bool recursively)
		{
			string output = string.Empty;
			for (int i = 0; i < depth; i++)
			{
				output += "  ";	
			}

			List<string> returnArr = new List<string>();
			for (IdentifierEnvironment environment = this; environment != null; environment = environment.parent)
			{
				returnArr.Add(output + "Identifiers in '" + environment._name + "':");
				foreach (string iter in environment.identifierKeys)
				{
					object o = environment.hashTable[iter];
					
					// Names bound to null are skipped in the listing.
					if (o != null)
					{
						// Exact type comparison, so subclasses of these types fall through to the
						// generic branch below.
						if (o.GetType() == typeof(IdentifierEnvironment))
						{
							IdentifierEnvironment iEnv = o as IdentifierEnvironment;
							
							returnArr.Add(output + ": type: " + iEnv.name);
							if (recursively)
							{
								string[] rArr = iEnv.GetAllIdentifiers(depth + 1, recursively);
								foreach (string v in rArr)
								{
									returnArr.Add(v);
								}
							}
						}
						else
						{
							string value = string.Empty;
							
							if (o.GetType() == typeof(FieldProperty))
							{
								FieldProperty fieldProperty = o as FieldProperty;
								
								if (fieldProperty.isStatic)
								{
									value += "static ";
								}
								value += "field: ";
								value += fieldProperty.fieldInfo.FieldType.ToString() + ", ";
								value += iter;
							}
							else if (o.GetType() == typeof(PropertyProperty))
							{
								PropertyProperty propertyProperty = o as PropertyProperty;
								
								if (propertyProperty.isStatic)
								{
									value += "static ";
								}
								value += "property: ";
								value += propertyProperty.propertyInfo.PropertyType.ToString() + ", ";
								value += iter;
							}
							else if (o.GetType() == typeof(NativeCallableProperty))
							{
								NativeCallableProperty nativeCallableProperty = o as NativeCallableProperty;
								
								if (nativeCallableProperty.isStatic)
								{
									value += "static ";
								}
								value += "native method: ";
								value += nativeCallableProperty.methodInfo.ReturnType.ToString() + ", ";
								value += iter + "(";
								ParameterInfo[] mInfo = nativeCallableProperty.methodInfo.GetParameters();
								for (int i = 0; i < mInfo.Length; i++)
								{
									value += mInfo[i].ParameterType.ToString() + " " + mInfo[i].Name;
									if (i < mInfo.Length - 1)
									{
										value += ", ";
									}
								}
								value += ")";
							}
							else
							{
								value += o.GetType().ToString() + ": ";
								value += iter + ": ";
								value += o.ToString();
							}

							returnArr.Add(output + ": " + value);
						}
					}
				}
			}
			return returnArr.ToArray();
		}

		/// <summary>
		/// Names from every scope in the chain are merged and sorted; a shadowed name appears once
		/// per scope that holds it.
		/// </summary>
		public string[] GetAllIdentifierNamesOnly()
		{
			List<string> identifiers = new List<string>();
			for (IdentifierEnvironment identifiers2 = this; identifiers2 != null; identifiers2 = identifiers2.parent)
			{
				identifiers.AddRange(identifiers2.identifierKeys);
			}
			identifiers.Sort();
			return identifiers.ToArray();
		}
	}
}
