/*
 * Builds one shared global scripting scope and registers a set of .NET types in it under
 * script-visible names. Each name is paired with a factory delegate that IdentifierEnvironment can
 * call with that name and type. Every hand-written factory follows the same steps: it creates a
 * fresh IdentifierEnvironment and registers it with TypeLibrary under the .NET Type. It then fills
 * it with fixed values, PropertyProperty wrappers around reflected properties and
 * NativeCallableProperty wrappers around reflected methods, and returns it. Script names may
 * differ from the .NET member they bind to, which lets two overloads of one .NET method appear
 * under separate script names.
 */
using System;
using System.Reflection;

namespace EcmaScript
{
	/// <summary>
	/// A helper class. Contains public declarations of all global environments so that they can be retrieved
	/// from other classes without declaring environments inside of those classes.
	/// </summary>
	public class GlobalEnvironment
    {
        /// <summary>
        /// Private so that the only way to obtain the scope is Get, which builds it at most once
        /// per stored instance.
        /// </summary>
        private GlobalEnvironment()
        {
            // The field must be assigned before the AddDefinition calls below, since they all go
            // through it; the second argument passes GlobalHooks as the type for the "global"
            // environment itself.
            identifierEnvironment = new IdentifierEnvironment("global", typeof(GlobalHooks));

            // Each call pairs a script name with a .NET type and a factory matching the (string
            // environmentName, Type type) signature of the methods below, so "int" in scripts
            // refers to System.Int32.
            identifierEnvironment.AddDefinition("bool", typeof(bool), new IdentifierEnvironment.DefinitionCreationFunction(CreateBooleanDefinition));
            identifierEnvironment.AddDefinition("int", typeof(int), new IdentifierEnvironment.DefinitionCreationFunction(CreateIntegerDefinition));
            identifierEnvironment.AddDefinition("float", typeof(float), new IdentifierEnvironment.DefinitionCreationFunction(CreateFloatDefinition));
            identifierEnvironment.AddDefinition("double", typeof(double), new IdentifierEnvironment.DefinitionCreationFunction(CreateDoubleDefinition));
            identifierEnvironment.AddDefinition("string", typeof(string), new IdentifierEnvironment.DefinitionCreationFunction(CreateStringDefinition));
            // Math is a static class, but typeof still yields its Type, and the factory binds its
            // static methods through that Type.
            identifierEnvironment.AddDefinition("Math", typeof(Math), new IdentifierEnvironment.DefinitionCreationFunction(CreateMathDefinition));
            identifierEnvironment.AddDefinition("DateTime", typeof(DateTime), new IdentifierEnvironment.DefinitionCreationFunction(CreateDateTimeDefinition));
            identifierEnvironment.AddDefinition("DateTimeKind", typeof(DateTimeKind), new IdentifierEnvironment.DefinitionCreationFunction(CreateDateTimeKindDefinition));
            identifierEnvironment.AddDefinition("DayOfWeek", typeof(DayOfWeek), new IdentifierEnvironment.DefinitionCreationFunction(CreateDayOfWeekDefinition));
            identifierEnvironment.AddDefinition("TimeSpan", typeof(TimeSpan), new IdentifierEnvironment.DefinitionCreationFunction(CreateTimeSpanDefinition));

            // These last three types use the generic
            // IdentifierEnvironment.CreateDefinitionFromType instead of a hand-written member
            // list, so their script members come from that method rather than from this class.
            identifierEnvironment.AddDefinition("IdentifierEnvironment", typeof(IdentifierEnvironment), new IdentifierEnvironment.DefinitionCreationFunction(IdentifierEnvironment.CreateDefinitionFromType));
            identifierEnvironment.AddDefinition("Script", typeof(Script), new IdentifierEnvironment.DefinitionCreationFunction(IdentifierEnvironment.CreateDefinitionFromType));
            identifierEnvironment.AddDefinition("DynamicObject", typeof(DynamicObject), new IdentifierEnvironment.DefinitionCreationFunction(IdentifierEnvironment.CreateDefinitionFromType));
        }

        /// <summary>
        /// Holds the single shared scope; it stays null until the first Get call, and every later
        /// call returns the same object.
        /// </summary>
        static GlobalEnvironment instance = null;
        public static GlobalEnvironment Get()
        {
            // On the first call this runs the constructor, which performs every AddDefinition
            // registration above.
            if (instance == null)
            {
                instance = new GlobalEnvironment();
            }

            return instance;
        }

