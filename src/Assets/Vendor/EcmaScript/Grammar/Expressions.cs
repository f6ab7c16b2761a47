/*
 * Syntax tree nodes for script expressions, from assignments down to primary expressions, each
 * able to Print itself as an indented tree and to Evaluate itself against a Script and a this
 * reference. Evaluation gives either a plain value or a Reference to a variable or member. The
 * inherited Value turns a Reference into its value, while assignments, ++, -- and calls keep the
 * Reference to store into or to find this. Binary operator chains send each symbol to Operate,
 * which dispatches to ExecutionHelper, and member and call suffixes are applied one after another
 * through Apply.
 */
namespace EcmaScript.Grammar
{
	public class Expression : SourceElement
	{
		public string content;
		public AssignmentExpression assignmentExpression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(assignmentExpression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// Passes the single assignment expression's result on unchanged, so a Reference stays
			// a Reference.
			return assignmentExpression.Evaluate(script, thisRef);
		}
	}

	public abstract class AssignmentExpression : SourceElement
	{
		/// <summary>
		/// A left side must evaluate to a Reference. A literal or any other plain value throws
		/// here.
		/// </summary>
		protected static Reference ToReference(object result, CharacterPosition characterPosition)
		{
			Reference reference = result as Reference;
			if (reference == null)
			{
				throw new EcmaException(characterPosition + " Invalid left-hand side: expecting a variable or a member.");
			}
			return reference;
		}

		/// <summary>
		/// Maps a binary symbol to its ExecutionHelper operator. Any symbol not listed, such as ==,
		/// !=, === or !==, goes to the equality operator.
		/// </summary>
		protected static object Operate(string symbol, object left, object right, Script script, CharacterPosition characterPosition)
		{
			switch (symbol)
			{
				case "+":
				case "-":
					return ExecutionHelper.AdditionOperator(left, right, symbol, script, characterPosition);
				case "*":
				case "/":
				case "%":
					return ExecutionHelper.MultiplyOperator(left, right, symbol, script, characterPosition);
				case "<<":
				case ">>":
				case ">>>":
					return ExecutionHelper.ShiftOperator(left, right, symbol, script, characterPosition);
				case "&":
					return ExecutionHelper.BitwiseAndOperator(left, right, script, characterPosition);
				case "|":
					return ExecutionHelper.BitwiseOrOperator(left, right, script, characterPosition);
				case "^":
					return ExecutionHelper.BitwiseXorOperator(left, right, script, characterPosition);
				case "<":
				case ">":
				case "<=":
				case ">=":
					return ExecutionHelper.RelationalOperator(left, right, symbol, script, characterPosition);
				default:
					return ExecutionHelper.EqualityOperator(left, right, symbol, script, characterPosition);
			}
		}
	}

	public class AssignmentExpressionWithOperator : AssignmentExpression
	{
		public LeftHandSideExpression leftHandSideExpression;
		public IPunctuator assignmentOperator;
		public AssignmentExpression assignmentExpression;

		public override string Print(int depth)
		{
			return Line(depth, assignmentOperator.symbol) + Child(leftHandSideExpression, depth + 1) + Child(assignmentExpression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The target Reference is found before the right side runs, so the member is fixed
			// before the right side is evaluated.
			Reference reference = ToReference(leftHandSideExpression.Evaluate(script, thisRef), characterPosition);
			string symbol = assignmentOperator.symbol;
			// For a compound operator, the old value is read before the right side is evaluated.
			// Plain = never reads it.
			object oldValue = symbol == "=" ? null : ExecutionHelper.GetValue(reference, characterPosition);
			object value = Value(assignmentExpression.Evaluate(script, thisRef), characterPosition);
			if (symbol != "=")
			{
				// Drops the trailing "=", so "+=" gives "+" and ">>>=" gives ">>>".
				value = Operate(symbol.Substring(0, symbol.Length - 1), oldValue, value, script, characterPosition);
			}
			ExecutionHelper.PutValue(reference, value, characterPosition);
			// The expression's result is the stored value, so with x = 3, x += 2 gives 5.
			return value;
		}
	}

	public abstract class OperationExpression : AssignmentExpression
	{
	}

	public class ConditionalExpression : OperationExpression
	{
		public OperationExpression leftOperationExpression;
		public ConditionalExpressionTail conditionalExpressionTail;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(leftOperationExpression, depth + 1) + Child(conditionalExpressionTail, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// Only the chosen branch is evaluated, and its result is turned into a value at that
			// branch's own position for errors.
			bool test = ExecutionHelper.ToBoolean(Value(leftOperationExpression.Evaluate(script, thisRef), characterPosition));
			AssignmentExpression chosen = test ? conditionalExpressionTail.trueAssignmentExpression : conditionalExpressionTail.falseAssignmentExpression;
			return Value(chosen.Evaluate(script, thisRef), chosen.characterPosition);
		}
	}

