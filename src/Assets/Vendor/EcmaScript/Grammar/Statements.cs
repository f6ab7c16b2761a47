/*
 * Evaluates the parsed script tree: each node prints itself as an indented outline and evaluates
 * against a Script, and expression results may be References that Value dereferences. Statements
 * share a resume mechanism. A YieldStatement records the script's current program in a weak table
 * and throws YieldException, which marks every enclosing statement with holdsYield on its way out.
 * On the next evaluation, statements off that path return null at once, and the marked ones
 * re-enter without retesting their conditions. The YieldStatement then clears the record, and the
 * remaining statements run normally.
 */
using System;
using System.Runtime.CompilerServices;

namespace EcmaScript.Grammar
{
	public abstract class SourceElement
	{
		public CharacterPosition characterPosition;

		public abstract string Print(int depth);

		// The result may be a Reference (an l-value); Value() reads it.
		public abstract object Evaluate(Script script, Reference thisRef);

		/// <summary>
		/// Builds one outline line: two spaces per depth level, then the node's type name, its
		/// position and the optional text; depth 2, for example, gives four spaces before a name
		/// such as IfStatement.
		/// </summary>
		protected string Line(int depth, string text)
		{
			return new string(' ', depth * 2) + GetType().Name + " " + characterPosition + (text == null ? string.Empty : " " + text) + "\n";
		}

		/// <summary>
		/// Lets optional children, such as a missing else branch or initialiser, print as nothing.
		/// </summary>
		protected static string Child(SourceElement element, int depth)
		{
			return element == null ? string.Empty : element.Print(depth);
		}

		/// <summary>
		/// Results that are not References pass through unchanged, so literals and values already
		/// read need no lookup.
		/// </summary>
		protected static object Value(object result, CharacterPosition characterPosition)
		{
			Reference reference = result as Reference;
			return reference == null ? result : ExecutionHelper.GetValue(reference, characterPosition);
		}
	}

	// Every statement can be skipped: a script that yielded skips, on its next Execute, all statements
	// that do not hold the yield it stopped at, and goes on after that yield.
	public abstract class Statement : SourceElement
	{
		/// <summary>
		/// Keyed weakly, so a dropped script that yielded does not stay alive; the value is the
		/// statement array the script was running when it yielded.
		/// </summary>
		private static ConditionalWeakTable<Script, SourceElement[]> yielded = new ConditionalWeakTable<Script, SourceElement[]>();

		internal bool holdsYield = false;

		// True while the script has yielded: its next Execute goes on after the yield.
		public static bool IsResuming(Script script)
		{
			SourceElement[] program;
			// Comparing with the current sourceElements makes a record from an earlier program
			// stale, so a script given new source starts from the top instead of resuming.
			return yielded.TryGetValue(script, out program) && program == script.sourceElements;
		}

		protected static void SetResuming(Script script, bool resuming)
		{
			if (resuming)
			{
				// Remove comes before Add because ConditionalWeakTable.Add throws when the key is
				// already present.
				yielded.Remove(script);
				yielded.Add(script, script.sourceElements);
			}
			else
			{
				yielded.Remove(script);
			}
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			bool resuming = IsResuming(script);
			// While resuming, any statement off the yield path is skipped and gives null as its
			// result.
			if (resuming && !holdsYield)
			{
				return null;
			}
			// Cleared before running, so a statement that held an earlier yield is marked again
			// only if this run yields inside it.
			holdsYield = false;

			try
			{
				return Run(script, thisRef, resuming);
			}
			catch (YieldException)
			{
				// Set on every enclosing statement as the exception climbs, which traces the path
				// the next Execute follows back in.
				holdsYield = true;
				throw;
			}
			catch (EcmaException)
			{
				// Interpreter and application exceptions pass through unwrapped; any other
				// exception is handed to ExecutionHelper.WrapException with this statement's
				// position.
				throw;
			}
			catch (ApplicationException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw ExecutionHelper.WrapException(e, characterPosition);
			}
		}

		protected abstract object Run(Script script, Reference thisRef, bool resuming);
	}

	public class StatementList : SourceElement
	{
		public Statement[] statements = new Statement[0];

		public override string Print(int depth)
		{
			string text = Line(depth, null);
			foreach (Statement statement in statements)
			{
				text += statement.Print(depth + 1);
			}
			return text;
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// The list's result is its last statement's result; skipped statements give null, but
			// later ones overwrite it.
			object result = null;
			foreach (Statement statement in statements)
			{
				result = statement.Evaluate(script, thisRef);
			}
			return result;
		}
	}

