/*
 * Defines the token types the Scanner produces, each carrying its source text in content and the
 * position where it was found; punctuators expose that text as symbol, and literals expose a boxed
 * runtime value.
 */
namespace EcmaScript.Grammar
{
	// Tokens made by the Scanner.
	public class InputElement
	{
		public CharacterPosition characterPosition;
		public string content;
	}

	public class Comment : InputElement
	{
	}

	public class Identifier : InputElement
	{
	}

	public class Keyword : InputElement
	{
	}

	public class FutureReservedWord : Keyword
	{
	}

	public interface IPunctuator
	{
		string symbol { get; }
	}

	public class Punctuator : InputElement, IPunctuator
	{
		public string symbol { get { return content; } }
	}

	public class DivPunctuator : InputElement, IPunctuator
	{
		public string symbol { get { return content; } }
	}

	public interface ILiteral
	{
		object value { get; }
	}

	public class NullLiteral : InputElement, ILiteral
	{
		public object value { get { return null; } }
	}

	public class BoolLiteral : InputElement, ILiteral
	{
		public bool nativeValue;
		/// <summary>
		/// value boxes the parsed native value, so scripts see a bool, int or double object.
		/// </summary>
		public object value { get { return nativeValue; } }
	}

	public class IntegerLiteral : InputElement, ILiteral
	{
		public int nativeValue;
		public object value { get { return nativeValue; } }
	}

	public class DoubleLiteral : InputElement, ILiteral
	{
		public double nativeValue;
		public object value { get { return nativeValue; } }
	}

	public class StringLiteral : InputElement, ILiteral
	{
		/// <summary>
		/// A string literal's value is its content as the Scanner stored it.
		/// </summary>
		public object value { get { return content; } }
	}
}