	public class ConditionalExpressionTail : SourceElement
	{
		public AssignmentExpression trueAssignmentExpression;
		public AssignmentExpression falseAssignmentExpression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(trueAssignmentExpression, depth + 1) + Child(falseAssignmentExpression, depth + 1);
		}

		// Only its ConditionalExpression chooses between the two.
		public override object Evaluate(Script script, Reference thisRef)
		{
			throw new EcmaException(characterPosition + " A conditional tail has no value on its own.");
		}
	}

	// One "operator operand" step of an operator chain.
	public abstract class OperationTail : SourceElement
	{
		public IPunctuator operation;
		public OperationExpression right;

		public override string Print(int depth)
		{
			return Line(depth, operation.symbol) + Child(right, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The tail's operand, already turned into a value. The operator is applied by the
			// chain that owns the tail.
			return Value(right.Evaluate(script, thisRef), characterPosition);
		}
	}

	// left op right op right ..., evaluated from the left.
	public abstract class OperationChain<T> : OperationExpression where T : OperationTail
	{
		public OperationExpression left;
		/// <summary>
		/// Empty by default, so a chain with no tails just gives its left value.
		/// </summary>
		public T[] tailList = new T[0];

		public override string Print(int depth)
		{
			string text = Line(depth, null) + Child(left, depth + 1);
			foreach (T tail in tailList)
			{
				text += tail.Print(depth + 1);
			}
			return text;
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// Left to right, so 10 - 3 - 2 runs as (10 - 3) - 2 and gives 5.
			object value = Value(left.Evaluate(script, thisRef), characterPosition);
			foreach (T tail in tailList)
			{
				// Each step reports errors at its own tail's position rather than the chain's.
				value = Operate(tail.operation.symbol, value, tail.Evaluate(script, thisRef), script, tail.characterPosition);
			}
			return value;
		}
	}

	public class LogicalOrExpressionTail : OperationTail
	{
	}

	public class LogicalAndExpressionTail : OperationTail
	{
	}

	public class BitwiseOrExpressionTail : OperationTail
	{
	}

	public class BitwiseXorExpressionTail : OperationTail
	{
	}

	public class BitwiseAndExpressionTail : OperationTail
	{
	}

	public class EqualityExpressionTail : OperationTail
	{
	}

	public class RelationalExpressionTail : OperationTail
	{
	}

	public class ShiftExpressionTail : OperationTail
	{
	}

	public class AdditiveExpressionTail : OperationTail
	{
	}

	public class MultiplicativeExpressionTail : OperationTail
	{
	}

	// || and && give the operand that decides, and skip the rest.
	public class LogicalOrExpression : OperationChain<LogicalOrExpressionTail>
	{
		public override object Evaluate(Script script, Reference thisRef)
		{
			object value = Value(left.Evaluate(script, thisRef), characterPosition);
			// Stops at the first truthy value and returns that value itself, not a boolean. 0 ||
			// "" || "a" gives "a", and any operands after it are never evaluated.
			for (int i = 0; i < tailList.Length && !ExecutionHelper.ToBoolean(value); i++)
			{
				value = tailList[i].Evaluate(script, thisRef);
			}
			return value;
		}
	}

	public class LogicalAndExpression : OperationChain<LogicalAndExpressionTail>
	{
		public override object Evaluate(Script script, Reference thisRef)
		{
			object value = Value(left.Evaluate(script, thisRef), characterPosition);
			// Stops at the first falsy value, so 1 && 0 && f() gives 0 without calling f.
			for (int i = 0; i < tailList.Length && ExecutionHelper.ToBoolean(value); i++)
			{
				value = tailList[i].Evaluate(script, thisRef);
			}
			return value;
		}
	}

	public class BitwiseOrExpression : OperationChain<BitwiseOrExpressionTail>
	{
	}

	public class BitwiseXorExpression : OperationChain<BitwiseXorExpressionTail>
	{
	}

	public class BitwiseAndExpression : OperationChain<BitwiseAndExpressionTail>
	{
	}

	public class EqualityExpression : OperationChain<EqualityExpressionTail>
	{
	}

	public class RelationalExpression : OperationChain<RelationalExpressionTail>
	{
	}

	public class ShiftExpression : OperationChain<ShiftExpressionTail>
	{
	}

	public class AdditiveExpression : OperationChain<AdditiveExpressionTail>
	{
	}

