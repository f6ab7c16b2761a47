using System;
using System.Globalization;

namespace EcmaScript
{
    public static class ExecutionHelper
    {
		/// <summary>
		/// Builds a new exception whose message starts with the script position. For an
		/// EcmaException outside verbose mode, only its message and, if present, one level of inner
		/// message are kept. In every other case the full ToString output, with type and stack
		/// trace, is appended. The returned type mirrors the input: an EcmaException stays an
		/// EcmaException and anything else becomes an ApplicationException, so callers can still
		/// tell script errors from host errors. The original exception is not attached as the inner
		/// exception.
		/// </summary>
		public static Exception WrapException(Exception exception, CharacterPosition characterPosition)
		{
			string fullMessage = characterPosition + " ";

			if (exception is EcmaException && !(Script.verboseScriptExceptionDebugging))
			{
				fullMessage += "Caught internal exception: " + exception.Message;

				if (exception.InnerException != null)
					fullMessage += "\nInner exception: " + exception.InnerException.Message;
			}
			else
				fullMessage += "Caught internal C# exception: " + exception.ToString();

			if (exception is EcmaException)
				return new EcmaException(fullMessage);
			else
				return new ApplicationException(fullMessage);
		}

        /// <summary>
        /// ToObject returns its argument unchanged. The To*Object methods below box the results of
        /// the typed conversions, so every conversion has the same object-in, object-out signature;
        /// for example, ToIntObject("3.9") yields a boxed int 3.
        /// </summary>
        public static object ToObject(object obj)
        {
			return obj;
        }

        public static object ToBooleanObject(object obj)
        {
			return ExecutionHelper.ToBoolean(obj);
        }

        public static object ToIntObject(object obj)
        {
			return ExecutionHelper.ToInt32(obj);
        }

        public static object ToFloatObject(object obj)
        {
			return ExecutionHelper.ToFloat(obj);
        }

        public static object ToDoubleObject(object obj)
        {
			return ExecutionHelper.ToDouble(obj);
        }

        public static object ToStringObject(object obj)
        {
			return ExecutionHelper.ToString(obj);
        }
		
        /// <summary>
        /// Truthiness rules: null, false, int 0, and float or double zero or NaN are false, and a
        /// string is true only when it is not empty. Any other type reaches the final return and is
        /// true, so a long, a DateTime or any host object is true whatever its value.
        /// </summary>
        public static bool ToBoolean(object obj)
        {
			if (obj == null)
				return false;
			if (obj.GetType() == typeof(bool))
				return (bool)obj;
			if (obj.GetType() == typeof(int))
				return ((int)obj != 0);
			if (obj.GetType() == typeof(float))
			{
				float flt = (float)obj;

				// Negative zero equals 0 and is therefore false. NaN needs its own test because
				// NaN == 0 is false.
				return (!(flt == 0 || float.IsNaN(flt)));
			}
			if (obj.GetType() == typeof(double))
			{
				double dbl = (double)obj;

				return (!(dbl == 0 || double.IsNaN(dbl)));
			}
			if (obj.GetType() == typeof(string))
			{
				return (((string)obj) != string.Empty);
			}

			return true;
        }
		
        public static int ToInt32(object obj)
        {
			if (obj != null && obj.GetType() == typeof(int))
				return (int)obj;

			double dbl = ToDouble(obj); // Convert to double first, then convert down to 32

			if (double.IsNaN(dbl) || double.IsInfinity(dbl) || dbl == 0.0) return 0;
			return (int)dbl;
        }

		/// <summary>
		/// Same path as ToInt32, but it produces a uint. A boxed int is cast directly, so in the
		/// default unchecked context -1 becomes 4294967295. ShiftOperator uses only the low five
		/// bits of this result.
		/// </summary>
		public static uint ToUint32(object obj)
		{
			if (obj != null)
			{
				if (obj.GetType() == typeof(int))
					return (uint)(int)obj;
				if (obj.GetType() == typeof(uint))
					return (uint)obj;
			}
			
			double dbl = ToDouble(obj); // Convert to double first, then convert down to 32
			
			if (double.IsNaN(dbl) || double.IsInfinity(dbl) || dbl == 0.0) return 0;
			return (uint)dbl;
		}
		
