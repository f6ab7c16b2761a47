/*
 * Defines the static functions that scripts call directly, each marked [ExposedFunction]. They
 * construct objects, DateTime and TimeSpan values, write to the console, and inspect objects
 * through the TypeLibrary definitions that GlobalEnvironment registers. They also handle object[]
 * arrays and parse strings. The parsers return a boxed value on success and null on failure
 * instead of throwing. Inspect and ObjectHasIdentifier catch exceptions, while the other functions
 * let CLR exceptions propagate to the caller.
 */
using System;
using System.Collections;
using Explorer.Document;

namespace EcmaScript
{
    public static class GlobalHooks
    {
        [ExposedFunction]
        public static DynamicObject CreateObject()
        {
            return new DynamicObject();
        }


        [ExposedFunction]
        public static DateTime CreateDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond, DateTimeKind kind)
        {
            // Out-of-range parts throw ArgumentOutOfRangeException, for example month 13 or hour
            // 24.
            return new DateTime(year, month, day, hour, minute, second, millisecond, kind);
        }

        [ExposedFunction]
        public static TimeSpan CreateTimeSpan(int days, int hours, int minutes, int seconds, int milliseconds)
        {
            // Parts may exceed their unit and carry over, so (0, 25, 0, 0, 0) gives one day and
            // one hour.
            return new TimeSpan(days, hours, minutes, seconds, milliseconds);
        }

        [ExposedFunction]
        public static object Print(object argument)
        {
            string outString;
            // A null argument is printed as the text "null". The function returns null whatever it
            // printed.
            if (argument == null)
            {
                outString = "null";
            }
            else
            {
                outString = argument.ToString();
            }
            Explorer.Console.Get().Write(outString, false);
            return null;
        }

        [ExposedFunction]
        public static object Inspect(object objectToInspect)
        {
            try
            {
                string info = string.Empty;
                IdentifierEnvironment definition;

                // A null object falls back to the definition registered for GlobalHooks.
                if (objectToInspect == null)
                {
                    definition = TypeLibrary.Get().GetTypeDefinition(typeof(GlobalHooks));
                }
                else
                {
                    definition = TypeLibrary.Get().GetTypeDefinition(objectToInspect.GetType());
                }

                if (definition == null)
                {
                    info += "Cannot find a type definition for object.\n";
                }
                else
                {
                    // The listing is both written to the script console and returned as one
                    // newline-separated string.
                    string[] allIdentifiers = definition.GetAllIdentifiers(0, false);

                    foreach (string identifier in allIdentifiers)
                    {
                        info += identifier + "\n";
                    }
                }


                Explorer.Console.Get().Write(info, false);

                return info;
            }
            catch (Exception e)
            {
                // A failure is reported on System.Console rather than the script console, and the
                // function then returns null.
                System.Console.WriteLine(e.Message);
            }

            return null;
        }

        [ExposedFunction]
        public static bool ObjectHasIdentifier(object objectToInspect, string identifierName)
        {
            try
            {
                // A null object, a type without a registered definition, or any exception all give
                // false.
                if (objectToInspect == null)
                {
                    return false;
                }

                IdentifierEnvironment definition = TypeLibrary.Get().GetTypeDefinition(objectToInspect.GetType());

                if (definition == null)
                {
                    return false;
                }

                return definition.HasIdentifier(identifierName);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return false;
        }

        [ExposedFunction]
        public static void Iterate(IEnumerable item, Document document, string functionName)
        {
            foreach (object arg in item)
            {
                // Runs the named script function once per element in enumeration order, passing
                // that element as its parameter.
                document.ExecuteScriptWithParameter(functionName, arg);
            }
        }

        [ExposedFunction]
        public static object[] Split(string orig, string split)
        {
            // Each character of split is a separate delimiter, so "a,b;c" split on ",;" gives "a",
            // "b", "c". Adjacent delimiters yield empty strings; the items are then copied into an
            // object[].
            string[] items = orig.Split(split.ToCharArray());
            object[] results = new object[items.Length];
            items.CopyTo(results, 0);
            return results;
        }

        [ExposedFunction]
        public static int Length(object[] array)
        {
            return array.Length;
        }

        [ExposedFunction]
        public static object GetIndex(object[] items, int index)
        {
            // An index outside the array throws IndexOutOfRangeException.
            return items[index];
        }

        [ExposedFunction]
        public static void SetIndex(object[] array, object val, int index)
        {
            // The value comes before the index here, the reverse of GetIndex.
            array.SetValue(val, index);
        }

        [ExposedFunction]
        public static string Join(object[] items, string separator)
        {
            string result = string.Empty;

            // The separator goes only between elements: ["a", 1] with "-" gives "a-1", and an
            // empty array gives an empty string. A null element throws NullReferenceException.
            for (int i = 0; i < items.Length; i++)
            {
                result += items[i].ToString();

                if (i < items.Length - 1)
                {
                    result += separator;
                }
            }

            return result;
        }

        [ExposedFunction]
        public static string OldJoin(string separator, object[] items)
        {
            string result = string.Empty;

            // Produces the same output as Join but takes the separator first; GlobalEnvironment
            // binds this one as string.Join.
            for(int i = 0; i < items.Length; i++)
            {
                result += items[i].ToString();

                if (i < items.Length - 1)
                {
                    result += separator;
                }
            }

            return result;
        }

        [ExposedFunction]
        public static object StringToBool(string inValue)
        {
            bool result;
            if (BoolUtil.TryParse(inValue, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        [ExposedFunction]
        public static object StringToInt(string inValue)
        {
            int result;
            // Leading or trailing spaces are accepted, but "12x" yields null.
            if (int.TryParse(inValue, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        [ExposedFunction]
        public static object StringToFloat(string inValue)
        {
            float result;
            // Parsing uses the current culture, so the decimal separator it accepts depends on
            // that culture.
            if (float.TryParse(inValue, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        [ExposedFunction]
        public static object StringToDouble(string inValue)
        {
            double result;
            if (double.TryParse(inValue, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        [ExposedFunction]
        public static object FloatToDouble(float inValue)
        {
            // Widening is exact but exposes the float's binary value: 0.1f becomes about
            // 0.100000001490116.
            return (double)inValue;
        }

        [ExposedFunction]
        public static object DoubleToFloat(double inValue)
        {
            // Precision is lost, and magnitudes beyond about 3.4E38 become infinity.
            return (float)inValue;
        }
    }
}
