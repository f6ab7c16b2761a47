/*
 * Adapts reflected fields, properties and methods to the interpreter's property interfaces, so
 * scripts can read, write and call native members. Reads and writes go through FieldInfo, the
 * PropertyInfo accessors or MethodInfo.Invoke, and static members ignore the base object. Incoming
 * script values pass through ConvertTo to reach the member's declared type. Call unwraps
 * reflection's TargetInvocationException so scripts see the member's own exception.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace EcmaScript
{
	public interface IFieldProperty
	{
		bool isStatic { get; }
		bool isWritable { get; }
		object Get(object baseObj, CharacterPosition characterPosition);
		void Put(object baseObj, object value, CharacterPosition characterPosition);
	}

	public interface ICallableProperty
	{
		bool isStatic { get; }
		int numOfArguments { get; }
		object Invoke(Script script, object baseObj, object[] arguments, CharacterPosition characterPosition);
	}

	public class FieldProperty : IFieldProperty
	{
		public FieldInfo fieldInfo;

		public FieldProperty(FieldInfo fieldInfo)
		{
			this.fieldInfo = fieldInfo;
		}

		public bool isStatic { get { return fieldInfo.IsStatic; } }
		/// <summary>
		/// A readonly field or a const is reported as not writable.
		/// </summary>
		public bool isWritable { get { return !fieldInfo.IsInitOnly && !fieldInfo.IsLiteral; } }

		public object Get(object baseObj, CharacterPosition characterPosition)
		{
			return fieldInfo.GetValue(fieldInfo.IsStatic ? null : baseObj);
		}

		public void Put(object baseObj, object value, CharacterPosition characterPosition)
		{
			fieldInfo.SetValue(fieldInfo.IsStatic ? null : baseObj, NativeCallableProperty.ConvertTo(value, fieldInfo.FieldType));
		}
	}

	public class PropertyProperty : IFieldProperty
	{
		public PropertyInfo propertyInfo;

		public PropertyProperty(PropertyInfo propertyInfo)
		{
			this.propertyInfo = propertyInfo;
		}

		/// <summary>
		/// Reads the getter, or the setter when there is no getter, non-public ones included, so a
		/// set-only property still reports whether it is static.
		/// </summary>
		public bool isStatic { get { return (propertyInfo.GetGetMethod(true) ?? propertyInfo.GetSetMethod(true)).IsStatic; } }
		/// <summary>
		/// Only a public setter makes the property writable; Get and Put use the public accessors.
		/// </summary>
		public bool isWritable { get { return propertyInfo.GetSetMethod() != null; } }

		public object Get(object baseObj, CharacterPosition characterPosition)
		{
			return NativeCallableProperty.Call(propertyInfo.GetGetMethod(), baseObj, null);
		}

		public void Put(object baseObj, object value, CharacterPosition characterPosition)
		{
			NativeCallableProperty.Call(propertyInfo.GetSetMethod(), baseObj, new object[] { NativeCallableProperty.ConvertTo(value, propertyInfo.PropertyType) });
		}
	}

	public class NativeCallableProperty : ICallableProperty
	{
		public MethodInfo methodInfo;

		public NativeCallableProperty(MethodInfo methodInfo)
		{
			this.methodInfo = methodInfo;
		}

		public bool isStatic { get { return methodInfo.IsStatic; } }
		public int numOfArguments { get { return methodInfo.GetParameters().Length; } }

		public object Invoke(Script script, object baseObj, object[] arguments, CharacterPosition characterPosition)
		{
			ParameterInfo[] parameters = methodInfo.GetParameters();
			object[] converted = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				// Each parameter takes the argument at the same index after conversion, so
				// arguments must hold at least as many entries as the method has parameters.
				converted[i] = ConvertTo(arguments[i], parameters[i].ParameterType);
			}
			return Call(methodInfo, baseObj, converted);
		}

		// Invokes without the reflection wrapper around the method's own exception.
		public static object Call(MethodInfo method, object baseObj, object[] arguments)
		{
			try
			{
				return method.Invoke(method.IsStatic ? null : baseObj, arguments);
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the inner exception with its original stack trace kept.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// Script values (int, double, bool, string ...) to the C# type a member takes.
		public static object ConvertTo(object value, Type type)
		{
			// A null, or a value already of the target type, is returned unchanged.
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type == typeof(int))
			{
				return ExecutionHelper.ToIntObject(value);
			}
			if (type == typeof(float))
			{
				return ExecutionHelper.ToFloatObject(value);
			}
			if (type == typeof(double))
			{
				return ExecutionHelper.ToDoubleObject(value);
			}
			if (type == typeof(bool))
			{
				return ExecutionHelper.ToBooleanObject(value);
			}
			if (type == typeof(string))
			{
				return ExecutionHelper.ToStringObject(value);
			}
			if (type.IsEnum)
			{
				// Enums accept a member name as a string, or a number converted to int.
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, ExecutionHelper.ToInt32(value));
			}
			// Implicit operators are searched on the target type first, then on the value's type;
			// a Vector3 passed where a Vector3d is taken, for example, matches Vector3d's
			// op_Implicit(Vector3).
			foreach (Type owner in new Type[] { type, value.GetType() })
			{
				foreach (MethodInfo method in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if (method.Name == "op_Implicit" && method.ReturnType == type && method.GetParameters()[0].ParameterType.IsInstanceOfType(value))
					{
						return method.Invoke(null, new object[] { value });
					}
				}
			}
			// Last, IConvertible pairs are converted with the invariant culture; a value that no
			// step handles is returned as it is.
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			return value;
		}
	}
}