	public class MultiplicativeExpression : OperationChain<MultiplicativeExpressionTail>
	{
	}

	// x++ and x--: store the new value, give the old one.
	public class PostfixExpression : OperationExpression
	{
		public LeftHandSideExpression leftHandSideExpression;
		public IPunctuator operation;

		public override string Print(int depth)
		{
			return Line(depth, operation.symbol) + Child(leftHandSideExpression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The old value is read once before UnaryOperator stores the new one, so with x = 4,
			// x++ gives 4 and leaves x at 5.
			Reference reference = ToReference(leftHandSideExpression.Evaluate(script, thisRef), characterPosition);
			object oldValue = ExecutionHelper.GetValue(reference, characterPosition);
			ExecutionHelper.UnaryOperator(reference, oldValue, operation.symbol, script, characterPosition);
			return oldValue;
		}
	}

	// ++x, --x, +x, -x, ~x, !x (the parser also lets typeof/void/delete through, with no operator)
	public class ActualUnaryExpression : OperationExpression
	{
		public IPunctuator operation;
		public OperationExpression unaryExpression;

		public override string Print(int depth)
		{
			// An expression without an operator prints "?".
			return Line(depth, operation == null ? "?" : operation.symbol) + Child(unaryExpression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// typeof, void and delete arrive with no operator, so UnaryOperator receives an empty
			// symbol for them.
			string symbol = operation == null ? string.Empty : operation.symbol;
			object result = unaryExpression.Evaluate(script, thisRef);
			if (symbol == "++" || symbol == "--")
			{
				// ++ and -- need a Reference to store into. They return what UnaryOperator gives
				// back, whereas PostfixExpression returns the old value.
				Reference reference = ToReference(result, characterPosition);
				return ExecutionHelper.UnaryOperator(reference, ExecutionHelper.GetValue(reference, characterPosition), symbol, script, characterPosition);
			}
			object operand = Value(result, characterPosition);
			// !null is answered here as true, without calling UnaryOperator.
			if (operand == null && symbol == "!")
			{
				return true;
			}
			return ExecutionHelper.UnaryOperator(null, operand, symbol, script, characterPosition);
		}
	}

	public abstract class LeftHandSideExpression : OperationExpression
	{
		// target.name, as a Reference
		protected static Reference Member(Script script, object target, string name, CharacterPosition characterPosition)
		{
			// A plain value is wrapped in a Reference with nonreference set, so members of
			// literals and call results can still be looked up. Only null throws.
			Reference baseRef = target as Reference;
			if (baseRef == null)
			{
				if (target == null)
				{
					throw new EcmaException(characterPosition + " Cannot access member '" + name + "' of null.");
				}
				baseRef = new Reference();
				baseRef.nonreference = target;
			}
			Reference member = ExecutionHelper.GetMemberIdentifier(name, script, baseRef, characterPosition);
			PrototypeManager.Count(member.baseEnvironment);
			return member;
		}

		// target(arguments), on the object the target was read from
		protected static object Call(Script script, object target, object[] arguments, CharacterPosition characterPosition)
		{
			Reference reference = target as Reference;
			object callable = Value(target, characterPosition);
			// When the callee came from a Reference, its baseObject becomes this for the call, so
			// a.f() runs f on a. A callee given as a plain value gets null.
			return ExecutionHelper.CallObject(reference == null ? null : reference.baseObject, callable, arguments, script, characterPosition);
		}

		protected static object Apply(Script script, Reference thisRef, object target, SourceElement part)
		{
			object selector = part.Evaluate(script, thisRef);
			// A parentheses part gives an argument array and calls the current result. Dot and
			// bracket parts give a member name string.
			if (part is CallExpressionPartParentheses)
			{
				return Call(script, target, (object[])selector, part.characterPosition);
			}
			return Member(script, target, (string)selector, part.characterPosition);
		}
	}

	public class CallExpression : LeftHandSideExpression
	{
		public MemberExpression memberExpression;
		public Arguments callArguments;
		public CallExpressionPart[] callExpressionParts = new CallExpressionPart[0];

		public override string Print(int depth)
		{
			string text = Line(depth, null) + Child(memberExpression, depth + 1) + Child(callArguments, depth + 1);
			foreach (CallExpressionPart part in callExpressionParts)
			{
				text += part.Print(depth + 1);
			}
			return text;
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			object result = memberExpression.Evaluate(script, thisRef);
			// The member expression's Reference is kept until Call so that its base object serves
			// as this. In f(x).y(z)[0], the first call uses callArguments and the parts then run
			// in order on each result.
			result = Call(script, result, (object[])callArguments.Evaluate(script, thisRef), callArguments.characterPosition);
			foreach (CallExpressionPart part in callExpressionParts)
			{
				result = Apply(script, thisRef, result, part);
			}
			return result;
		}
	}