	public class BlockStatement : Statement
	{
		public StatementList statementList;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(statementList, depth + 1);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			return statementList == null ? null : statementList.Evaluate(script, thisRef);
		}
	}

	public class VariableStatement : Statement
	{
		public VariableDeclarationList variableDeclarationList;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(variableDeclarationList, depth + 1);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			return variableDeclarationList.Evaluate(script, thisRef);
		}
	}

	public class VariableDeclarationList : SourceElement
	{
		public VariableDeclaration[] variableDeclarations = new VariableDeclaration[0];

		public override string Print(int depth)
		{
			string text = Line(depth, null);
			foreach (VariableDeclaration declaration in variableDeclarations)
			{
				text += declaration.Print(depth + 1);
			}
			return text;
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			foreach (VariableDeclaration declaration in variableDeclarations)
			{
				declaration.Evaluate(script, thisRef);
			}
			return null;
		}
	}

	// Declares the variable in the innermost environment of the script.
	public class VariableDeclaration : SourceElement
	{
		public Identifier identifier;
		public Initialiser initialiser;

		public override string Print(int depth)
		{
			return Line(depth, identifier.content) + Child(initialiser, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			IdentifierEnvironment environment = script.topOfStack;
			// With an initialiser the value is always put, replacing any earlier one; without one,
			// the name is created as null only when it is absent, so re-running `var x;` keeps x's
			// current value.
			if (initialiser != null)
			{
				environment.PutIdentifier(identifier.content, initialiser.Evaluate(script, thisRef));
			}
			else if (!environment.HasIdentifier(identifier.content))
			{
				environment.PutIdentifier(identifier.content, null);
			}
			return null;
		}
	}

	public class Initialiser : SourceElement
	{
		public AssignmentExpression assignmentExpression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(assignmentExpression, depth + 1);
		}

		public override object Evaluate(Script script, Reference thisRef)
		{
			// Dereferenced so that the variable stores a value, not a Reference to another name.
			return Value(assignmentExpression.Evaluate(script, thisRef), characterPosition);
		}
	}

	public class EmptyStatement : Statement
	{
		public override string Print(int depth)
		{
			return Line(depth, null);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			return null;
		}
	}

	// Stops the script; its next Execute goes on after this statement.
	public class YieldStatement : Statement
	{
		public override string Print(int depth)
		{
			return Line(depth, null);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			// On the first run resuming is false, so the yield is recorded and the script stops;
			// the resumed run arrives with resuming true, clears the record and lets the
			// statements after it run normally.
			SetResuming(script, !resuming);
			if (!resuming)
			{
				throw new YieldException();
			}
			return null;
		}
	}

	public class ExpressionStatement : Statement
	{
		public Expression expression;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(expression, depth + 1);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			// The dereferenced value becomes the statement's result, which StatementList passes up
			// as its own.
			return Value(expression.Evaluate(script, thisRef), characterPosition);
		}
	}

	public class IfStatement : Statement
	{
		public Expression expression;
		public Statement trueStatement;
		public Statement falseStatement;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(expression, depth + 1) + Child(trueStatement, depth + 1) + Child(falseStatement, depth + 1);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			// On resume the condition is not evaluated again; the branch that holds the yield is
			// taken instead: trueStatement if it is marked, otherwise falseStatement.
			bool test = resuming ? trueStatement.holdsYield : ExecutionHelper.ToBoolean(Value(expression.Evaluate(script, thisRef), expression.characterPosition));
			Statement statement = test ? trueStatement : falseStatement;
			return statement == null ? null : statement.Evaluate(script, thisRef);
		}
	}

	public abstract class IterationStatement : Statement
	{
	}

	public class WhileStatement : IterationStatement
	{
		public Expression expression;
		public Statement statement;

		public override string Print(int depth)
		{
			return Line(depth, null) + Child(expression, depth + 1) + Child(statement, depth + 1);
		}

		protected override object Run(Script script, Reference thisRef, bool resuming)
		{
			object result = null;
			// resuming goes back into the body without testing
			while (resuming || ExecutionHelper.ToBoolean(Value(expression.Evaluate(script, thisRef), expression.characterPosition)))
			{
				// Only the first pass skips the test; once the resumed body finishes, the loop
				// tests the condition as usual.
				resuming = false;
				result = statement.Evaluate(script, thisRef);
			}
			return result;
		}
	}
}