        public static float ToFloat(object obj)
        {
			if (obj == null)
				return 0;
			if (obj.GetType() == typeof(bool))
				return (((bool)obj) ? 1 : 0);
			if (obj.GetType() == typeof(int))
				return (int)obj;
			if (obj.GetType() == typeof(float))
				return (float)obj;
			if (obj.GetType() == typeof(double))
				return (float)(double)obj;
			if (obj.GetType() == typeof(string))
			{
				float result;

				// Parsing uses the invariant culture, so '.' is the decimal separator whatever the
				// machine locale. Leading and trailing whitespace, a sign and an exponent are
				// accepted, but thousands separators are not: " -1.5e2 " parses to -150, while
				// "1,000" gives NaN.
				if (float.TryParse((string)obj, NumberStyles.Integer | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
					return result;
				else
					return float.NaN;
			}

			return float.NaN;
        }

        /// <summary>
        /// Numeric conversion used by most operators. null is 0, booleans are 1 or 0, and int, long
        /// and float widen exactly. Strings are parsed, and any other type is NaN. NaN is how a
        /// failed conversion travels onward; for example, LessThanCompare turns it into an
        /// undefined result.
        /// </summary>
        public static double ToDouble(object obj)
        {
			if (obj == null)
				return 0.0;
			if (obj.GetType() == typeof(bool))
				return (((bool)obj) ? 1.0 : 0.0);
			if (obj.GetType() == typeof(int))
				return (int)obj;
			if (obj.GetType() == typeof(long))
				return (long)obj;
			if (obj.GetType() == typeof(float))
				return (float)obj;
			if (obj.GetType() == typeof(double))
				return (double)obj;
			if (obj.GetType() == typeof(string))
			{
				double result;

				// Same NumberStyles and invariant culture as ToFloat, so a string parses
				// identically apart from precision and range.
				if (double.TryParse((string)obj, NumberStyles.Integer | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
					return result;
				else
					return double.NaN;
			}

			return double.NaN;
        }

        /// <summary>
        /// Produces the script-facing string form. null becomes "null", and booleans are lowercase,
        /// unlike .NET's "True" and "False". float and double use the invariant culture, so 1.5
        /// prints as "1.5" on any locale. int uses its default ToString, and other types use their
        /// own ToString.
        /// </summary>
        public static string ToString(object obj)
        {
			if (obj == null)
				return "null";
			if (obj.GetType() == typeof(bool))
				return (((bool)obj) ? "true" : "false");
			if (obj.GetType() == typeof(int))
				return ((int)obj).ToString();
			if (obj.GetType() == typeof(float))
				return ((float)obj).ToString(CultureInfo.InvariantCulture);
			if (obj.GetType() == typeof(double))
				return ((double)obj).ToString(CultureInfo.InvariantCulture);
			if (obj.GetType() == typeof(string))
				return (string)obj;
			
			return obj.ToString();
        }
		
        public static bool EqualityCompare(object left, object right)
        {
			// Both are null - i.e. they're equal
			if (left == null && right == null)
				return true;

			// One is null, the other isn't - i.e. they're not equal
			if (left == null || right == null)
				return false;

			// They're both of the same type
			if (left.GetType() == right.GetType())
			{
				if (left.GetType() == typeof(bool))
				{
					if ((bool)left != (bool)right)
						return false;
				}
				else if (left.GetType() == typeof(int))
				{
					if ((int)left != (int)right)
						return false;
				}
				else if (left.GetType() == typeof(float))
				{
					if ((float)left != (float)right)
						return false;
				}
				else if (left.GetType() == typeof(double))
				{
					if ((double)left != (double)right)
						return false;
				}
				else if (left.GetType() == typeof(string))
				{
					if ((string)left != (string)right)
						return false;
				}
				else
				{
					// Both operands are statically typed object here, so != is reference identity.
					// Two separately boxed values of a type not listed above are unequal even when
					// they hold the same value.
					if (left != right)
						return false;
				}
			}
			// They're two different types
			else
			{
				// Mixed types fall back to a numeric comparison. A string that does not parse
				// becomes NaN, so "abc" compared with any number is false.
				double leftDouble = ToDouble(left);
				double rightDouble = ToDouble(right);
				
				if (leftDouble != rightDouble)
					return false;
			}
			
			return true;
        }
		
        public static object LessThanCompare(object left, object right)
        {
			if (left is int && right is int)
				return ((int)left < (int)right);

            if (left is DateTime && right is DateTime)
                return ((DateTime)left < (DateTime)right);

            double leftDouble = ExecutionHelper.ToDouble(left);
			double rightDouble = ExecutionHelper.ToDouble(right);

			// op1 and op2 are both NaN - i.e. return undefined
			if (double.IsNaN(leftDouble) || double.IsNaN(rightDouble))
				return null;

			// op1 and op2 are the same number - i.e. return false
			if (leftDouble == rightDouble)
				return false;

			// op1 is +infinity
			if (double.IsPositiveInfinity(leftDouble))
				return false;

			// op2 is +infinity
			if (double.IsPositiveInfinity(rightDouble))
				return true;

			// op2 is -infinity
			if (double.IsNegativeInfinity(rightDouble))
				return false;

			// op1 is -infinity
			if (double.IsNegativeInfinity(leftDouble))
				return true;

			return leftDouble < rightDouble;
        }
		
        /// <summary>
        /// Applies a one-operand operator to oldValue; lastRef is written only for ++ and --. Each
        /// branch first looks for the matching op_ function on the operand's type definition and
        /// calls it with a null base object, so such functions must be static and take exactly one
        /// argument. Without one, ints stay ints and every other value becomes a double; for
        /// example, ++ on "5" stores and returns 6.0. An unrecognised symbol throws an
        /// EcmaException.
        /// </summary>
        public static object UnaryOperator(Reference lastRef, object oldValue , string symbol, Script script, CharacterPosition characterPosition)
        {
			if (symbol == "++")
			{
				IdentifierEnvironment typeEnvLeft = oldValue == null ? null : TypeLibrary.Get().GetTypeDefinition(oldValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Increment"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Increment");

					object operatorResult = ExecutionHelper.CallObject(null, operatorFunction, new object[] {oldValue}, script, characterPosition);
					// The result of a custom increment is both stored through the reference and
					// returned, so the expression yields the new value rather than the old one.
					ExecutionHelper.PutValue(lastRef, operatorResult, characterPosition);

					return operatorResult;
				}
				if(oldValue != null && oldValue.GetType() == typeof(int))
				{
				    int newValue = (int)oldValue + 1;
				    ExecutionHelper.PutValue(lastRef, newValue, characterPosition);
				
				    return newValue;
				}
				// Non-int operands, including null (0.0) and bool, become doubles, so a float
				// variable is stored back as a double after ++ or --.
				double newValueD = (double)ToDouble(oldValue) + 1;
				ExecutionHelper.PutValue(lastRef, newValueD, characterPosition);
				
				return newValueD;			
			}
			if (symbol == "--")
			{
				IdentifierEnvironment typeEnvLeft = oldValue == null ? null : TypeLibrary.Get().GetTypeDefinition(oldValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Decrement"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Decrement");

					object operatorResult = ExecutionHelper.CallObject(null, operatorFunction, new object[] {oldValue}, script, characterPosition);
					ExecutionHelper.PutValue(lastRef, operatorResult, characterPosition);

					return operatorResult;
				}
				if(oldValue != null && oldValue.GetType() == typeof(int))
				{
				    int newValue = (int)oldValue - 1;
				    ExecutionHelper.PutValue(lastRef, newValue, characterPosition);
				    
				    return newValue;
				}
				double newValueD = (double)ToDouble(oldValue) - 1;
				ExecutionHelper.PutValue(lastRef, newValueD, characterPosition);
				
				return newValueD;
			}
			if (symbol == "+")
			{
				IdentifierEnvironment typeEnvLeft = oldValue == null ? null : TypeLibrary.Get().GetTypeDefinition(oldValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_UnaryPlus"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_UnaryPlus");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {oldValue}, script, characterPosition);
				}
				if(oldValue != null && oldValue.GetType() == typeof(int))
				{
					// Unary plus on an int returns it unchanged. On other values it acts as a
					// numeric conversion: +"4" gives 4.0 and +null gives 0.0.
					int newValue = (int)oldValue;
					return newValue;
				}		
				double newValueD = (double)ToDouble(oldValue);
				return newValueD;
			}
			if (symbol == "-")
			{
				IdentifierEnvironment typeEnvLeft = oldValue == null ? null : TypeLibrary.Get().GetTypeDefinition(oldValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_UnaryNegation"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_UnaryNegation");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {oldValue}, script, characterPosition);
				}
				if(oldValue != null && oldValue.GetType() == typeof(int))
				{
					int newValue = (int)oldValue;
					// Negating an int stays an int; -"4" takes the double path below and gives
					// -4.0.
					return -newValue;
				}
				double newValueD = (double)ToDouble(oldValue);
				return -newValueD;
			}
			if (symbol == "~")
			{
				IdentifierEnvironment typeEnvLeft = oldValue == null ? null : TypeLibrary.Get().GetTypeDefinition(oldValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_OnesComplement"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_OnesComplement");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {oldValue}, script, characterPosition);
				}
				// Bitwise not works on the ToInt32 result, so ~5.9 is ~5 = -6 and ~"x" is ~0 = -1.
				int newValue = ToInt32(oldValue);
				return ~newValue;
			}
			if (symbol == "!")
			{
				IdentifierEnvironment typeEnvLeft = oldValue == null ? null : TypeLibrary.Get().GetTypeDefinition(oldValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_LogicalNot"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_LogicalNot");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {oldValue}, script, characterPosition);
				}
				// Logical not uses ToBoolean, so !0 and !null are true and !"a" is false.
				bool newValue = ToBoolean(oldValue);
				return !(newValue);
			}

			throw new EcmaException(characterPosition + " Unknown postfix operator '" + symbol + "'.");
        }

		/// <summary>
		/// Bitwise OR, XOR and AND share one shape. A custom operator is looked up only on the left
		/// operand's type and receives both operands. Otherwise both sides are truncated with
		/// ToInt32: 5.7 | 2 is 5 | 2 = 7, and "12" | 1 is 13. The left operand's GetType is called,
		/// so it must be non-null.
		/// </summary>
		public static object BitwiseOrOperator(object leftValue, object rightValue, Script script, CharacterPosition characterPosition)
		{
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_BitwiseOr"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_BitwiseOr");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				
				int leftInt = ToInt32(leftValue);
				int rightInt = ToInt32(rightValue);
				
				return leftInt | rightInt;
			

		}

		/// <summary>
		/// Without op_ExclusiveOr, XOR applies to the ToInt32 values, e.g. 6 ^ 3 = 5 and 2.9 ^ 1 =
		/// 3.
		/// </summary>
		public static object BitwiseXorOperator(object leftValue, object rightValue, Script script, CharacterPosition characterPosition)
		{
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_ExclusiveOr"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_ExclusiveOr");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				
				int leftInt = ToInt32(leftValue);
				int rightInt = ToInt32(rightValue);
				
				return leftInt ^ rightInt;
			

		}

		/// <summary>
		/// Without op_BitwiseAnd, AND applies to the ToInt32 values, e.g. 6 &amp; 3 = 2, and -1
		/// &amp; x keeps every bit of x.
		/// </summary>
		public static object BitwiseAndOperator(object leftValue, object rightValue, Script script, CharacterPosition characterPosition)
		{
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_BitwiseAnd"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_BitwiseAnd");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				
				int leftInt = ToInt32(leftValue);
				int rightInt = ToInt32(rightValue);
				
				return leftInt & rightInt;
			

		}
		
		/// <summary>
		/// Wraps EqualityCompare for == and !=. The script argument is unused, and the position
		/// appears only in the unknown-symbol error. Both symbols share the same loose comparison,
		/// so != is exactly its negation.
		/// </summary>
		public static bool EqualityOperator(object leftValue, object rightValue, string symbol, Script script, CharacterPosition characterPosition)
		{
			if (symbol == "==")
			{
				// these are not equal
				if (!EqualityCompare(leftValue, rightValue))
					return false;
			}
			else if (symbol == "!=")
			{
				// these are equal and we're checking inequality
				if (EqualityCompare(leftValue, rightValue))
					return false;
			}
			else
				throw new EcmaException(characterPosition + " Unknown equality operator '" + symbol + "'.");

			return true;
		}
		
		/// <summary>
		/// Builds all four relations from LessThanCompare: a &gt; b is b &lt; a, a &lt;= b is not
		/// (b &lt; a), and a &gt;= b is not (a &lt; b). An undefined (null) result makes every
		/// relation false. That is why &lt;= cannot be written as the negation of &gt;: NaN &lt;= 1
		/// and NaN &gt; 1 are both false.
		/// </summary>
		public static bool RelationalOperator(object leftValue, object rightValue, string symbol, Script script, CharacterPosition characterPosition)
		{
			if (symbol == "<")
			{
				object lessResult = LessThanCompare(leftValue, rightValue);
				
				// the result is undefined
				if (lessResult == null)
					return false;

				// leftValue is NOT less than rightValue
				if ((bool)lessResult == false)
					return false;					
			} else if (symbol == ">")
			{
				// Operands are swapped, so a > b is evaluated as b < a.
				object lessResult = LessThanCompare(rightValue, leftValue);
				
				// the result is undefined
				if (lessResult == null)
					return false;
				
				// rightValue is NOT less than leftValue
				if ((bool)lessResult == false)
					return false;					
			}
			else if (symbol == "<=")
			{
				// Swapped as for >, and a true result means a > b, so <= must fail.
				object lessResult = LessThanCompare(rightValue, leftValue);
				
				// the result is undefined
				if (lessResult == null)
					return false;
				
				// rightValue is less than leftValue
				if ((bool)lessResult == true)
					return false;					
			} else if (symbol == ">=")
			{
				object lessResult = LessThanCompare(leftValue, rightValue);
				
				// the result is undefined
				if (lessResult == null)
					return false;
				
				// leftValue is less than rightValue
				if ((bool)lessResult == true)
					return false;					
			} else
				throw new EcmaException(characterPosition + " Unknown relational operator '" + symbol + "'.");
				
			return true;
		}
		
		/// <summary>
		/// Shifts use the ToInt32 value of the left side and the ToUint32 value of the right side,
		/// masked to the low five bits. So 1 &lt;&lt; 33 shifts by 1 and gives 2, and a count of -1
		/// becomes 31. &gt;&gt; on an int is arithmetic and keeps the sign: -8 &gt;&gt; 1 is -4. A
		/// custom op_LeftShift or op_RightShift on the left operand's type takes priority.
		/// </summary>
		public static object ShiftOperator(object leftValue, object rightValue, string symbol, Script script, CharacterPosition characterPosition)
		{
			if(symbol == "<<")
			{
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_LeftShift"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_LeftShift");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				int leftInt = ToInt32(leftValue);
				uint rightInt = ToUint32(rightValue);
				
				return leftInt << ((int)rightInt & 0x1F);

			}
			else if(symbol == ">>")
			{
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_RightShift"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_RightShift");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				int leftInt = ToInt32(leftValue);
				uint rightInt = ToUint32(rightValue);
				
				return leftInt >> ((int)rightInt & 0x1F);				
			}

			throw new EcmaException(characterPosition + " Unknown shift operator '" + symbol + "'.");
		}
				
		public static object AdditionOperator(object leftValue, object rightValue, string symbol, Script script, CharacterPosition characterPosition)
		{
			if (symbol == "+")
			{
				// op_Addition for int's
				if (leftValue.GetType() == typeof(int) && rightValue.GetType() == typeof(int))
				{
					return (int)leftValue + (int)rightValue;
				}
				
				// string
				if (leftValue.GetType() == typeof(string) || rightValue.GetType() == typeof(string))
				{
					// ToString is used so that booleans and numbers appear in script form: "x" +
					// 1.5 gives "x1.5" and "x" + true gives "xtrue".
					return ExecutionHelper.ToString(leftValue) + ExecutionHelper.ToString(rightValue);
				}
				
				// op_Addition
				
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());
				
				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Addition"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Addition");
					
					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				// Numeric fallback: operands that do not convert become NaN, so the sum is NaN
				// rather than an error.
				double leftDouble = ExecutionHelper.ToDouble(leftValue);
				double rightDouble = ExecutionHelper.ToDouble(rightValue);
				
				return leftDouble + rightDouble;
			}
			else if (symbol == "-")
			{
				// op_Subtraction for int's
				if (leftValue.GetType() == typeof(int) && rightValue.GetType() == typeof(int))
				{
					return (int)leftValue - (int)rightValue;
				}
				
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Subtraction"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Subtraction");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				double leftDouble = ExecutionHelper.ToDouble(leftValue);
				double rightDouble = ExecutionHelper.ToDouble(rightValue);

				return leftDouble - rightDouble;
			}

			throw new EcmaException(characterPosition + " Unknown additive operator '" + symbol + "'.");
		}
		
		public static object MultiplyOperator(object leftValue, object rightValue, string symbol, Script script, CharacterPosition characterPosition)
		{

			
			if (symbol == "*")
			{
				if(leftValue.GetType() == typeof(string) && rightValue.GetType() == typeof(int))
				{
					string left = (string)leftValue;
					int right = (int)rightValue;
					string total = string.Empty;
					for(int i = 0; i < right; i++)
					{
						total = total + left;
					}
					return total;
				}
				if(leftValue.GetType() == typeof(int) && rightValue.GetType() == typeof(string))
				{
					string right = (string)rightValue;
					int left = (int)leftValue;
					string total = string.Empty;
					for(int i = 0; i < left; i++)
					{
						total = total + right;
					}
					return total;
				}
				
				if (leftValue.GetType() == typeof(int) && rightValue.GetType() == typeof(int))
				{
					return (int)leftValue * (int)rightValue;
				}
				
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Multiply"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Multiply");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				double leftDouble = ExecutionHelper.ToDouble(leftValue);
				double rightDouble = ExecutionHelper.ToDouble(rightValue);

				return leftDouble * rightDouble;
			}
			else if (symbol == "/")
			{
				if (leftValue.GetType() == typeof(int) && rightValue.GetType() == typeof(int))
				{
					// Integer division truncates toward zero and stays an int, e.g. 7 / 2 is 3 and
					// -7 / 2 is -3.
					return (int)leftValue / (int)rightValue;
				}
				
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Division"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Division");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				double leftDouble = ExecutionHelper.ToDouble(leftValue);
				double rightDouble = ExecutionHelper.ToDouble(rightValue);

				// In the double fallback a zero divisor follows IEEE rules, giving infinity or NaN
				// instead of throwing.
				return leftDouble / rightDouble;
			}
			else if (symbol == "%")
			{
				if (leftValue.GetType() == typeof(int) && rightValue.GetType() == typeof(int))
				{
					// The int remainder takes the sign of the dividend, e.g. -7 % 3 is -1.
					return (int)leftValue % (int)rightValue;
				}
				
				IdentifierEnvironment typeEnvLeft = TypeLibrary.Get().GetTypeDefinition(leftValue.GetType());

				if (typeEnvLeft != null && typeEnvLeft.HasIdentifier("op_Modulus"))
				{
					object operatorFunction = typeEnvLeft.GetIdentifier("op_Modulus");

					return ExecutionHelper.CallObject(null, operatorFunction, new object[] {leftValue, rightValue}, script, characterPosition);
				}

				double leftDouble = ExecutionHelper.ToDouble(leftValue);
				double rightDouble = ExecutionHelper.ToDouble(rightValue);

				// The double remainder also follows the dividend's sign, e.g. 5.5 % 2 is 1.5.
				return leftDouble % rightDouble;
			}

			throw new EcmaException(characterPosition + " Unknown multiplicative operator '" + symbol + "'.");
		}
		
        /// <summary>
        /// Returns the value for a given identifier reference.
        /// </summary>
        /// <param name="reference">
        /// The variable reference whose value is to be retrieved.
        /// </param>
        /// <returns>
        /// The value of the variable.
        /// </returns>
        public static object GetValue(Reference reference, CharacterPosition characterPosition)
        {
			// A reference with neither a base environment nor a direct value reads as null. A
			// non-null nonreference is a plain value held in the reference and is returned as is,
			// without a lookup.
			if (reference.baseEnvironment == null && reference.nonreference == null)
				return null;

			if (reference.nonreference == null)
			{
				object result;

				// Lookup goes through baseEnvironment. When the name is missing there and the base
				// object is a DynamicObject, the value comes from its attributes instead. This is
				// how references that GetMemberIdentifier builds for undeclared members of dynamic
				// objects are read.
				if (reference.baseEnvironment.HasIdentifier(reference.identifierName))
				{
					result = reference.baseEnvironment.GetIdentifier(reference.identifierName);
				}
				else
				{
                    DynamicObject baseAsDynamicObject = reference.baseObject as DynamicObject;
                    if(baseAsDynamicObject != null)
                    {
                        result = baseAsDynamicObject.GetAttribute(reference.identifierName);
                    }
                    else
                    {
                        // Otherwise GetIdentifier is still called, so its behaviour for the
                        // missing name decides the outcome. Any exception it throws is rewrapped
                        // with the script position.
                        try
                        {
                            result = reference.baseEnvironment.GetIdentifier(reference.identifierName);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(characterPosition + " " + ex);
                        }
                    }
				}

				// A field or property entry is not the value itself; it is read through prop.Get
				// on the base object. A null base, or a base whose type is exactly
				// IdentifierEnvironment, means access through a definition and requires a static
				// member. Any other base is an instance and requires a non-static member.
				// CallObject applies the same rule to functions.
				if (result is IFieldProperty)
				{
					IFieldProperty prop = result as IFieldProperty;

					if (reference.baseObject == null)
					{
						if (!prop.isStatic)
							throw new EcmaException(characterPosition + " Cannot access a non-static field/property from a definition. Expecting a static field/property.");
					}
					else if (reference.baseObject.GetType() == typeof(IdentifierEnvironment))
					{
						if (!prop.isStatic)
							throw new EcmaException(characterPosition + " Cannot access a non-static field/property from a definition. Expecting a static field/property.");
					}
					else
					{
						if (prop.isStatic)
							throw new EcmaException(characterPosition + " Cannot access a static field/property from an object. Expecting a non-static (member) field/property.");
					}
							
					return prop.Get(reference.baseObject, characterPosition);
				}

				return result;
			}
			else
			{
				return reference.nonreference;
			}
        }
		
        /// <summary>
        /// Puts a given value into the given reference.
        /// </summary>
        /// <param name="reference">
        /// The variable reference where the value is to be put.
        /// </param>
        /// <param name="obj">
        /// The value to be put inside the variable.
        /// </param>
        public static void PutValue(Reference reference, object obj, CharacterPosition characterPosition)
        {
			// Writing needs an environment to resolve the name in, so a reference that only
			// carries a direct value cannot be assigned to.
			if (reference.baseEnvironment == null)
				throw new EcmaException(characterPosition + " Cannot put value into null.");

			object currentValue;
			try
			{
                if (Script.verboseScriptIdentifierDebugging)
                    Console.WriteLine("assign a " + (obj != null ? obj.GetType().Name : "NULL") + " to a " + (reference.baseObject != null ? reference.baseObject.GetType().Name : "NULL") + "." + reference.identifierName);

				// This read checks that the name exists and fetches any field or property wrapper.
				// If it throws and the base object is a DynamicObject, the value is stored through
				// the object's indexer, which is how scripts assign members a dynamic object's
				// definition lacks. Any other base rethrows as an ApplicationException with the
				// position.
				currentValue = reference.baseEnvironment.GetIdentifier(reference.identifierName); // check if the identifier exists
			}
			catch (Exception ex)
			{
				DynamicObject baseAsDynamicObject = reference.baseObject as DynamicObject;
				if (baseAsDynamicObject != null)
				{
					baseAsDynamicObject[reference.identifierName] = obj;
					return;
				}

				throw new ApplicationException(characterPosition + " " + ex);
			}

            // Properties are written through prop.Put on the base object, and only after the
            // writability check. Plain identifiers are replaced in the environment instead.
            if (currentValue is IFieldProperty)
			{
				IFieldProperty prop = currentValue as IFieldProperty;
				
				if (!prop.isWritable)
					throw new EcmaException(characterPosition + " Cannot put value into read-only property.");
				
				prop.Put(reference.baseObject, obj, characterPosition);
			}
			else
			{
				// need to make sure we replace the best identifier we can find hence why we use the base environment given to us
				// instead of just using the base object as an identifier environment
				reference.baseEnvironment.PutIdentifier(reference.identifierName, obj);
			}
        }
		
		
        /// <summary>
        /// Invokes a callable object.
        /// </summary>
        /// <param name="callableObject">
        /// The function being invoked.
        /// </param>
        /// <param name="arguments">
        /// The arguments being used for function invocation.
        /// </param>
        /// <returns>
        /// The return value of the function returned.
        /// </returns>
        public static object CallObject(object baseObject, object callableObject, object[] arguments, Script script, CharacterPosition characterPosition)
        {
			// Invocation requires an ICallableProperty; anything else, including null, raises an
			// EcmaException. The static versus instance check mirrors GetValue, so the operator
			// helpers, which pass a null base object, can only reach static operator functions.
			if (callableObject == null)
				throw new EcmaException(characterPosition + " Cannot call a null object.");

			if (callableObject is ICallableProperty)
			{
				ICallableProperty callable = callableObject as ICallableProperty;

				if (baseObject == null)
				{
					if (!callable.isStatic)
						throw new EcmaException(characterPosition + " Cannot call a non-static function from a definition. Expecting a static function.");
				}
				else if (baseObject.GetType() == typeof(IdentifierEnvironment))
				{
					if (!callable.isStatic)
						throw new EcmaException(characterPosition + " Cannot call a non-static function from a definition. Expecting a static function.");
				}
				else
				{
					if (callable.isStatic)
						throw new EcmaException(characterPosition + " Cannot call a static function from an object. Expecting a non-static (member) function.");
				}

				// Argument counts must match exactly. For example, a one-argument op_Increment
				// called with two arguments fails here before any invocation.
				if (arguments.Length != callable.numOfArguments)
					throw new EcmaException(characterPosition + " Incorrect number of arguments, expected " + (callable.numOfArguments) + ", passed " + (arguments.Length) + ".");

				try
				{
					// Any exception from the invocation, including an EcmaException raised by
					// script code, is rewrapped as an ApplicationException that carries the
					// position and the full ToString of the original.
					return callable.Invoke(script, baseObject, arguments, characterPosition);
				}
				catch (Exception ex)
				{
					throw new ApplicationException(characterPosition + " Caught exception of type '" + ex.GetType() + "' on function invocation: '" + ex);
				}
			}
			else
				throw new EcmaException(characterPosition + " Cannot call object of type '" + callableObject.GetType() + "'.");		
        }
		
        /// <summary>
        /// Resolves baseRef to a value and returns a Reference to identifierName as a member of
        /// that value, for later use by GetValue, PutValue or CallObject. A null value, a callable
        /// value, or a member missing from the relevant definition raises an EcmaException.
        /// </summary>
        public static Reference GetMemberIdentifier(string identifierName, Script script, Reference baseRef, CharacterPosition characterPosition)
        {
			object prevExecVar = ExecutionHelper.GetValue(baseRef, characterPosition);
			
			if (prevExecVar == null)
				throw new EcmaException(characterPosition + " Cannot access member of null type. Tried accessing identifier '" + identifierName + "' in reference '" + baseRef.identifierName + "' in environment '" + baseRef.baseEnvironment.name + "'.");
			
			// A value whose type is exactly IdentifierEnvironment is itself a definition. The
			// member is looked up in it, and the reference uses it as both base object and
			// environment, so GetValue and CallObject then require static members.
			if (prevExecVar.GetType() == typeof(IdentifierEnvironment))
			{
				IdentifierEnvironment env = prevExecVar as IdentifierEnvironment;

                if (Script.verboseScriptIdentifierDebugging)
                    Console.WriteLine("Searching " + env.name + " for " + identifierName);

				if (!env.HasIdentifier(identifierName))
					throw new EcmaException(characterPosition + " Object definition (" + prevExecVar.GetType() + ") does not contain identifier '" + identifierName + "'.");
				
				Reference execVar1 = new Reference();
				// nonreference stays null so that GetValue performs a lookup instead of returning
				// a stored value.
				execVar1.nonreference = null;
				execVar1.baseObject = prevExecVar;
				execVar1.baseEnvironment = env;
				execVar1.identifierName = identifierName;
				
				return execVar1;
			}
			else if (prevExecVar is ICallableProperty)
			{
				throw new EcmaException(characterPosition + " Cannot access member of non-native or non-object type. (" + prevExecVar.GetType() + ")");
			}
			
			// For ordinary objects the member is looked up in the type definition from
			// TypeLibrary, while the object itself becomes the base object, so field, property and
			// method entries act on that instance.
			IdentifierEnvironment thisType = TypeLibrary.Get().GetTypeDefinition(prevExecVar.GetType());

			if (thisType == null)
				throw new EcmaException(characterPosition + " Cannot find object definition for identifier '" + identifierName + "' of type '" + prevExecVar.GetType() + "'.");

			if (Script.verboseScriptIdentifierDebugging)
                Console.WriteLine("Searching " + thisType.name + " for " + identifierName);

			// DynamicObject instances may name members their definition lacks; GetValue and
			// PutValue then fall back to the object's own attributes.
			if (!thisType.HasIdentifier(identifierName) && !(prevExecVar is DynamicObject))
				throw new EcmaException(characterPosition + " Object definition (" + prevExecVar.GetType() + ") does not contain identifier '" + identifierName + "'.");
			
			Reference execVar = new Reference();
			execVar.nonreference = null;
			execVar.baseObject = prevExecVar;
			execVar.baseEnvironment = thisType;
			execVar.identifierName = identifierName;
			
			return execVar;
        }
    }
}