	public abstract class MemberExpression : LeftHandSideExpression
	{
	}

	public class PrimaryMemberExpression : MemberExpression
	{
		public PrimaryExpression primaryExpression;
		public MemberExpressionPart[] memberExpressionParts = new MemberExpressionPart[0];

		public override string Print(int depth)
		{
			string text = Line(depth, null) + Child(primaryExpression, depth + 1);
			foreach (MemberExpressionPart part in memberExpressionParts)
			{
				text += part.Print(depth + 1);
			}
			return text;
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			object result = primaryExpression.Evaluate(script, thisRef);
			foreach (MemberExpressionPart part in memberExpressionParts)
			{
				// Each part takes the previous result, so the last step of a.b.c stays a Reference
				// and can be assigned to.
				result = Apply(script, thisRef, result, part);
			}
			return result;
		}
	}

	// Gives the argument values.
	public class Arguments : SourceElement
	{
		public ArgumentList argumentList;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(argumentList, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			return argumentList.Evaluate(script, thisRef);
		}
	}

	public class ArgumentList : SourceElement
	{
		public AssignmentExpression[] assignmentExpressionList = new AssignmentExpression[0];

		public override string Print(int depth)
		{
			string text = Line(depth, null);
			foreach (AssignmentExpression argument in assignmentExpressionList)
			{
				text += argument.Print(depth + 1);
			}
			return text;
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			object[] values = new object[assignmentExpressionList.Length];
			for (int i = 0; i < values.Length; i++)
			{
				// Arguments are evaluated left to right and passed as values, not References.
				values[i] = Value(assignmentExpressionList[i].Evaluate(script, thisRef), assignmentExpressionList[i].characterPosition);
			}
			return values;
		}
	}

	// Parts after a call or a member: each gives its member name, or its argument values.
	public abstract class CallExpressionPart : SourceElement
	{
	}

	public class CallExpressionPartParentheses : CallExpressionPart
	{
		public Arguments callArguments;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(callArguments, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			return callArguments.Evaluate(script, thisRef);
		}
	}

	public class CallExpressionPartBrackets : CallExpressionPart
	{
		public Expression expression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(expression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The key is turned into a string, so a[1] and a["1"] name the same member.
			return ExecutionHelper.ToString(Value(expression.Evaluate(script, thisRef), characterPosition));
		}
	}

	public class CallExpressionPartDot : CallExpressionPart
	{
		public Identifier identifier;

		public override string Print(int depth)
		{
			return Line(depth, identifier.content);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			return identifier.content;
		}
	}

	public abstract class MemberExpressionPart : SourceElement
	{
	}

	public class MemberExpressionPartBrackets : MemberExpressionPart
	{
		public Expression expression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(expression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			return ExecutionHelper.ToString(Value(expression.Evaluate(script, thisRef), characterPosition));
		}
	}

	public class MemberExpressionPartDot : MemberExpressionPart
	{
		public Identifier identifier;

		public override string Print(int depth)
		{
			return Line(depth, identifier.content);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			return identifier.content;
		}
	}

	public abstract class PrimaryExpression : SourceElement
	{
	}

	public class PrimaryExpressionThis : PrimaryExpression
	{
		public override string Print(int depth)
		{
			return Line(depth, null);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The this Reference is returned as it is, without being turned into a value.
			return thisRef;
		}
	}

	public class PrimaryExpressionParentheses : PrimaryExpression
	{
		public Expression expression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(expression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// Parentheses keep a Reference, so (a) = 1 still assigns.
			return expression.Evaluate(script, thisRef);
		}
	}

	// A name, looked up from the script's innermost environment outwards; unknown names refer to
	// the innermost environment, where reading them fails.
	public class PrimaryExpressionIdentifier : PrimaryExpression
	{
		public Identifier identifier;

		public override string Print(int depth)
		{
			return Line(depth, identifier.content);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			string name = identifier.content;
			IdentifierEnvironment environment = script.topOfStack;
			Reference reference = new Reference();
			reference.baseEnvironment = environment.HasIdentifier(name) ? environment.GetEnvironmentOfIdentifier(name) : environment;
			reference.identifierName = name;
			return reference;
		}
	}

	public class PrimaryExpressionLiteral : PrimaryExpression
	{
		public ILiteral literal;

		public override string Print(int depth)
		{
			return Line(depth, ((InputElement)literal).content);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The literal's value as parsed, a plain value and never a Reference.
			return literal.value;
		}
	}
}