        /// <summary>
        /// The global domain for the program. This is automatically populated when the program runs
        /// with all types that are exposed to the Scripting system.
        /// </summary>
        public IdentifierEnvironment identifierEnvironment;

        // Type definitions

        // Data Types

        IdentifierEnvironment CreateBooleanDefinition(string environmentName, Type type)
        {
            // Every factory begins by registering the new, still empty definition with TypeLibrary
            // under the .NET type before any members are put into it.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Methods
            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] { }));
            // Passing an empty Type array selects the parameterless ToString overload;
            // GetMethod("ToString") with no type list would throw AmbiguousMatchException, because
            // bool has more than one public ToString.
            definition.PutIdentifier("ToString", ToString_Method);


            // The definition is handed back to the IdentifierEnvironment machinery that invoked
            // this factory.
            return definition;
        }

        IdentifierEnvironment CreateIntegerDefinition(string environmentName, Type type)
        {
            // Same pattern as the boolean factory, with the two range limits added as fixed
            // values.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("MaxValue", int.MaxValue);
            // MaxValue and MinValue are stored as boxed int values at registration time
            // (2147483647 and -2147483648), so scripts read constants rather than calling a
            // property.
            definition.PutIdentifier("MinValue", int.MinValue);

            // Methods
            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] { }));
            // The parameterless overload is chosen by the empty Type array, for the same ambiguity
            // reason as in the boolean factory.
            definition.PutIdentifier("ToString", ToString_Method);


            return definition;
        }

        IdentifierEnvironment CreateDoubleDefinition(string environmentName, Type type)
        {
            // Registers double constants and its static classification methods, which scripts call
            // with the value to test as the argument.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Public fields
            definition.PutIdentifier("Epsilon", Double.Epsilon);
            // NaN does not compare equal to itself under .NET comparison rules, so IsNaN below is
            // the way to test for it.
            definition.PutIdentifier("NaN", Double.NaN);
            definition.PutIdentifier("MaxValue", Double.MaxValue);
            // Double.MinValue is the most negative finite double, about -1.8e308, not the smallest
            // positive one; that is Epsilon, about 4.9e-324.
            definition.PutIdentifier("MinValue", Double.MinValue);
            definition.PutIdentifier("PositiveInfinity", Double.PositiveInfinity);
            definition.PutIdentifier("NegativeInfinity", Double.NegativeInfinity);

            // Methods
            NativeCallableProperty IsInfinity_Method = new NativeCallableProperty(type.GetMethod("IsInfinity"));
            definition.PutIdentifier("IsInfinity", IsInfinity_Method);

            NativeCallableProperty IsNaN_Method = new NativeCallableProperty(type.GetMethod("IsNaN"));
            definition.PutIdentifier("IsNaN", IsNaN_Method);

            NativeCallableProperty IsPositiveInfinity_Method = new NativeCallableProperty(type.GetMethod("IsPositiveInfinity"));
            definition.PutIdentifier("IsPositiveInfinity", IsPositiveInfinity_Method);

            NativeCallableProperty IsNegativeInfinity_Method = new NativeCallableProperty(type.GetMethod("IsNegativeInfinity"));
            definition.PutIdentifier("IsNegativeInfinity", IsNegativeInfinity_Method);

            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] { }));
            definition.PutIdentifier("ToString", ToString_Method);

            return definition;
        }

        IdentifierEnvironment CreateFloatDefinition(string environmentName, Type type)
        {
            // Mirrors the double factory but with Single constants, so each limit has float
            // precision, for example Epsilon is about 1.4e-45 here.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Public fields
            definition.PutIdentifier("Epsilon", Single.Epsilon);
            definition.PutIdentifier("NaN", Single.NaN);
            definition.PutIdentifier("MaxValue", Single.MaxValue);
            definition.PutIdentifier("MinValue", Single.MinValue);
            definition.PutIdentifier("PositiveInfinity", Single.PositiveInfinity);
            definition.PutIdentifier("NegativeInfinity", Single.NegativeInfinity);

            // Methods
            NativeCallableProperty IsInfinity_Method = new NativeCallableProperty(type.GetMethod("IsInfinity"));
            definition.PutIdentifier("IsInfinity", IsInfinity_Method);

            NativeCallableProperty IsNaN_Method = new NativeCallableProperty(type.GetMethod("IsNaN"));
            definition.PutIdentifier("IsNaN", IsNaN_Method);

            NativeCallableProperty IsPositiveInfinity_Method = new NativeCallableProperty(type.GetMethod("IsPositiveInfinity"));
            definition.PutIdentifier("IsPositiveInfinity", IsPositiveInfinity_Method);

            NativeCallableProperty IsNegativeInfinity_Method = new NativeCallableProperty(type.GetMethod("IsNegativeInfinity"));
            definition.PutIdentifier("IsNegativeInfinity", IsNegativeInfinity_Method);

            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] { }));
            definition.PutIdentifier("ToString", ToString_Method);


            return definition;
        }

        IdentifierEnvironment CreateStringDefinition(string environmentName, Type type)
        {
            // Registers the string members scripts may call; methods with overloads are looked up
            // with an explicit parameter list so that exactly one overload is bound.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("Empty", String.Empty);

            // Fields
            PropertyProperty Length_Property = new PropertyProperty(type.GetProperty("Length"));
            definition.PutIdentifier("Length", Length_Property);

            // Methods
            NativeCallableProperty Compare_Method = new NativeCallableProperty(type.GetMethod("Compare", new Type[] { typeof(string), typeof(string) }));
            definition.PutIdentifier("Compare", Compare_Method);

            // Only the two-string Concat overload is exposed, so three pieces need two calls.
            NativeCallableProperty Concat_Method = new NativeCallableProperty(type.GetMethod("Concat", new Type[] { typeof(string), typeof(string) }));
            definition.PutIdentifier("Concat", Concat_Method);

            NativeCallableProperty Contains_Method = new NativeCallableProperty(type.GetMethod("Contains", new Type[] { typeof(string) }));
            definition.PutIdentifier("Contains", Contains_Method);

            NativeCallableProperty EndsWith_Method = new NativeCallableProperty(type.GetMethod("EndsWith", new Type[] { typeof(string) }));
            definition.PutIdentifier("EndsWith", EndsWith_Method);

            // Only the overload with a single format argument is exposed, so only the {0}
            // placeholder can be filled; Format("x={0}", 5) gives "x=5".
            NativeCallableProperty Format_Method = new NativeCallableProperty(type.GetMethod("Format", new Type[] { typeof(string), typeof(object) }));
            definition.PutIdentifier("Format", Format_Method);

            // The overload bound here requires a start index; "abcabc".IndexOf("c", 3) returns 5,
            // and a miss returns -1.
            NativeCallableProperty IndexOf_Method = new NativeCallableProperty(type.GetMethod("IndexOf", new Type[] { typeof(string), typeof(int) }));
            definition.PutIdentifier("IndexOf", IndexOf_Method);

            NativeCallableProperty Insert_Method = new NativeCallableProperty(type.GetMethod("Insert", new Type[] { typeof(int), typeof(string) }));
            definition.PutIdentifier("Insert", Insert_Method);

            // Join is bound to GlobalHooks.OldJoin, taking a separator and an object array, not to
            // any String.Join overload, so its behaviour is defined in GlobalHooks.
            NativeCallableProperty Join_Method = new NativeCallableProperty(typeof(GlobalHooks).GetMethod("OldJoin", new Type[] { typeof(string), typeof(object[]) }));
            definition.PutIdentifier("Join", Join_Method);

            // Searches backward from the given index; "abcabc".LastIndexOf("a", 5) returns 3.
            NativeCallableProperty LastIndexOf_Method = new NativeCallableProperty(type.GetMethod("LastIndexOf", new Type[] { typeof(string), typeof(int) }));
            definition.PutIdentifier("LastIndexOf", LastIndexOf_Method);

            // The one-argument overloads pad with spaces up to the total width; "7".PadLeft(3)
            // gives "  7", and a width below the current length returns the string unchanged.
            NativeCallableProperty PadLeft_Method = new NativeCallableProperty(type.GetMethod("PadLeft", new Type[] { typeof(int) }));
            definition.PutIdentifier("PadLeft", PadLeft_Method);

            NativeCallableProperty PadRight_Method = new NativeCallableProperty(type.GetMethod("PadRight", new Type[] { typeof(int) }));
            definition.PutIdentifier("PadRight", PadRight_Method);

            // Takes a start index and a count; "abcdef".Remove(1, 2) gives "adef".
            NativeCallableProperty Remove_Method = new NativeCallableProperty(type.GetMethod("Remove", new Type[] { typeof(int), typeof(int) }));
            definition.PutIdentifier("Remove", Remove_Method);

            NativeCallableProperty Replace_Method = new NativeCallableProperty(type.GetMethod("Replace", new Type[] { typeof(string), typeof(string) }));
            definition.PutIdentifier("Replace", Replace_Method);

            NativeCallableProperty StartsWith_Method = new NativeCallableProperty(type.GetMethod("StartsWith", new Type[] { typeof(string) }));
            definition.PutIdentifier("StartsWith", StartsWith_Method);

            // Takes a start index and a length, not an end index; "abcdef".Substring(2, 3) gives
            // "cde".
            NativeCallableProperty Substring_Method = new NativeCallableProperty(type.GetMethod("Substring", new Type[] { typeof(int), typeof(int) }));
            definition.PutIdentifier("Substring", Substring_Method);

            // The parameterless ToLower and ToUpper use the current culture's casing rules.
            NativeCallableProperty ToLower_Method = new NativeCallableProperty(type.GetMethod("ToLower", new Type[]{}));
            definition.PutIdentifier("ToLower", ToLower_Method);

            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] { }));
            definition.PutIdentifier("ToString", ToString_Method);

            NativeCallableProperty ToUpper_Method = new NativeCallableProperty(type.GetMethod("ToUpper", new Type[] { }));
            definition.PutIdentifier("ToUpper", ToUpper_Method);

            NativeCallableProperty Trim_Method = new NativeCallableProperty(type.GetMethod("Trim", new Type[] { }));
            definition.PutIdentifier("Trim", Trim_Method);

            // IsNullOrEmpty is static, so scripts pass the string to test as its argument.
            NativeCallableProperty IsNullOrEmpty_Method = new NativeCallableProperty(type.GetMethod("IsNullOrEmpty", new Type[] { typeof(string) }));
            definition.PutIdentifier("IsNullOrEmpty", IsNullOrEmpty_Method);

            return definition;
        }

        IdentifierEnvironment CreateMathDefinition(string environmentName, Type type)
        {
            // Registers constants and static math functions; most functions are bound to their
            // double overload because Math defines one overload per numeric type.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("PI", Math.PI);
            definition.PutIdentifier("E", Math.E);
            // DegToRad is about 0.0174533 and RadToDeg about 57.2958, computed once when this
            // factory runs; 90 * DegToRad is about 1.5708, a right angle in radians.
            definition.PutIdentifier("DegToRad", Math.PI / 180.0);
            definition.PutIdentifier("RadToDeg", 180.0 / Math.PI);

            // Methods
            NativeCallableProperty Abs_Method = new NativeCallableProperty(type.GetMethod("Abs", new Type[] { typeof(double) }));
            definition.PutIdentifier("Abs", Abs_Method);

            NativeCallableProperty Acos_Method = new NativeCallableProperty(type.GetMethod("Acos", new Type[] { typeof(double) }));
            definition.PutIdentifier("Acos", Acos_Method);

            NativeCallableProperty Asin_Method = new NativeCallableProperty(type.GetMethod("Asin", new Type[] { typeof(double) }));
            definition.PutIdentifier("Asin", Asin_Method);

            NativeCallableProperty Atan_Method = new NativeCallableProperty(type.GetMethod("Atan", new Type[] { typeof(double) }));
            definition.PutIdentifier("Atan", Atan_Method);

            NativeCallableProperty Atan2_Method = new NativeCallableProperty(type.GetMethod("Atan2", new Type[] { typeof(double), typeof(double) }));
            definition.PutIdentifier("Atan2", Atan2_Method);

            NativeCallableProperty Ceiling_Method = new NativeCallableProperty(type.GetMethod("Ceiling", new Type[] { typeof(double) }));
            definition.PutIdentifier("Ceiling", Ceiling_Method);

            NativeCallableProperty Cos_Method = new NativeCallableProperty(type.GetMethod("Cos", new Type[] { typeof(double) }));
            definition.PutIdentifier("Cos", Cos_Method);

            NativeCallableProperty Cosh_Method = new NativeCallableProperty(type.GetMethod("Cosh", new Type[] { typeof(double) }));
            definition.PutIdentifier("Cosh", Cosh_Method);

            NativeCallableProperty Exp_Method = new NativeCallableProperty(type.GetMethod("Exp", new Type[] { typeof(double) }));
            definition.PutIdentifier("Exp", Exp_Method);

            NativeCallableProperty Floor_Method = new NativeCallableProperty(type.GetMethod("Floor", new Type[] { typeof(double) }));
            definition.PutIdentifier("Floor", Floor_Method);

            // Fmod is private and static in this class, so the lookup needs NonPublic and Static
            // binding flags; a plain GetMethod would not find it.
            NativeCallableProperty Fmod_Method = new NativeCallableProperty(typeof(GlobalEnvironment).GetMethod("Fmod", BindingFlags.NonPublic | BindingFlags.Static));
            definition.PutIdentifier("Fmod", Fmod_Method);

            // Bound to DoubleUtil's three-double Lerp overload rather than to a method of Math.
            NativeCallableProperty Lerp_Method = new NativeCallableProperty(typeof(DoubleUtil).GetMethod("Lerp", new Type[] { typeof(double), typeof(double), typeof(double) }));
            definition.PutIdentifier("Lerp", Lerp_Method);

            NativeCallableProperty Log_Method = new NativeCallableProperty(type.GetMethod("Log", new Type[] { typeof(double) }));
            definition.PutIdentifier("Log", Log_Method);

            // LogN binds the two-argument Math.Log(value, base) under its own script name because
            // "Log" is already taken by the natural log; LogN(8, 2) gives 3.
            NativeCallableProperty LogN_Method = new NativeCallableProperty(type.GetMethod("Log", new Type[] { typeof(double), typeof(double) }) );
            definition.PutIdentifier("LogN", LogN_Method);

            NativeCallableProperty Log10_Method = new NativeCallableProperty(type.GetMethod("Log10", new Type[] { typeof(double) }));
            definition.PutIdentifier("Log10", Log10_Method);

            NativeCallableProperty Max_Method = new NativeCallableProperty(type.GetMethod("Max", new Type[] { typeof(double), typeof(double) }));
            definition.PutIdentifier("Max", Max_Method);

            NativeCallableProperty Min_Method = new NativeCallableProperty(type.GetMethod("Min", new Type[] { typeof(double), typeof(double) }));
            definition.PutIdentifier("Min", Min_Method);

            NativeCallableProperty Pow_Method = new NativeCallableProperty(type.GetMethod("Pow", new Type[] { typeof(double), typeof(double) }));
            definition.PutIdentifier("Pow", Pow_Method);

            // The one-argument Math.Round rounds midpoints to even: Round(2.5) gives 2 and
            // Round(3.5) gives 4.
            NativeCallableProperty Round_Method = new NativeCallableProperty(type.GetMethod("Round", new Type[] { typeof(double) }));
            definition.PutIdentifier("Round", Round_Method);

            // Sign returns an int of -1, 0 or 1 and throws ArithmeticException for NaN.
            NativeCallableProperty Sign_Method = new NativeCallableProperty(type.GetMethod("Sign", new Type[] { typeof(double) }));
            definition.PutIdentifier("Sign", Sign_Method);

            NativeCallableProperty Sin_Method = new NativeCallableProperty(type.GetMethod("Sin", new Type[] { typeof(double) }));
            definition.PutIdentifier("Sin", Sin_Method);

            NativeCallableProperty Sinh_Method = new NativeCallableProperty(type.GetMethod("Sinh", new Type[] { typeof(double) }));
            definition.PutIdentifier("Sinh", Sinh_Method);

            NativeCallableProperty Sqrt_Method = new NativeCallableProperty(type.GetMethod("Sqrt", new Type[] { typeof(double) }));
            definition.PutIdentifier("Sqrt", Sqrt_Method);

            NativeCallableProperty Tan_Method = new NativeCallableProperty(type.GetMethod("Tan", new Type[] { typeof(double) }));
            definition.PutIdentifier("Tan", Tan_Method);

            NativeCallableProperty Tanh_Method = new NativeCallableProperty(type.GetMethod("Tanh", new Type[] { typeof(double) }));
            definition.PutIdentifier("Tanh", Tanh_Method);

            // Truncate drops the fraction toward zero, so Truncate(-2.7) gives -2 while
            // Floor(-2.7) gives -3.
            NativeCallableProperty Truncate_Method = new NativeCallableProperty(type.GetMethod("Truncate", new Type[] { typeof(double) }));
            definition.PutIdentifier("Truncate", Truncate_Method);

            // Clamp01 comes from UnityEngine.Mathf and takes a float, unlike the double-based
            // functions above; it limits the value to the range 0 to 1.
            NativeCallableProperty Clamp01_Method = new NativeCallableProperty(typeof(UnityEngine.Mathf).GetMethod("Clamp01", new Type[] { typeof(float) }));
            definition.PutIdentifier("Clamp01", Clamp01_Method);

            return definition;
        }

        /// <summary>
        /// Exposed to scripts as Math.Fmod through the NonPublic | Static lookup above.
        /// </summary>
        private static double Fmod(double x, double y)
        {
            // The C# remainder on doubles keeps the sign of x: Fmod(-7, 3) gives -1, Fmod(7, -3)
            // gives 1, and y of 0 gives NaN.
            return x % y;
        }

        IdentifierEnvironment CreateDateTimeDefinition(string environmentName, Type type)
        {
            // Registers DateTime members; where one .NET name has several overloads, each one is
            // exposed under its own script name.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("Today", new PropertyProperty(type.GetProperty("Today")));
            definition.PutIdentifier("UtcNow", new PropertyProperty(type.GetProperty("UtcNow")));
            definition.PutIdentifier("Now", new PropertyProperty(type.GetProperty("Now")));
            definition.PutIdentifier("MaxValue", DateTime.MaxValue);
            definition.PutIdentifier("MinValue", DateTime.MinValue);

            // Fields
            string propertyName = "Date";
            PropertyProperty Date_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Date_Property);

            propertyName = "Day";
            PropertyProperty Day_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Day_Property);

            propertyName = "DayOfWeek";
            PropertyProperty DayOfWeek_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, DayOfWeek_Property);

            propertyName = "DayOfYear";
            PropertyProperty DayOfYear_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, DayOfYear_Property);

            propertyName = "Hour";
            PropertyProperty Hour_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Hour_Property);

            // Kind yields a DateTimeKind, whose named values scripts reach through the
            // DateTimeKind definition registered in the constructor.
            propertyName = "Kind";
            PropertyProperty Kind_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Kind_Property);

            propertyName = "Millisecond";
            PropertyProperty Millisecond_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Millisecond_Property);

            propertyName = "Minute";
            PropertyProperty Minute_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Minute_Property);

            propertyName = "Month";
            PropertyProperty Month_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Month_Property);

            propertyName = "Second";
            PropertyProperty Second_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Second_Property);

            propertyName = "TimeOfDay";
            PropertyProperty TimeOfDay_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, TimeOfDay_Property);

            propertyName = "Year";
            PropertyProperty Year_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Year_Property);

            // Methods
            string methodName = "AddTimeSpan";
            NativeCallableProperty AddTimeSpan_Method = new NativeCallableProperty(type.GetMethod("Add", new Type[] { typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, AddTimeSpan_Method);

            methodName = "AddDays";
            NativeCallableProperty AddDays_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, AddDays_Method);

            methodName = "AddHours";
            NativeCallableProperty AddHours_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, AddHours_Method);

            methodName = "AddMilliseconds";
            NativeCallableProperty AddMilliseconds_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, AddMilliseconds_Method);

            methodName = "AddMinutes";
            NativeCallableProperty AddMinutes_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, AddMinutes_Method);

            // AddMonths and AddYears take int rather than double; when the day does not exist in
            // the target month, AddMonths uses that month's last day.
            methodName = "AddMonths";
            NativeCallableProperty AddMonths_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(int) }));
            definition.PutIdentifier(methodName, AddMonths_Method);

            methodName = "AddSeconds";
            NativeCallableProperty AddSeconds_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, AddSeconds_Method);

            methodName = "AddYears";
            NativeCallableProperty AddYears_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(int) }));
            definition.PutIdentifier(methodName, AddYears_Method);

            methodName = "Compare";
            NativeCallableProperty Compare_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(DateTime), typeof(DateTime) }));
            definition.PutIdentifier(methodName, Compare_Method);

            methodName = "CompareTo";
            NativeCallableProperty CompareTo_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(DateTime) }));
            definition.PutIdentifier(methodName, CompareTo_Method);

            methodName = "DaysInMonth";
            NativeCallableProperty DaysInMonth_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(int), typeof(int) }));
            definition.PutIdentifier(methodName, DaysInMonth_Method);

            // "Equals" binds the static two-DateTime overload, while "EqualsTo" below binds the
            // instance one-argument overload, since both share the .NET name Equals.
            methodName = "Equals";
            NativeCallableProperty Equals_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(DateTime), typeof(DateTime) }));
            definition.PutIdentifier(methodName, Equals_Method);

            methodName = "EqualsTo";
            NativeCallableProperty EqualsDateTime_Method = new NativeCallableProperty(type.GetMethod("Equals", new Type[] { typeof(DateTime) }));
            definition.PutIdentifier(methodName, EqualsDateTime_Method);

            methodName = "IsDaylightSavingTime";
            NativeCallableProperty IsDaylightSavingTime_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { }));
            definition.PutIdentifier(methodName, IsDaylightSavingTime_Method);

            methodName = "IsLeapYear";
            NativeCallableProperty IsLeapYear_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(int) }));
            definition.PutIdentifier(methodName, IsLeapYear_Method);

            // Parse takes only a string, using the current culture, and throws FormatException
            // when the text is not a recognisable date.
            methodName = "Parse";
            NativeCallableProperty Parse_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(string) }));
            definition.PutIdentifier(methodName, Parse_Method);

            // SubtractTimeSpan returns a DateTime moved back by the span, while "Subtract" below
            // takes a DateTime and returns the TimeSpan between the two.
            methodName = "SubtractTimeSpan";
            NativeCallableProperty SubtractTimeSpan_Method = new NativeCallableProperty(type.GetMethod("Subtract", new Type[] { typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, SubtractTimeSpan_Method);

            methodName = "Subtract";
            NativeCallableProperty Subtract_Method = new NativeCallableProperty(type.GetMethod("Subtract", new Type[] { typeof(DateTime) }));
            definition.PutIdentifier(methodName, Subtract_Method);

            methodName = "ToLocalTime";
            NativeCallableProperty ToLocalTime_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { }));
            definition.PutIdentifier(methodName, ToLocalTime_Method);

            methodName = "ToString";
            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] {}));
            definition.PutIdentifier(methodName, ToString_Method);

            // ToFormattedString binds ToString(string format), so a format such as "yyyy-MM-dd"
            // can be passed, while "ToString" above is the parameterless overload.
            methodName = "ToFormattedString";
            NativeCallableProperty ToFormattedString_Method = new NativeCallableProperty(type.GetMethod("ToString", new Type[] { typeof(string) }));
            definition.PutIdentifier(methodName, ToFormattedString_Method);

            methodName = "ToUniversalTime";
            NativeCallableProperty ToUniversalTime_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { }));
            definition.PutIdentifier(methodName, ToUniversalTime_Method);

            return definition;
        }

        IdentifierEnvironment CreateDateTimeKindDefinition(string environmentName, Type type)
        {
            // Enum members are stored as fixed boxed DateTimeKind values, so scripts can compare
            // them with a DateTime's Kind.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("Local", DateTimeKind.Local);
            definition.PutIdentifier("Unspecified", DateTimeKind.Unspecified);
            definition.PutIdentifier("Utc", DateTimeKind.Utc);

            return definition;
        }

        IdentifierEnvironment CreateDayOfWeekDefinition(string environmentName, Type type)
        {
            // DayOfWeek values are stored as constants running from Sunday (0) to Saturday (6),
            // matching what DateTime's DayOfWeek property returns.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("Sunday", DayOfWeek.Sunday);
            definition.PutIdentifier("Monday", DayOfWeek.Monday);
            definition.PutIdentifier("Tuesday", DayOfWeek.Tuesday);
            definition.PutIdentifier("Wednesday", DayOfWeek.Wednesday);
            definition.PutIdentifier("Thursday", DayOfWeek.Thursday);
            definition.PutIdentifier("Friday", DayOfWeek.Friday);
            definition.PutIdentifier("Saturday", DayOfWeek.Saturday);

            return definition;
        }

        IdentifierEnvironment CreateTimeSpanDefinition(string environmentName, Type type)
        {
            // Registers TimeSpan constants, component and total properties, and methods, following
            // the same naming scheme as the DateTime factory.
            IdentifierEnvironment definition = new IdentifierEnvironment(environmentName);

            // Add to the type library.
            TypeLibrary.Get().AddTypeDefinition(type, definition);

            // Properties
            definition.PutIdentifier("MaxValue", TimeSpan.MaxValue);
            definition.PutIdentifier("MinValue", TimeSpan.MinValue);
            definition.PutIdentifier("Zero", TimeSpan.Zero);
            
            // Fields
            string propertyName = "Days";
            PropertyProperty Days_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Days_Property);

            propertyName = "Hours";
            PropertyProperty Hours_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Hours_Property);

            propertyName = "Milliseconds";
            PropertyProperty Milliseconds_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Milliseconds_Property);

            propertyName = "Minutes";
            PropertyProperty Minutes_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Minutes_Property);

            propertyName = "Seconds";
            PropertyProperty Seconds_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, Seconds_Property);

            propertyName = "TotalDays";
            PropertyProperty TotalDays_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, TotalDays_Property);

            propertyName = "TotalHours";
            PropertyProperty TotalHours_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, TotalHours_Property);

            propertyName = "TotalMilliseconds";
            PropertyProperty TotalMilliseconds_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, TotalMilliseconds_Property);

            propertyName = "TotalMinutes";
            PropertyProperty TotalMinutes_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, TotalMinutes_Property);

            propertyName = "TotalSeconds";
            PropertyProperty TotalSeconds_Property = new PropertyProperty(type.GetProperty(propertyName));
            definition.PutIdentifier(propertyName, TotalSeconds_Property);

            // Methods
            string methodName = "Add";
            NativeCallableProperty Add_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, Add_Method);

            methodName = "Compare";
            NativeCallableProperty Compare_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(TimeSpan), typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, Compare_Method);

            methodName = "CompareTo";
            NativeCallableProperty CompareTo_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, CompareTo_Method);

            // As with DateTime, "Equals" is the static two-argument overload and "EqualsTo" is the
            // instance one-argument overload.
            methodName = "Equals";
            NativeCallableProperty Equals_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(TimeSpan), typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, Equals_Method);

            methodName = "EqualsTo";
            NativeCallableProperty EqualsTimeSpan_Method = new NativeCallableProperty(type.GetMethod("Equals", new Type[] { typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, EqualsTimeSpan_Method);

            // Duration returns the absolute value of the span, and Negate below flips its sign.
            methodName = "Duration";
            NativeCallableProperty Duration_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { }));
            definition.PutIdentifier(methodName, Duration_Method);

            // The From methods take a double, so fractional amounts work; FromHours(1.5) gives a
            // span of one hour thirty minutes.
            methodName = "FromDays";
            NativeCallableProperty FromDays_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, FromDays_Method);

            methodName = "FromHours";
            NativeCallableProperty FromHours_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, FromHours_Method);

            methodName = "FromMilliseconds";
            NativeCallableProperty FromMilliseconds_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, FromMilliseconds_Method);

            methodName = "FromMinutes";
            NativeCallableProperty FromMinutes_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, FromMinutes_Method);

            methodName = "FromSeconds";
            NativeCallableProperty FromSeconds_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(double) }));
            definition.PutIdentifier(methodName, FromSeconds_Method);

            methodName = "Negate";
            NativeCallableProperty Negate_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] {}));
            definition.PutIdentifier(methodName, Negate_Method);

            // Parse reads text such as "1.02:03:04" (days.hours:minutes:seconds) and throws
            // FormatException on text it cannot read.
            methodName = "Parse";
            NativeCallableProperty Parse_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(string) }));
            definition.PutIdentifier(methodName, Parse_Method);

            methodName = "Subtract";
            NativeCallableProperty Subtract_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] { typeof(TimeSpan) }));
            definition.PutIdentifier(methodName, Subtract_Method);

            methodName = "ToString";
            NativeCallableProperty ToString_Method = new NativeCallableProperty(type.GetMethod(methodName, new Type[] {}));
            definition.PutIdentifier(methodName, ToString_Method);

            return definition;
        }
    }
}
