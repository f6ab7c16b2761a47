/*
 * Turns the scanner's token list into a list of top-level statement nodes by recursive descent
 * with backtracking, collecting error messages as it goes. Every Parse* method takes a start
 * position and returns how many tokens it consumed, with 0 meaning no match. It hands back its
 * node through an out parameter, so callers chain calls at index + read and can retry another rule
 * from the same index when one returns 0. Statements are recognised at the top; expressions
 * descend through one method group per precedence level, from conditional down to primary, and
 * each level returns its inner node unwrapped when no operator of its own follows. Parsing runs
 * once, from the constructor, and fills elements and errors.
 */
using System.Collections.Generic;
using System;
using EcmaScript.Grammar;

namespace EcmaScript {

    /// <summary>
    /// Results are read from the public lists after construction; Parse is private and runs from
    /// the constructor, so a constructed instance already holds its full result.
    /// </summary>
    public class Parser {

        /// <summary>
        /// Token stream read by position; the Parse* methods only index into it and never insert or
        /// remove tokens, so every count they return is an offset into this list.
        /// </summary>
        public List<InputElement> lexicalElements;
		/// <summary>
		/// Top-level nodes in source order, one per statement that parsed; tokens thrown away
		/// during recovery in Parse leave no entry here.
		/// </summary>
		public List<SourceElement> elements;
		/// <summary>
		/// Scanner messages come first, then parse messages in the order they were raised; most
		/// parse messages are a character position joined with a short text.
		/// </summary>
		public List<string> errors; //error outputs
        /// <summary>
        /// Only Parse reads and writes this field; every Parse* helper has a parameter of the same
        /// name that hides it, so inside the helpers index always means the parameter and the field
        /// holds just the resume point of the top-level loop.
        /// </summary>
        private int index; //the current index in the lexical text to read

        public Parser(Scanner scanner) {
			lexicalElements = scanner.elements;
			elements = new List<SourceElement> ();
			errors = new List<string> ();
			// Copying the scanner's errors before parsing keeps scan problems ahead of parse
			// problems in the combined list.
			errors.AddRange (scanner.errors);

            // The whole parse happens here, so construction cost grows with the token count and
            // any parse failure shows up only as entries in errors, not as a thrown exception.
            Parse();
        }

		/// <summary>
		/// Empties all three lists but does not parse again and does not reset the index field; it
		/// leaves the instance with no tokens, no nodes and no messages.
		/// </summary>
		public void Clear() {
			lexicalElements.Clear ();
			elements.Clear ();
			errors.Clear ();
		}

        //recursively reads through each lexical element to determine if the correct ECMAScript sub sequence is filled
        private void Parse()
        {
			// The top-level loop always starts from the first token.
			index = 0;

			// Each pass either adds one parsed statement and moves past its tokens, or skips at
			// least one token in the recovery loop below, so the loop always reaches the end of
			// the list.
			while (index < lexicalElements.Count)
			{
				// Any exception thrown anywhere in the descent is reduced to its message and then
				// handled by the same recovery path as a plain failed parse.
				try {
					//grab the SourceElement
					int value;
					SourceElement se;
					// A result above zero means a complete statement matched starting at index;
					// zero means none did, and control falls through to recovery.
					if ((value = ParseSourceElement(index, out se)) > 0)
					{
						//advance the index
						index += value;
						//note what we've found
						elements.Add(se);
						// Skipping recovery here is what keeps a successful statement from also
						// discarding the tokens that follow it.
						continue;
					}
				} catch (Exception e) {
					// Only the message text is kept; the exception's type and stack are dropped.
					errors.Add (e.Message);
				}

				//we've failed! throw away to the next semi-colon or a new line
				int line = lexicalElements [index].characterPosition.lineNumber;
				while (index < lexicalElements.Count) {
					if (
						lexicalElements[index] is Punctuator &&
						lexicalElements [index].content == ";") {
						// The semicolon itself is consumed so that the next attempt starts after
						// it rather than parsing it as an empty statement.
						index++;
						break;
					} else if (lexicalElements [index].characterPosition.lineNumber != line) {
						// A token on a new line is not consumed; it becomes the first token of the
						// next parse attempt.
						break;
					}
					// The first token checked always lies on `line`, because `line` was read from
					// it, so at least one token is skipped on every recovery and the outer loop
					// cannot retry the same position forever.
					index++;
				}
			}
        }

        /// <summary>
        /// Only statements are recognised at this level, so every source element produced is a
        /// Statement. This is the one end-of-input check in the descent that also records an error
        /// message; the other helpers just return 0.
        /// </summary>
        private int ParseSourceElement(int index, out SourceElement sourceElement) {
            if (index >= lexicalElements.Count)
            {
                errors.Add("Ran into EOF in the middle of parsing.");
                sourceElement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            Statement statement = null;
            // The Statement is stored in the SourceElement out parameter directly, so the
            // Statement types are assigned where a SourceElement is expected.
            if ((next = ParseStatement(index, out statement)) > 0) {
                read += next;
                sourceElement = statement;
                return read;
            }

            sourceElement = null;
            return 0;
        }

        /// <summary>
        /// Tries each statement kind at the same index in a fixed order and takes the first nonzero
        /// result. Order matters where the forms overlap. A leading '{' is taken as a block, a lone
        /// ';' as an empty statement, and the keyword-led forms are all tried before the general
        /// expression form.
        /// </summary>
        private int ParseStatement(int index, out Statement statement) {
            if (index >= lexicalElements.Count)
            {
                statement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for a block statement
            {
                // Each alternative lives in its own brace scope so its local node variable cannot
                // leak into the next attempt.
                BlockStatement blockStatement = null;
                if ((next = ParseBlockStatement(index, out blockStatement)) > 0) {
                    read += next;
                    statement = blockStatement;
                    return read;
                }

                // `read` only grows on a match, which returns at once, so the reset just keeps
                // each alternative counting from zero.
                read = 0;
            }
            //peek for a variable statement
            {
                VariableStatement variableStatement = null;
                if ((next = ParseVariableStatement(index, out variableStatement)) > 0) {
                    read += next;
                    statement = variableStatement;
                    return read;
                }

                read = 0;
            }
            //peek for a empty statement
            {
                EmptyStatement emptyStatement = null;
                // A lone ';' matches here; it is tried before the expression form, which would
                // otherwise fail on it and report an error.
                if ((next = ParseEmptyStatement(index, out emptyStatement)) > 0) {
                    read += next;
                    statement = emptyStatement;
                    return read;
                }

                read = 0;
            }
            //peek for a yield statement
            {
                YieldStatement yieldStatement = null;
                // Only the exact two-token form `yield ;` matches; `yield x;` fails here and goes
                // on to the later alternatives.
                if ((next = ParseYieldStatement(index, out yieldStatement)) > 0) {
                    read += next;
                    statement = yieldStatement;
                    return read;
                }

                read = 0;
            }
            //peek for a if statement
            {
                IfStatement ifStatement = null;
                // Dangling-else handling comes from ParseIfStatement itself, which always tries to
                // take an else right after its true branch.
                if ((next = ParseIfStatement(index, out ifStatement)) > 0) {
                    read += next;
                    statement = ifStatement;
                    return read;
                }

                read = 0;
            }
            //peek for a iteration statement
            {
                IterationStatement iterationStatement = null;
                // The only iteration form recognised is while; do and for tokens fall through to
                // the expression alternative.
                if ((next = ParseIterationStatement(index, out iterationStatement)) > 0) {
                    read += next;
                    statement = iterationStatement;
                    return read;
                }

                read = 0;
            }
            //peek for a expression statement - NOTE: This must always go last since an expression statement is more encompassing -_-
            {
                ExpressionStatement expressionStatement = null;
                // Reaching this point means no keyword-led or brace-led form matched. A failed
                // expression statement may leave a missing-semicolon message in errors even though
                // this method then simply returns 0.
                if ((next = ParseExpressionStatement(index, out expressionStatement)) > 0) {
                    read += next;
                    statement = expressionStatement;
                    return read;
                }
            }

            // No alternative matched; callers such as ParseStatementList use this 0 to stop
            // looping, and Parse uses it to start recovery.
            statement = null;
            return 0;
        }

        /// <summary>
        /// Parses `{ StatementList? }`. The node's position is that of the '{'. For example, `{ a;
        /// }` counts 1 for '{', 2 for the list (a and ;), and 1 for '}', returning 4.
        /// </summary>
        private int ParseBlockStatement(int index, out BlockStatement blockStatement) {
            if (index >= lexicalElements.Count)
            {
                blockStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for opening brace
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "{")
            {
                // The opening brace counts as one consumed token before the optional list is read
                // at index + 1.
                read++;

                StatementList statementList = null;
                //peek for optional statement list
                if ((next = ParseStatementList(index + read, out statementList)) > 0) {
                    read += next;
                }

                //peek for closing brace
				if (index + read >= lexicalElements.Count) {
					blockStatement = null;
					return 0;
				}
                // The '}' must sit right after the list. The list loop stops at '}' because no
                // statement form can begin with that token.
                if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == "}")
                {
                    read++;
                    blockStatement = new BlockStatement();
					blockStatement.characterPosition = lexicalElements [index].characterPosition;
                    // May be null for an empty block, so code reading blockStatement.statementList
                    // must allow for that.
                    blockStatement.statementList = statementList;
                    return read;
                }
				else
				{
					// The message points at the last token read inside the block (index + read -
					// 1), the spot after which a '}' was expected. The block then fails as a
					// whole, ParseStatement goes on to the other alternatives, and the message
					// stays in errors.
					errors.Add (lexicalElements[index + read - 1].characterPosition + " Expected closing brace at end of block statement.");
				}
            }

            blockStatement = null;
            return 0;
        }

        /// <summary>
        /// Reads one or more statements back to back and returns the total token count. Returning 0
        /// when not even one statement matches is what lets ParseBlockStatement treat the list as
        /// absent.
        /// </summary>
        private int ParseStatementList(int index, out StatementList statementList) {
            if (index >= lexicalElements.Count)
            {
                statementList = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            Statement statement = null;
            // The first statement is required. Only after it matches is the list node created,
            // with its position taken from the first statement's first token.
            if ((next = ParseStatement(index, out statement)) > 0) {
                read += next;
                statementList = new StatementList();
				statementList.characterPosition = lexicalElements [index].characterPosition;
				// Statements are handed to ArrayUtil<Statement>.Add by ref in the order parsed,
				// which is the order they appear in the source.
				ArrayUtil<Statement>.Add (ref statementList.statements, statement);

                //peek for more statements
                while((next = ParseStatement(index + read, out statement)) > 0) {
                    read += next;
                    ArrayUtil<Statement>.Add(ref statementList.statements, statement);
                }

                return read;
            }

            statementList = null;
            return 0;
        }

        /// <summary>
        /// Parses `var VariableDeclarationList ;`. For example, `var a = 1, b;` counts 1 for var, 5
        /// for the list (a, =, 1, ',' and b) and 1 for ';', returning 7.
        /// </summary>
        private int ParseVariableStatement(int index, out VariableStatement variableStatement) {
            if (index >= lexicalElements.Count)
            {
                variableStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for var keyword
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "var")
            {
                // The var keyword is counted before the declaration list is read at index + 1.
                read++;

                //peek for variable declaration list
                VariableDeclarationList variableDeclarationList = null;
                // If no declaration follows (for example `var ;`), this returns 0 without any
                // message and ParseStatement moves on to its later alternatives.
                if ((next = ParseVariableDeclarationList(index + read, out variableDeclarationList)) > 0) {
                    read += next;

					// A list that ends at the last token leaves no room for the semicolon, so the
					// statement fails silently here.
					if (index + read >= lexicalElements.Count) {
						variableStatement = null;
						return 0;
					}

                    //peek for semicolon
                    if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ";")
                    {
                        read++;

                        variableStatement = new VariableStatement();
						variableStatement.characterPosition = lexicalElements [index].characterPosition;
                        variableStatement.variableDeclarationList = variableDeclarationList;
                        return read;
                    }
					else
					{
						// The position reported is the last token of the declaration list, the
						// spot after which a ';' was expected.
						errors.Add (lexicalElements[index + read - 1].characterPosition + " Expected semi-colon at end of variable statement.");
					}
                }

            }

            variableStatement = null;
            return 0;
        }

        /// <summary>
        /// Reads one declaration, then any number of comma-led tails, all into one list node. The
        /// node's position is the first identifier.
        /// </summary>
        private int ParseVariableDeclarationList(int index, out VariableDeclarationList variableDeclarationList) {
            if (index >= lexicalElements.Count)
            {
                variableDeclarationList = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            VariableDeclaration variableDeclaration = null;
            if ((next = ParseVariableDeclaration(index, out variableDeclaration)) > 0) {
                read += next;

                variableDeclarationList = new VariableDeclarationList();
				variableDeclarationList.characterPosition = lexicalElements [index].characterPosition;
                ArrayUtil<VariableDeclaration>.Add(ref variableDeclarationList.variableDeclarations, variableDeclaration);

                // Stops at the first token that is not a ',' followed by a valid declaration. A
                // trailing comma, as in `var a, ;`, is left unconsumed, so the semicolon check in
                // ParseVariableStatement then sees the ',' and reports an error.
                while((next = ParseVariableDeclarationTail(index + read, out variableDeclaration)) > 0)
                {
                    read += next;
                    ArrayUtil<VariableDeclaration>.Add(ref variableDeclarationList.variableDeclarations, variableDeclaration);
                }

                return read;
            }

            variableDeclarationList = null;
            return 0;
        }

        /// <summary>
        /// Matches `, VariableDeclaration` and returns both parts' count. On failure nothing is
        /// consumed, so the caller's position stays on the comma.
        /// </summary>
        private int ParseVariableDeclarationTail(int index, out VariableDeclaration variableDeclaration) {
            if (index >= lexicalElements.Count)
            {
                variableDeclaration = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for comma punctuator
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == ",")
            {
                read++;

                //peek for variable declaration
                if ((next = ParseVariableDeclaration(index + read, out variableDeclaration)) > 0) {
                    read += next;
                    return read;
                }
            }

            variableDeclaration = null;
            return 0;
        }

        /// <summary>
        /// Matches an identifier with an optional initialiser. Without an initialiser it returns 1
        /// and the initialiser field is not assigned here.
        /// </summary>
        private int ParseVariableDeclaration(int index, out VariableDeclaration variableDeclaration) {
            if (index >= lexicalElements.Count)
            {
                variableDeclaration = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for identifier
            if (lexicalElements[index] is Identifier)
            {
                read++;

                variableDeclaration = new VariableDeclaration();
				variableDeclaration.characterPosition = lexicalElements [index].characterPosition;
                // The token is stored through an `as Identifier` cast, which the `is Identifier`
                // test just above guarantees will not be null.
                variableDeclaration.identifier = lexicalElements[index] as Identifier;

                //peek for initialiser
                Initialiser initialiser = null;
                // An '=' not followed by a valid assignment expression makes ParseInitialiser
                // return 0. The declaration then covers only the identifier and leaves the '=' to
                // the caller, which fails on it.
                if ((next = ParseInitialiser(index + read, out initialiser)) > 0) {
                    read += next;
                    variableDeclaration.initialiser = initialiser;
                }

                return read;
            }

            variableDeclaration = null;
            return 0;
        }

        /// <summary>
        /// Matches `= AssignmentExpression`. The node's position is the '=' token, not the start of
        /// the value. Using an assignment expression rather than a full expression keeps a
        /// following ',' free to start the next declaration.
        /// </summary>
        private int ParseInitialiser(int index, out Initialiser initialiser) {
            if (index >= lexicalElements.Count)
            {
                initialiser = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for equal signs punctuator
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "=")
            {
                // The '=' counts as one token before the value is parsed at index + 1.
                read++;

                AssignmentExpression assignmentExpression = null;
                //peek for assignment expression
                if ((next = ParseAssignmentExpression(index + read, out assignmentExpression)) > 0) {
                    read += next;
                    initialiser = new Initialiser();
					initialiser.characterPosition = lexicalElements [index].characterPosition;
                    initialiser.assignmentExpression = assignmentExpression;
                    return read;
                }
            }

            initialiser = null;
            return 0;
        }

        /// <summary>
        /// Matches a single ';' and returns 1; nothing else is read.
        /// </summary>
        private int ParseEmptyStatement(int index, out EmptyStatement emptyStatement) {
            if (index >= lexicalElements.Count)
            {
                emptyStatement = null;
                return 0;
            }

            int read = 0;

            //peek for semicolon
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == ";")
            {
                read++;
                emptyStatement = new EmptyStatement();
				emptyStatement.characterPosition = lexicalElements [index].characterPosition;
                return read;
            }

            emptyStatement = null;
            return 0;
        }

        /// <summary>
        /// Accepts exactly `yield ;` and returns 2; any token other than ';' after yield gives 0
        /// without an error.
        /// </summary>
        private int ParseYieldStatement(int index, out YieldStatement yieldStatement) {
            if (index >= lexicalElements.Count)
            {
                yieldStatement = null;
                return 0;
            }

            int read = 0;

            //peek for yield word
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "yield")
            {
                read++;

				// A yield keyword as the very last token cannot be followed by ';', so it does not
				// match.
				if (index + read >= lexicalElements.Count) {
					yieldStatement = null;
					return 0;
				}

                //peek for semicolon
                if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ";")
                {
                    read++;
                    yieldStatement = new YieldStatement();
					yieldStatement.characterPosition = lexicalElements [index].characterPosition;
                    return read;
                }
            }

            yieldStatement = null;
            return 0;
        }

        /// <summary>
        /// Parses `if ( Expression ) Statement` with an optional else part. For example, `if (a) b;
        /// else c;` counts 6 for if, (, a, ), b and ;, then 3 for else, c and ;, returning 9. Any
        /// missing piece gives 0 without a message from this method.
        /// </summary>
        private int ParseIfStatement(int index, out IfStatement ifStatement) {
            if (index >= lexicalElements.Count)
            {
                ifStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for if keyword
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "if")
            {
                read++;

				// Each look-ahead past a consumed token is preceded by a bounds check so that a
				// truncated `if` simply fails instead of reading past the list.
				if (index + read >= lexicalElements.Count) {
					ifStatement = null;
					return 0;
				}

				//peek for opening paranthesis
				if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == "(")
                {
                    read++;

					//peek for expression
					Expression expression = null;
					// The condition is a full Expression node, which wraps a single assignment
					// expression.
					if ((next = ParseExpression(index + read, out expression)) > 0) {
						read += next;

						if (index + read >= lexicalElements.Count) {
							ifStatement = null;
							return 0;
						}

						//peek for closing paranthesis
						if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ")")
						{
							read++;

							//peek for statement
							Statement statement = null;
							// The true branch can be any statement, including a block or another
							// if.
							if ((next = ParseStatement(index + read, out statement)) > 0) {
								read += next;

								ifStatement = new IfStatement();
								ifStatement.characterPosition = lexicalElements [index].characterPosition;
								ifStatement.expression = expression;
								ifStatement.trueStatement = statement;
								// The false branch starts as null and is replaced only when an
								// else part matches, so an if without else always carries a null
								// falseStatement.
								ifStatement.falseStatement = null;

								//peek for else statement
								Statement elseStatement = null;
								// Because this check runs right after the true branch, a nested if
								// takes the else first. In `if (a) if (b) x; else y;`, the inner
								// if consumes `else y;`, and the outer if then finds no else and
								// keeps a null falseStatement.
								if ((next = ParseElseStatement(index + read, out elseStatement)) > 0) {
									read += next;
									ifStatement.falseStatement = elseStatement;
								}

								return read;
							}
						}
                    }
                }
            }

            ifStatement = null;
            return 0;
        }

        /// <summary>
        /// Matches `else Statement` and returns the inner statement itself as the node; no separate
        /// else node is built, and the count includes the else keyword.
        /// </summary>
        private int ParseElseStatement(int index, out Statement elseStatement) {
            if (index >= lexicalElements.Count)
            {
                elseStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for else keyword
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "else")
            {
                read++;

				// An else as the last token fails here, so the enclosing if ends just before it
				// and the else is left for top-level recovery.
				if (index + read >= lexicalElements.Count) {
					elseStatement = null;
					return 0;
				}

				//peek for statement
				if ((next = ParseStatement(index + read, out elseStatement)) > 0) {
					read += next;
					return read;
				}
            }

            elseStatement = null;
            return 0;
        }

        /// <summary>
        /// Dispatch point for loop forms; only while is recognised, and the result is the
        /// WhileStatement itself seen as an IterationStatement.
        /// </summary>
        private int ParseIterationStatement(int index, out IterationStatement iterationStatement) {
            if (index >= lexicalElements.Count)
            {
                iterationStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for while statement
            {
                WhileStatement whileStatement = null;
                if ((next = ParseWhileStatement(index, out whileStatement)) > 0) {
                    read += next;
                    iterationStatement = whileStatement;
                    return read;
                }
            }

            iterationStatement = null;
            return 0;
        }

        /// <summary>
        /// Parses `while ( Expression ) Statement`. For example, `while (x) x--;` counts while, (,
        /// x, ), x, -- and ;, returning 7. The node's position is the while keyword.
        /// </summary>
        private int ParseWhileStatement(int index, out WhileStatement whileStatement) {
            if (index >= lexicalElements.Count)
            {
                whileStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for while keyword
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "while")
            {
                read++;

				if (index + read >= lexicalElements.Count) {
					whileStatement = null;
					return 0;
				}

				//peek for opening paranthesis
				if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == "(")
                {
                    read++;

                    //peek for expression
                    Expression expression = null;
                    // As in the if statement, the condition is a single-assignment Expression; a
                    // comma inside the parentheses stops it, and the ')' check then fails.
                    if ((next = ParseExpression(index + read, out expression)) > 0) {
                        read += next;

						if (index + read >= lexicalElements.Count) {
							whileStatement = null;
							return 0;
						}

						//peek for closing paranthesis
						if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ")")
                        {
                            read++;

                            //peek for statement
                            Statement statement = null;
                            // The body is parsed with ParseStatement, so it can be a block, an
                            // empty statement `;`, or another loop.
                            if ((next = ParseStatement(index + read, out statement)) > 0) {
                                read += next;

                                whileStatement = new WhileStatement();
								whileStatement.characterPosition = lexicalElements [index].characterPosition;
                                whileStatement.expression = expression;
                                whileStatement.statement = statement;

                                return read;
                            }
                        }
                    }
                }
            }

            whileStatement = null;
            return 0;
        }

        /// <summary>
        /// Parses `Expression ;`. It is the last alternative in ParseStatement, so it sees every
        /// statement start that no keyword or brace form claimed.
        /// </summary>
        private int ParseExpressionStatement(int index, out ExpressionStatement expressionStatement) {
            if (index >= lexicalElements.Count)
            {
                expressionStatement = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for function keyword - we need to not parse any expression statements found with function keywords, since function expressions require functions
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "function")
            {
                expressionStatement = null;
                return 0;
            }

            //peek for expression
            Expression expression = null;
            if ((next = ParseExpression(index, out expression)) > 0) {
                read += next;

				// An expression that runs to the last token with no ';' after it fails silently
				// here, with no message, unlike the case below where some other token follows.
				if (index + read >= lexicalElements.Count) {
					expressionStatement = null;
					return 0;
				}

                //peek for semicolon
                if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ";")
                {
                    read++;

                    expressionStatement = new ExpressionStatement();
					expressionStatement.characterPosition = lexicalElements [index].characterPosition;
                    expressionStatement.expression = expression;

                    return read;
                }
				else
				{
					// The position reported is the last token of the expression. Returning 0 makes
					// ParseStatement report no match, so Parse then starts its line-or-semicolon
					// recovery.
					errors.Add (lexicalElements[index + read - 1].characterPosition + " Expected semi-colon at end of expression statement.");
					expressionStatement = null;
					return 0;
				}
            }

            expressionStatement = null;
            return 0;
        }

        /// <summary>
        /// Wraps exactly one assignment expression; a ',' after it is not consumed, so `a, b;`
        /// stops at the comma and the statement reports a missing semicolon. The node records the
        /// first token's position and text content.
        /// </summary>
        private int ParseExpression(int index, out Expression expression) {
            if (index >= lexicalElements.Count)
            {
                expression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for assignment expression
            AssignmentExpression assignmentExpression = null;
            if ((next = ParseAssignmentExpression(index, out assignmentExpression)) > 0) {
                read += next;
                expression = new Expression();
				expression.characterPosition = lexicalElements [index].characterPosition;
				// Only the first token's text is stored, not the text of the whole expression.
				expression.content = lexicalElements [index].content;
                expression.assignmentExpression = assignmentExpression;
                return read;
            }

            expression = null;
            return 0;
        }

        /// <summary>
        /// Tries `LeftHandSide AssignmentOperator AssignmentExpression` first, then falls back to a
        /// conditional expression from the same index. Because the right side recurses into this
        /// method, `a = b = 1` groups as a = (b = 1). When a left-hand side matches but no
        /// assignment operator follows, as in `a + 1`, that work is thrown away and the whole
        /// expression is parsed again as a conditional expression.
        /// </summary>
        private int ParseAssignmentExpression(int index, out AssignmentExpression assignmentExpression) {
            if (index >= lexicalElements.Count)
            {
                assignmentExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for left hand expression
            LeftHandSideExpression leftHandSideExpression = null;
            if ((next = ParseLeftHandSideExpression(index, out leftHandSideExpression)) > 0) {
                read += next;

                IPunctuator assignmentOperator = null;
                //peek for assignment operator
                if ((next = ParseAssignmentOperator(index + read, out assignmentOperator)) > 0) {
                    read += next;

                    //peek for another assignment expression
                    AssignmentExpression otherAssignmentExpression = null;
                    // A left side and operator with nothing valid after them (for example `a =`
                    // followed by ';') fall through to the conditional attempt, which then matches
                    // just `a`; the caller later trips on the '='.
                    if ((next = ParseAssignmentExpression(index + read, out otherAssignmentExpression)) > 0) {
                        read += next;

                        AssignmentExpressionWithOperator assignmentExpressionWithOperator = new AssignmentExpressionWithOperator();
						assignmentExpressionWithOperator.characterPosition = lexicalElements [index].characterPosition;
                        assignmentExpressionWithOperator.leftHandSideExpression = leftHandSideExpression;
                        assignmentExpressionWithOperator.assignmentOperator = assignmentOperator;
                        assignmentExpressionWithOperator.assignmentExpression = otherAssignmentExpression;
                        assignmentExpression = assignmentExpressionWithOperator;
                        return read;
                    }
                }
            }

            // The fallback starts again from index, not from the end of the left-hand side, so no
            // tokens from the failed attempt are counted.
            read = 0;

            OperationExpression operationExpression = null;
            //peek for conditional expression
            if ((next = ParseConditionalExpression(index, out operationExpression)) > 0) {
                read += next;
                // The conditional result is stored as is; its concrete type varies with how many
                // precedence levels actually found an operator.
                assignmentExpression = operationExpression;
                return read;
            }

            assignmentExpression = null;
            return 0;
        }

        /// <summary>
        /// Recognises one-token assignment operators: '=', '*=', '%=', '+=', '-=', '&amp;=', '^=',
        /// '|=' as Punctuator tokens and '/=' as a DivPunctuator token. Any other token, including
        /// compound operators not listed, gives 0.
        /// </summary>
        private int ParseAssignmentOperator(int index, out IPunctuator assignmentOperator) {
            if (index >= lexicalElements.Count)
            {
                assignmentOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "=" ||
                    lexicalElements[index].content == "*=" ||
                    lexicalElements[index].content == "%=" ||
                    lexicalElements[index].content == "+=" ||
                    lexicalElements[index].content == "-=" ||
                    lexicalElements[index].content == "&=" ||
                    lexicalElements[index].content == "^=" ||
                    lexicalElements[index].content == "|="
                   )
                {
                    assignmentOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }
            // This branch tests the token type as well as the content, so '/=' is accepted only
            // when the token is a DivPunctuator.
            if (lexicalElements[index] is DivPunctuator && lexicalElements[index].content == "/=")
            {
                assignmentOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            assignmentOperator = null;
            return 0;
        }

        /// <summary>
        /// Tries a call expression before a plain member expression. The reverse order would never
        /// see calls: the member parse would succeed on `f` in `f(x)`, and the caller would stop
        /// there with `(x)` left over. A failed call attempt means the member expression is parsed
        /// a second time.
        /// </summary>
        private int ParseLeftHandSideExpression(int index, out LeftHandSideExpression leftHandSideExpression) {
            if (index >= lexicalElements.Count)
            {
                leftHandSideExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for call expression
            CallExpression callExpression = null;
            if ((next = ParseCallExpression(index, out callExpression)) > 0) {
                read += next;
                leftHandSideExpression = callExpression;
                return read;
            }

            read = 0;

            //peek for member expression
            MemberExpression memberExpression = null;
            if ((next = ParseMemberExpression(index, out memberExpression)) > 0) {
                read += next;
                leftHandSideExpression = memberExpression;
                return read;
            }

            leftHandSideExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches a member expression followed by arguments, then any number of call parts. For
        /// example, `a.b(1)[0].c` counts 3 for a.b, 3 for (1), 3 for [0] and 2 for .c, returning
        /// 11.
        /// </summary>
        private int ParseCallExpression(int index, out CallExpression callExpression) {
            if (index >= lexicalElements.Count)
            {
                callExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for member expression
            MemberExpression memberExpression = null;
            if ((next = ParseMemberExpression(index, out memberExpression)) > 0) {
                read += next;

                //peek for arguments
                Arguments args = null;
                // Without an argument list right after the member expression this returns 0, even
                // though a member was found; ParseLeftHandSideExpression then reparses it as a
                // plain member expression.
                if ((next = ParseArguments(index + read, out args)) > 0) {
                    read += next;

                    callExpression = new CallExpression();
                    callExpression.memberExpression = memberExpression;
                    callExpression.callArguments = args;

                    CallExpressionPart callExpressionPart;
                    //peek for additional call expression parts
                    while((next = ParseCallExpressionPart(index + read, out callExpressionPart)) > 0) {
                        read += next;
                        ArrayUtil<CallExpressionPart>.Add(ref callExpression.callExpressionParts, callExpressionPart);
                    }

                    return read;
                }
            }

            callExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `( )` or `( ArgumentList )`. The node's position is the '('. For example, `(a,
        /// b)` counts '(', 3 tokens of list and ')', returning 5.
        /// </summary>
        private int ParseArguments(int index, out Arguments arguments) {
            if (index >= lexicalElements.Count)
            {
                arguments = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for opening paranthesis
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "(")
            {
                read++;

				if (index + read >= lexicalElements.Count) {
					arguments = null;
					return 0;
				}

				//peek for closing paranthesis
				if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ")")
                {
                    read++;
                    arguments = new Arguments();
					arguments.characterPosition = lexicalElements [index].characterPosition;
                    // On success argumentList is never null; for `()` it is a new empty
                    // ArgumentList with the same position as the parentheses.
                    arguments.argumentList = new ArgumentList();
					arguments.argumentList.characterPosition = lexicalElements [index].characterPosition;
                    return read;
                }
                else
                {
                    //peek for argument list
                    ArgumentList argumentList = null;
                    // If the list does not parse (for example `(,)`), this falls through to return
                    // 0 with no message of its own.
                    if ((next = ParseArgumentList(index + read, out argumentList)) > 0)
                    {
                        read += next;

						if (index + read >= lexicalElements.Count) {
							arguments = null;
							return 0;
						}

						if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ")")
                        {
                            read++;
                            arguments = new Arguments();
							arguments.characterPosition = lexicalElements [index].characterPosition;
                            arguments.argumentList = argumentList;
                            return read;
                        } else {
							// This message points at the token found where ')' was expected (index
							// + read), unlike the statement messages, which point one token
							// earlier.
							errors.Add (lexicalElements[index + read].characterPosition + " Expected closing parentheses for arguments.");
						}
                    }
                }
            }

            arguments = null;
            return 0;
        }

        /// <summary>
        /// Reads one assignment expression, then any number of comma-led tails, into one list.
        /// Assignment expressions, not full expressions, are used so that commas separate
        /// arguments.
        /// </summary>
        private int ParseArgumentList(int index, out ArgumentList argumentList) {
            if (index >= lexicalElements.Count)
            {
                argumentList = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for assignment expression
            AssignmentExpression assignmentExpression = null;
            if ((next = ParseAssignmentExpression(index, out assignmentExpression)) > 0) {
                read += next;
                argumentList = new ArgumentList();
				argumentList.characterPosition = lexicalElements [index].characterPosition;
                ArrayUtil<AssignmentExpression>.Add(ref argumentList.assignmentExpressionList, assignmentExpression);

                //peek for multiple arguments in the argument list
                while((next = ParseArgumentListTail(index + read, out assignmentExpression)) > 0) {
                    read += next;
                    ArrayUtil<AssignmentExpression>.Add(ref argumentList.assignmentExpressionList, assignmentExpression);
                }

                return read;
            }

            argumentList = null;
            return 0;
        }

        /// <summary>
        /// Matches `, AssignmentExpression` and returns the count of both. A comma with no valid
        /// expression after it records a message and returns 0, leaving the comma unconsumed.
        /// </summary>
        private int ParseArgumentListTail(int index, out AssignmentExpression assignmentExpression) {
            if (index >= lexicalElements.Count)
            {
                assignmentExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for comma punctuator
            if(lexicalElements[index] is Punctuator && lexicalElements[index].content == ",")
            {
                read++;

                //peek for assignment expression
                if((next = ParseAssignmentExpression(index + read, out assignmentExpression)) > 0) {
                    read += next;
                    return read;
                }
				else
				{
					// The position reported is the comma itself.
					errors.Add (lexicalElements[index].characterPosition + " Expected assignment expression after comma during argument list parse.");
				}
            }

            assignmentExpression = null;
            return 0;
        }

        /// <summary>
        /// Tries three part forms at the same index: an argument list, `[ Expression ]`, then `.
        /// Identifier`. A '[' whose contents or closing bracket fail records a message and returns
        /// 0 at once; the dot form is not tried, since it could not match a '[' anyway.
        /// </summary>
        private int ParseCallExpressionPart(int index, out CallExpressionPart callExpressionPart) {
            if (index >= lexicalElements.Count)
            {
                callExpressionPart = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for arguments

            Arguments arguments = null;
            // An argument list as a part represents a further call on the previous result, as in
            // the second `()` of `f()()`.
            if((next = ParseArguments(index, out arguments)) > 0) {
                read += next;

                CallExpressionPartParentheses callExpressionPartParentheses = new CallExpressionPartParentheses();
				callExpressionPartParentheses.characterPosition = lexicalElements [index].characterPosition;
                callExpressionPartParentheses.callArguments = arguments;
                callExpressionPart = callExpressionPartParentheses;
                return read;
            }

            // Resetting read ensures the bracket form counts from index even though the arguments
            // attempt above may have changed next.
            read = 0;

            //peek for expression
            if(lexicalElements[index] is Punctuator && lexicalElements[index].content == "[")
            {
                read++;

                Expression expression = null;
                // The index expression is a full Expression node, so it may itself contain
                // assignments or conditionals.
                if((next = ParseExpression(index + read, out expression)) > 0) {
                    read += next;

					if (index + read >= lexicalElements.Count) {
						callExpressionPart = null;
						return 0;
					}

					if(lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == "]")
                    {
                        read++;

                        CallExpressionPartBrackets callExpressionPartBrackets = new CallExpressionPartBrackets();
						callExpressionPartBrackets.characterPosition = lexicalElements [index].characterPosition;
                        callExpressionPartBrackets.expression = expression;
                        callExpressionPart = callExpressionPartBrackets;

                        return read;
                    }
					else
					{
						// The position reported is the token found where ']' was expected.
						errors.Add (lexicalElements[index + read].characterPosition + " Expecting expression closing bracket during call expression part parse.");
						callExpressionPart = null;
						return 0;
					}
                }
				else
				{
					// Here read is 1, so the position reported is the first token after '['.
					errors.Add (lexicalElements[index + read].characterPosition + " Expecting expression after opening bracket during call expression part parse.");
					callExpressionPart = null;
					return 0;
				}
            }

			// Resets the count for the dot form; reaching this point means the token at index was
			// neither '(' nor '['.
			read = 0;

			//peek for dot
			if (lexicalElements [index] is Punctuator && lexicalElements [index].content == ".") {
				read++;

				if (index + read >= lexicalElements.Count) {
					callExpressionPart = null;
					return 0;
				}

				//peek for identifier
				if (lexicalElements [index + read] is Identifier) {
					read++;

					CallExpressionPartDot callExpressionPartDot = new CallExpressionPartDot ();
					callExpressionPartDot.characterPosition = lexicalElements [index].characterPosition;
					// read is 2 at this point, so index + 1 is the identifier right after the dot.
					callExpressionPartDot.identifier = lexicalElements [index + 1] as Identifier;
					callExpressionPart = callExpressionPartDot;

					return read;
				}
			}

            callExpressionPart = null;
            return 0;
        }

        /// <summary>
        /// The only member form parsed is a primary expression followed by any number of bracket or
        /// dot parts. `next` starts at 0, so the `if` block always runs and serves only as a scope
        /// for its locals.
        /// </summary>
        private int ParseMemberExpression(int index, out MemberExpression memberExpression) {
            if (index >= lexicalElements.Count)
            {
                memberExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for primary expression
            if (next == 0) {
                PrimaryExpression primaryExpression = null;
                if ((next = ParsePrimaryExpression(index, out primaryExpression)) > 0) {
                    read += next;

                    PrimaryMemberExpression primaryMemberExpression = new PrimaryMemberExpression();
					primaryMemberExpression.characterPosition = lexicalElements [index].characterPosition;
                    primaryMemberExpression.primaryExpression = primaryExpression;

                    MemberExpressionPart memberPart = null;
                    // Parts are taken greedily and appended in source order, so `a.b[c]` gives a
                    // primary `a` with two parts. A '(' ends the loop, which is how
                    // ParseCallExpression gets to see the arguments.
                    while((next = ParseMemberExpressionPart(index + read, out memberPart)) > 0) {
                        read += next;
                        ArrayUtil<MemberExpressionPart>.Add(ref primaryMemberExpression.memberExpressionParts, memberPart);
                    }

                    memberExpression = primaryMemberExpression;

                    return read;
                }
            }

            memberExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `[ Expression ]` or `. Identifier`. A '.' followed by anything other than an
        /// identifier gives 0 with no message, so in `a.1` only `a` is taken as the member
        /// expression.
        /// </summary>
        private int ParseMemberExpressionPart(int index, out MemberExpressionPart memberExpressionPart) {
            if (index >= lexicalElements.Count)
            {
                memberExpressionPart = null;
                return 0;
            }

            int next;
            int read = 0;

            //opening bracket
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "[")
            {
                read++;

                //peek for expression
                Expression expression = null;
                if((next = ParseExpression(index + read, out expression)) > 0)
                {
                    read += next;

					if (index + read >= lexicalElements.Count) {
						memberExpressionPart = null;
						return 0;
					}

					//closing bracket
					if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == "]")
                    {
                        read++;

                        MemberExpressionPartBrackets memberExpressionPartBrackets = new MemberExpressionPartBrackets();
						memberExpressionPartBrackets.characterPosition = lexicalElements [index].characterPosition;
                        memberExpressionPartBrackets.expression = expression;
                        memberExpressionPart = memberExpressionPartBrackets;
                        return read;
                    }
					else
					{
						// The position reported is the token found where ']' was expected, after a
						// complete inner expression.
						errors.Add (lexicalElements[index + read].characterPosition + " Expecting expression closing bracket during member expression part parse.");
						memberExpressionPart = null;
						return 0;
					}
                }
				else
				{
					// read is 1 here, so the position reported is the token right after '['.
					errors.Add (lexicalElements[index + read].characterPosition + " Expecting expression after opening bracket during member expression part parse.");
					memberExpressionPart = null;
					return 0;
				}
            }

            // Resetting read before the dot check keeps the count correct; the bracket branch
            // above always returns, so this is reached only when the token was not '['.
            read = 0;

            //peek for dot
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == ".")
            {
                read++;

				if (index + read >= lexicalElements.Count) {
					memberExpressionPart = null;
					return 0;
				}

				//peek for identifier
				if (lexicalElements[index + read] is Identifier)
                {
                    read++;

                    MemberExpressionPartDot memberExpressionPartDot = new MemberExpressionPartDot();
					memberExpressionPartDot.characterPosition = lexicalElements [index].characterPosition;
                    // read is 2 here, so index + 1 is the identifier after the dot.
                    memberExpressionPartDot.identifier = lexicalElements[index + 1] as Identifier;
                    memberExpressionPart = memberExpressionPartDot;

                    return read;
                }
            }

            memberExpressionPart = null;
            return 0;
        }

        /// <summary>
        /// Tries, in order, the this keyword, a parenthesised expression, an identifier and a
        /// literal, each at the same index. Literals are recognised by the ILiteral type of the
        /// token rather than by its text.
        /// </summary>
        private int ParsePrimaryExpression(int index, out PrimaryExpression primaryExpression) {
            if (index >= lexicalElements.Count)
            {
                primaryExpression = null;
                return 0;
            }

            int next;
            int read = 0;

            //peek for this keyword
            if (lexicalElements[index] is Keyword && lexicalElements[index].content == "this")
            {
                read++;
                PrimaryExpressionThis primaryExpressionThis = new PrimaryExpressionThis();
				primaryExpressionThis.characterPosition = lexicalElements [index].characterPosition;
                primaryExpression = primaryExpressionThis;
                return read;
            }

            read = 0;

            //peek for opening parethenses
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "(")
            {
                read++;

                //peek for expression
                Expression expression = null;
                // The inner part is a full Expression, so parentheses restart the precedence chain
                // from the top; in `(a + b) * c` the sum becomes one operand of the
                // multiplication.
                if ((next = ParseExpression(index + read, out expression)) > 0) {
                    read += next;

					if ((lexicalElements[index + read] is Punctuator) && lexicalElements[index + read].content == ")")
                    {
                        read++;

                        PrimaryExpressionParentheses primaryExpressionParentheses = new PrimaryExpressionParentheses();
						primaryExpressionParentheses.characterPosition = lexicalElements [index].characterPosition;
                        primaryExpressionParentheses.expression = expression;

                        primaryExpression = primaryExpressionParentheses;

                        return read;
                    }
					else
					{
						// After this message the method falls through to the identifier and
						// literal checks, which cannot match a '(' token, so it returns 0.
						errors.Add (lexicalElements[index + read].characterPosition + " Expecting expression closing parenthesis.");
					}
                }
				else
				{
					// read is 1 here, so the position reported is the token right after '('.
					errors.Add (lexicalElements[index + read].characterPosition + " Expecting expression after opening parenthesis.");
				}
            }

            read = 0;

            //peek for identifier
            if (lexicalElements[index] is Identifier)
            {
                read++;
                PrimaryExpressionIdentifier primaryExpressionIdentifier = new PrimaryExpressionIdentifier();
				primaryExpressionIdentifier.characterPosition = lexicalElements [index].characterPosition;
                primaryExpressionIdentifier.identifier = lexicalElements[index] as Identifier;
                primaryExpression = primaryExpressionIdentifier;

                return read;
            }

            read = 0;

            //peek for literal
            if (lexicalElements[index] is ILiteral)
            {
                read++;
                PrimaryExpressionLiteral primaryExpressionLiteral = new PrimaryExpressionLiteral();
				primaryExpressionLiteral.characterPosition = lexicalElements [index].characterPosition;
                primaryExpressionLiteral.literal = lexicalElements[index] as ILiteral;
                primaryExpression = primaryExpressionLiteral;

                return read;
            }

            primaryExpression = null;
            return 0;
        }

        /// <summary>
        /// Parses a logical-or expression with an optional `? a : b` tail. Without the tail it
        /// returns the logical-or result unchanged, so most expressions pass through without a
        /// conditional node. For example, `x ? 1 : 2` counts 1 for x and 4 for the tail, returning
        /// 5.
        /// </summary>
        private int ParseConditionalExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for logical or expression
            OperationExpression logicalOrExpression = null;
            if ((next = ParseLogicalOrExpression(index, out logicalOrExpression)) > 0) {
                read += next;

                //peek for conditional expression tail
                ConditionalExpressionTail conditionalExpressionTail = null;
                if ((next = ParseConditionalExpressionTail(index + read, out conditionalExpressionTail)) > 0) {
                    read += next;

                    ConditionalExpression conditionalExpression = new ConditionalExpression();
					conditionalExpression.characterPosition = lexicalElements [index].characterPosition;
                    conditionalExpression.leftOperationExpression = logicalOrExpression;
                    conditionalExpression.conditionalExpressionTail = conditionalExpressionTail;
                    operationExpression = conditionalExpression;
                }
                else
                {
                    // No tail matched, so the inner node is handed up as is and the '?' check
                    // costs nothing in the tree.
                    operationExpression = logicalOrExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `? AssignmentExpression : AssignmentExpression`. Both branches are assignment
        /// expressions, so each may hold its own nested conditional or assignment. A missing ':' or
        /// false branch gives 0 without a message, and the '?' is left unconsumed for the caller.
        /// </summary>
        private int ParseConditionalExpressionTail(int index, out ConditionalExpressionTail conditionalExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                conditionalExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for question mark to indicate a conditional expression
            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "?")
            {
                read++;

                //peek for first assignment expression
                AssignmentExpression trueAssignmentExpression = null;
                if ((next = ParseAssignmentExpression(index + read, out trueAssignmentExpression)) > 0) {
                    read += next;

					if (index + read >= lexicalElements.Count) {
						conditionalExpressionTail = null;
						return 0;
					}

					//peek for colon for false expression
					if (lexicalElements[index + read] is Punctuator && lexicalElements[index + read].content == ":")
                    {
                        read++;

                        //peek for the other assignment expression
                        AssignmentExpression falseAssignmentExpression = null;
                        if ((next = ParseAssignmentExpression(index + read, out falseAssignmentExpression)) > 0) {
                            read += next;

                            conditionalExpressionTail = new ConditionalExpressionTail();
							conditionalExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                            conditionalExpressionTail.trueAssignmentExpression = trueAssignmentExpression;
                            conditionalExpressionTail.falseAssignmentExpression = falseAssignmentExpression;

                            return read;
                        }
                    }
                }
            }

            conditionalExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// Pattern shared by every binary level below. Parse one operand of the next tighter level,
        /// then loop over tails of operator plus operand. Create the wrapper node only when the
        /// first tail appears, and return the bare operand when there is none. The tails form a
        /// flat list in source order: `a || b || c` gives left `a` and tails for `|| b` and `|| c`,
        /// returning 5.
        /// </summary>
        private int ParseLogicalOrExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for logical and expression
            OperationExpression logicalAndExpression = null;
            if ((next = ParseLogicalAndExpression(index, out logicalAndExpression)) > 0) {
                read += next;

                LogicalOrExpression logicalOrExpression = null;
                LogicalOrExpressionTail logicalOrExpressionTail = null;
                //peek for tail if exists
                while ((next = ParseLogicalOrExpressionTail(index + read, out logicalOrExpressionTail)) > 0) {
                    read += next;

                    // Lazy creation keeps the tree shallow. A lone operand passes up through all
                    // these levels without gaining a wrapper at each one.
                    if (logicalOrExpression == null) {
                        logicalOrExpression = new LogicalOrExpression();
						logicalOrExpression.characterPosition = lexicalElements [index].characterPosition;
                        logicalOrExpression.left = logicalAndExpression;
                    }

                    ArrayUtil<LogicalOrExpressionTail>.Add(ref logicalOrExpression.tailList, logicalOrExpressionTail);
                }

                if (logicalOrExpression != null) {
                    operationExpression = logicalOrExpression;
                }
                else
                {
                    operationExpression = logicalAndExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `|| LogicalAndExpression`. Without a valid right operand it returns 0 and leaves
        /// the operator unconsumed, which ends the caller's loop there.
        /// </summary>
        private int ParseLogicalOrExpressionTail(int index, out LogicalOrExpressionTail logicalOrExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                logicalOrExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for logical expression operator '||'
            IPunctuator logicalOrOperator = null;
            if ((next = ParseLogicalOrOperator(index, out logicalOrOperator)) > 0) {
                read += next;

                //peek for logic and expression
                OperationExpression rightLogicalAndExpression = null;
                if ((next = ParseLogicalAndExpression(index + read, out rightLogicalAndExpression)) > 0) {
                    read += next;

                    logicalOrExpressionTail = new LogicalOrExpressionTail();
					logicalOrExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    logicalOrExpressionTail.operation = logicalOrOperator;
                    logicalOrExpressionTail.right = rightLogicalAndExpression;

                    return read;
                }
            }

            logicalOrExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// One-token match on a Punctuator whose content is exactly "||"; returns 1 or 0.
        /// </summary>
        private int ParseLogicalOrOperator(int index, out IPunctuator logicalOrOperator) {
            if (index >= lexicalElements.Count)
            {
                logicalOrOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "||")
            {
                logicalOrOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            logicalOrOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern as the logical-or level, with bitwise-or operands joined by
        /// '&amp;&amp;'. Because '&amp;&amp;' is handled one level below '||', `a || b &amp;&amp;
        /// c` gives an or-node whose second tail operand is the and-node for `b &amp;&amp; c`.
        /// </summary>
        private int ParseLogicalAndExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for bitwise or expression
            OperationExpression bitwiseOrExpression = null;
            if ((next = ParseBitwiseOrExpression(index, out bitwiseOrExpression)) > 0) {
                read += next;

                LogicalAndExpression logicalAndExpression = null;
                LogicalAndExpressionTail logicalAndExpressionTail;
                //peek for tail if it exists
                while ((next = ParseLogicalAndExpressionTail(index + read, out logicalAndExpressionTail)) > 0) {
                    read += next;

                    if (logicalAndExpression == null) {
                        logicalAndExpression = new LogicalAndExpression();
						logicalAndExpression.characterPosition = lexicalElements [index].characterPosition;
                        logicalAndExpression.left = bitwiseOrExpression;
                    }

                    ArrayUtil<LogicalAndExpressionTail>.Add(ref logicalAndExpression.tailList, logicalAndExpressionTail);
                }

                if (logicalAndExpression != null) {
                    operationExpression = logicalAndExpression;
                }
                else
                {
                    operationExpression = bitwiseOrExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `&amp;&amp; BitwiseOrExpression`; a dangling '&amp;&amp;' gives 0 and leaves the
        /// operator for the caller.
        /// </summary>
        private int ParseLogicalAndExpressionTail(int index, out LogicalAndExpressionTail logicalAndExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                logicalAndExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for logical operator
            IPunctuator logicalAndOperator = null;
            if ((next = ParseLogicalAndOperator(index, out logicalAndOperator)) > 0) {
                read += next;

                //peek for bitwise or expression
                OperationExpression rightBitwiseOrExpression = null;
                if ((next = ParseBitwiseOrExpression(index + read, out rightBitwiseOrExpression)) > 0) {
                    read += next;

                    logicalAndExpressionTail = new LogicalAndExpressionTail();
					logicalAndExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    logicalAndExpressionTail.operation = logicalAndOperator;
                    logicalAndExpressionTail.right = rightBitwiseOrExpression;

                    return read;
                }
            }

            logicalAndExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// One-token match on the Punctuator "&amp;&amp;". The scanner is expected to emit it as
        /// one token, since a single '&amp;' is the bitwise operator below.
        /// </summary>
        private int ParseLogicalAndOperator(int index, out IPunctuator logicalAndOperator) {
            if (index >= lexicalElements.Count)
            {
                logicalAndOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "&&")
            {
                logicalAndOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            logicalAndOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with bitwise-xor operands joined by '|'. Sitting below logical
        /// and, it makes `a &amp;&amp; b | c` group the '|' first.
        /// </summary>
        private int ParseBitwiseOrExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for bitwise xor expression
            OperationExpression bitwiseXorExpression = null;
            if ((next = ParseBitwiseXorExpression(index, out bitwiseXorExpression)) > 0) {
                read += next;

                BitwiseOrExpression bitwiseOrExpression = null;
                BitwiseOrExpressionTail bitwiseOrExpressionTail = null;
                //peek for tail if exists
                while ((next = ParseBitwiseOrExpressionTail(index + read, out bitwiseOrExpressionTail)) > 0) {
                    read += next;

                    if (bitwiseOrExpression == null) {
                        bitwiseOrExpression = new BitwiseOrExpression();
						bitwiseOrExpression.characterPosition = lexicalElements [index].characterPosition;
                        bitwiseOrExpression.left = bitwiseXorExpression;
                    }

                    ArrayUtil<BitwiseOrExpressionTail>.Add(ref bitwiseOrExpression.tailList, bitwiseOrExpressionTail);
                }

                if (bitwiseOrExpression != null) {
                    operationExpression = bitwiseOrExpression;
                }
                else
                {
                    operationExpression = bitwiseXorExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `| BitwiseXorExpression`; a missing right operand gives 0 and leaves the '|'
        /// unconsumed.
        /// </summary>
        private int ParseBitwiseOrExpressionTail(int index, out BitwiseOrExpressionTail bitwiseOrExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                bitwiseOrExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for bitwise or operator
            IPunctuator bitwiseOrOperator = null;
            if ((next = ParseBitwiseOrOperator(index, out bitwiseOrOperator)) > 0) {
                read += next;

                //peek for bitwise xor expression
                OperationExpression rightBitwiseXorExpression = null;
                if ((next = ParseBitwiseXorExpression(index + read, out rightBitwiseXorExpression)) > 0) {
                    read += next;

                    bitwiseOrExpressionTail = new BitwiseOrExpressionTail();
					bitwiseOrExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    bitwiseOrExpressionTail.operation = bitwiseOrOperator;
                    bitwiseOrExpressionTail.right = rightBitwiseXorExpression;

                    return read;
                }
            }

            bitwiseOrExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// One-token match on "|". Because the comparison is exact, a '||' token never matches
        /// here.
        /// </summary>
        private int ParseBitwiseOrOperator(int index, out IPunctuator bitwiseOrOperator) {
            if (index >= lexicalElements.Count)
            {
                bitwiseOrOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "|")
            {
                bitwiseOrOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            bitwiseOrOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with bitwise-and operands joined by '^'.
        /// </summary>
        private int ParseBitwiseXorExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for bitwise and expression
            OperationExpression bitwiseAndExpression = null;
            if ((next = ParseBitwiseAndExpression(index, out bitwiseAndExpression)) > 0) {
                read += next;

                BitwiseXorExpression bitwiseXorExpression = null;
                BitwiseXorExpressionTail bitwiseXorExpressionTail;
                //peek for tail if it exists
                while ((next = ParseBitwiseXorExpressionTail(index + read, out bitwiseXorExpressionTail)) > 0) {
                    read += next;

                    if (bitwiseXorExpression == null) {
                        bitwiseXorExpression = new BitwiseXorExpression();
						bitwiseXorExpression.characterPosition = lexicalElements [index].characterPosition;
                        bitwiseXorExpression.left = bitwiseAndExpression;
                    }

                    ArrayUtil<BitwiseXorExpressionTail>.Add(ref bitwiseXorExpression.tailList, bitwiseXorExpressionTail);
                }

                if (bitwiseXorExpression != null) {
                    operationExpression = bitwiseXorExpression;
                }
                else
                {
                    operationExpression = bitwiseAndExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `^ BitwiseAndExpression`; a missing right operand gives 0 and leaves the '^'
        /// unconsumed.
        /// </summary>
        private int ParseBitwiseXorExpressionTail(int index, out BitwiseXorExpressionTail bitwiseXorExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                bitwiseXorExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for bitwise xor operator
            IPunctuator bitwiseXorOperator = null;
            if ((next = ParseBitwiseXorOperator(index, out bitwiseXorOperator)) > 0) {
                read += next;

                //peek for bitwise and expression
                OperationExpression rightBitwiseAndExpression = null;
                if ((next = ParseBitwiseAndExpression(index + read, out rightBitwiseAndExpression)) > 0) {
                    read += next;

                    bitwiseXorExpressionTail = new BitwiseXorExpressionTail();
					bitwiseXorExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    bitwiseXorExpressionTail.operation = bitwiseXorOperator;
                    bitwiseXorExpressionTail.right = rightBitwiseAndExpression;

                    return read;
                }
            }

            bitwiseXorExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// One-token match on "^". The compound '^=' is a different token content and is left to
        /// the assignment operator check.
        /// </summary>
        private int ParseBitwiseXorOperator(int index, out IPunctuator bitwiseXorOperator) {
            if (index >= lexicalElements.Count)
            {
                bitwiseXorOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "^")
            {
                bitwiseXorOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            bitwiseXorOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with equality operands joined by '&amp;'. For example, `a == b
        /// &amp; c` gives left `a == b` and one tail `&amp; c`.
        /// </summary>
        private int ParseBitwiseAndExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for equality expression
            OperationExpression equalityExpression = null;
            if ((next = ParseEqualityExpression(index, out equalityExpression)) > 0) {
                read += next;

                BitwiseAndExpression bitwiseAndExpression = null;
                BitwiseAndExpressionTail bitwiseAndExpressionTail = null;
                //peek for tail if exists
                while ((next = ParseBitwiseAndExpressionTail(index + read, out bitwiseAndExpressionTail)) > 0) {
                    read += next;

                    if (bitwiseAndExpression == null) {
                        bitwiseAndExpression = new BitwiseAndExpression();
						bitwiseAndExpression.characterPosition = lexicalElements [index].characterPosition;
                        bitwiseAndExpression.left = equalityExpression;
                    }

                    ArrayUtil<BitwiseAndExpressionTail>.Add(ref bitwiseAndExpression.tailList, bitwiseAndExpressionTail);
                }

                if (bitwiseAndExpression != null) {
                    operationExpression = bitwiseAndExpression;
                }
                else
                {
                    operationExpression = equalityExpression;
                }
                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches `&amp; EqualityExpression`; a missing right operand gives 0 and leaves the
        /// '&amp;' unconsumed.
        /// </summary>
        private int ParseBitwiseAndExpressionTail(int index, out BitwiseAndExpressionTail bitwiseAndExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                bitwiseAndExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for bitwise and operator
            IPunctuator bitwiseAndOperator = null;
            if ((next = ParseBitwiseAndOperator(index, out bitwiseAndOperator)) > 0) {
                read += next;

                //peek for equality expression
                OperationExpression rightEqualityExpression = null;
                if ((next = ParseEqualityExpression(index + read, out rightEqualityExpression)) > 0) {
                    read += next;

                    bitwiseAndExpressionTail = new BitwiseAndExpressionTail();
					bitwiseAndExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    bitwiseAndExpressionTail.operation = bitwiseAndOperator;
                    bitwiseAndExpressionTail.right = rightEqualityExpression;

                    return read;
                }
            }

            bitwiseAndExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// One-token match on "&amp;"; an exact comparison, so '&amp;&amp;' and '&amp;=' tokens are
        /// not taken here.
        /// </summary>
        private int ParseBitwiseAndOperator(int index, out IPunctuator bitwiseAndOperator) {
            if (index >= lexicalElements.Count)
            {
                bitwiseAndOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator && lexicalElements[index].content == "&")
            {
                bitwiseAndOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            bitwiseAndOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with relational operands joined by the four equality
        /// operators. For example, `a == b != c` gives left `a` and tails for `== b` and `!= c`,
        /// returning 5.
        /// </summary>
        private int ParseEqualityExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for relational expression
            OperationExpression relationalExpression;
            if ((next = ParseRelationalExpression(index, out relationalExpression)) > 0) {
                read += next;

                EqualityExpression equalityExpression = null;
                EqualityExpressionTail equalityExpressionTail = null;
                //peek for tail if it exists
                while ((next = ParseEqualityExpressionTail(index + read, out equalityExpressionTail)) > 0) {
                    read += next;

                    if (equalityExpression == null) {
                        equalityExpression = new EqualityExpression();
						equalityExpression.characterPosition = lexicalElements [index].characterPosition;
                        equalityExpression.left = relationalExpression;
                    }

                    ArrayUtil<EqualityExpressionTail>.Add(ref equalityExpression.tailList, equalityExpressionTail);
                }

                if (equalityExpression != null) {
                    operationExpression = equalityExpression;
                }
                else
                {
                    operationExpression = relationalExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches an equality operator followed by a relational expression; a missing right
        /// operand gives 0 and leaves the operator unconsumed.
        /// </summary>
        private int ParseEqualityExpressionTail(int index, out EqualityExpressionTail equalityExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                equalityExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for equality operator
            IPunctuator equalityOperator;
            if ((next = ParseEqualityOperator(index, out equalityOperator)) > 0) {
                read += next;

                //peek for relational expression
                OperationExpression rightRelationalExpression;
                if ((next = ParseRelationalExpression(index + read, out rightRelationalExpression)) > 0) {
                    read += next;

                    equalityExpressionTail = new EqualityExpressionTail();
					equalityExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    equalityExpressionTail.operation = equalityOperator;
                    equalityExpressionTail.right = rightRelationalExpression;

                    return read;
                }
            }

            equalityExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// Accepts the Punctuator contents "==", "!=", "===" and "!=="; strict and loose forms
        /// arrive as distinct tokens and are kept apart on the node.
        /// </summary>
        private int ParseEqualityOperator(int index, out IPunctuator equalityOperator) {
            if (index >= lexicalElements.Count)
            {
                equalityOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "==" ||
                    lexicalElements[index].content == "!=" ||
                    lexicalElements[index].content == "===" ||
                    lexicalElements[index].content == "!=="
                   )
                {
                    equalityOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            equalityOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with shift operands joined by relational operators, so `a
        /// &lt;&lt; 1 &lt; b` compares the shifted value.
        /// </summary>
        private int ParseRelationalExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for shift expression
            OperationExpression shiftExpression = null;
            if ((next = ParseShiftExpression(index, out shiftExpression)) > 0) {
                read += next;

                RelationalExpression relationalExpression = null;
                RelationalExpressionTail relationalExpressionTail = null;
                //peek for tail if it exists
                while ((next = ParseRelationalExpressionTail(index + read, out relationalExpressionTail)) > 0) {
                    read += next;

                    if (relationalExpression == null) {
                        relationalExpression = new RelationalExpression();
						relationalExpression.characterPosition = lexicalElements [index].characterPosition;
                        relationalExpression.left = shiftExpression;
                    }

                    ArrayUtil<RelationalExpressionTail>.Add(ref relationalExpression.tailList, relationalExpressionTail);
                }

                if (relationalExpression != null) {
                    operationExpression = relationalExpression;
                }
                else {
                    operationExpression = shiftExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches a relational operator followed by a shift expression; a missing right operand
        /// gives 0 and leaves the operator unconsumed.
        /// </summary>
        private int ParseRelationalExpressionTail(int index, out RelationalExpressionTail relationalExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                relationalExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for relational operator
            IPunctuator relationalOperator;
            if ((next = ParseRelationalOperator(index, out relationalOperator)) > 0) {
                read += next;

                //peek for shift expression
                OperationExpression rightShiftExpression;
                if ((next = ParseShiftExpression(index + read, out rightShiftExpression)) > 0) {
                    read += next;

                    relationalExpressionTail = new RelationalExpressionTail();
					relationalExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    relationalExpressionTail.operation = relationalOperator;
                    relationalExpressionTail.right = rightShiftExpression;

                    return read;
                }
            }

            relationalExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// Only the four punctuators "&lt;", "&gt;", "&lt;=" and "&gt;=" count as relational
        /// operators here; keyword operators are not checked.
        /// </summary>
        private int ParseRelationalOperator(int index, out IPunctuator relationalOperator) {
            if (index >= lexicalElements.Count)
            {
                relationalOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "<" ||
                    lexicalElements[index].content == ">" ||
                    lexicalElements[index].content == "<=" ||
                    lexicalElements[index].content == ">="
                   )
                {
                    relationalOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            relationalOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with additive operands joined by shift operators, so `a + 1
        /// &lt;&lt; 2` shifts the sum.
        /// </summary>
        private int ParseShiftExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for additive expression
            OperationExpression additiveExpression = null;
            if ((next = ParseAdditiveExpression(index, out additiveExpression)) > 0) {
                read += next;

                ShiftExpression shiftExpression = null;
                ShiftExpressionTail shiftExpressionTail = null;
                //peek for tail if it exists
                while ((next = ParseShiftExpressionTail(index + read, out shiftExpressionTail)) > 0) {
                    read += next;

                    if (shiftExpression == null) {
                        shiftExpression = new ShiftExpression();
						shiftExpression.characterPosition = lexicalElements [index].characterPosition;
                        shiftExpression.left = additiveExpression;
                    }

                    ArrayUtil<ShiftExpressionTail>.Add(ref shiftExpression.tailList, shiftExpressionTail);
                }

                if (shiftExpression != null) {
                    operationExpression = shiftExpression;
                }
                else
                {
                    operationExpression = additiveExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches a shift operator followed by an additive expression, returning the count of
        /// both.
        /// </summary>
        private int ParseShiftExpressionTail(int index, out ShiftExpressionTail shiftExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                shiftExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for shift operator
            IPunctuator shiftOperator;
            if ((next = ParseShiftOperator(index, out shiftOperator)) > 0) {
                read += next;

                //peek for additive expression - notice how we _don't_ recurse with shift expression tails.  The spec may set this up incorrectly, but it doesn't matter right now
                OperationExpression rightAdditiveExpression;
                // A shift operator with no valid additive expression after it gives 0, and the
                // operator stays unconsumed for the caller.
                if ((next = ParseAdditiveExpression(index + read, out rightAdditiveExpression)) > 0) {
                    read += next;

                    shiftExpressionTail = new ShiftExpressionTail();
					shiftExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    shiftExpressionTail.operation = shiftOperator;
                    shiftExpressionTail.right = rightAdditiveExpression;

                    return read;
                }
            }

            shiftExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// Accepts the Punctuator contents "&lt;&lt;", "&gt;&gt;" and "&gt;&gt;&gt;" as single
        /// tokens; the scanner must have joined the characters already.
        /// </summary>
        private int ParseShiftOperator(int index, out IPunctuator shiftOperator) {
            if (index >= lexicalElements.Count)
            {
                shiftOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "<<" ||
                    lexicalElements[index].content == ">>" ||
                    lexicalElements[index].content == ">>>"
                   )
                {
                    shiftOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            shiftOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with multiplicative operands joined by '+' or '-'. For
        /// example, `1 + 2 - 3` gives left `1` and tails for `+ 2` and `- 3`, returning 5.
        /// </summary>
        private int ParseAdditiveExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for multiplicative expression
            OperationExpression multiplicativeExpression = null;
            if ((next = ParseMultiplicativeExpression(index, out multiplicativeExpression)) > 0) {
                read += next;

                AdditiveExpression additiveExpression = null;
                AdditiveExpressionTail additiveExpressionTail = null;
                //peek for tail if exists
                while ((next = ParseAdditiveExpressionTail(index + read, out additiveExpressionTail)) > 0) {
                    read += next;

                    if (additiveExpression == null) {
                        additiveExpression = new AdditiveExpression();
						additiveExpression.characterPosition = lexicalElements [index].characterPosition;
                        additiveExpression.left = multiplicativeExpression;
                    }

                    ArrayUtil<AdditiveExpressionTail>.Add(ref additiveExpression.tailList, additiveExpressionTail);
                }

                if (additiveExpression != null) {
                    operationExpression = additiveExpression;
                }
                else
                {
                    operationExpression = multiplicativeExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches '+' or '-' followed by a multiplicative expression. In `a - -b` the right
        /// operand starts with '-', which the unary level picks up as a prefix operator.
        /// </summary>
        private int ParseAdditiveExpressionTail(int index, out AdditiveExpressionTail additiveExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                additiveExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for additive operator
            IPunctuator additiveOperator = null;
            if ((next = ParseAdditiveOperator(index, out additiveOperator)) > 0) {
                read += next;

                //peek for multiplicative expression
                OperationExpression rightMultiplicativeExpression = null;
                if ((next = ParseMultiplicativeExpression(index + read, out rightMultiplicativeExpression)) > 0) {
                    read += next;

                    additiveExpressionTail = new AdditiveExpressionTail();
					additiveExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    additiveExpressionTail.operation = additiveOperator;
                    additiveExpressionTail.right = rightMultiplicativeExpression;

                    return read;
                }
            }

            additiveExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// One-token match on "+" or "-". The same tokens are also accepted as prefix operators by
        /// ParseUnaryOperator; position decides which rule sees them.
        /// </summary>
        private int ParseAdditiveOperator(int index, out IPunctuator additiveOperator) {
            if (index >= lexicalElements.Count)
            {
                additiveOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "+" ||
                    lexicalElements[index].content == "-"
                   )
                {
                    additiveOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            additiveOperator = null;
            return 0;
        }

        /// <summary>
        /// Same lazy-wrapper pattern with unary operands joined by '*', '/' or '%', the tightest
        /// binary level. For example, `a * b / c` gives left `a` and two tails, returning 5.
        /// </summary>
        private int ParseMultiplicativeExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for unary expression
            OperationExpression unaryExpression = null;
            if ((next = ParseUnaryExpression(index, out unaryExpression)) > 0) {
                read += next;

                MultiplicativeExpression multiplicativeExpression = null;
                MultiplicativeExpressionTail multiplicativeExpressionTail = null;
                //peek for tail, if exists
                while ((next = ParseMultiplicativeExpressionTail(index + read, out multiplicativeExpressionTail)) > 0) {
                    read += next;

                    if (multiplicativeExpression == null) {
                        multiplicativeExpression = new MultiplicativeExpression();
						multiplicativeExpression.characterPosition = lexicalElements [index].characterPosition;
                        multiplicativeExpression.left = unaryExpression;
                    }

                    ArrayUtil<MultiplicativeExpressionTail>.Add(ref multiplicativeExpression.tailList, multiplicativeExpressionTail);
                }

                if (multiplicativeExpression != null) {
                    operationExpression = multiplicativeExpression;
                }
                else
                {
                    operationExpression = unaryExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Matches a multiplicative operator followed by a unary expression; a missing right
        /// operand gives 0 and leaves the operator unconsumed.
        /// </summary>
        private int ParseMultiplicativeExpressionTail(int index, out MultiplicativeExpressionTail multiplicativeExpressionTail) {
            if (index >= lexicalElements.Count)
            {
                multiplicativeExpressionTail = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for multiplicative operator
            IPunctuator multiplicativeOperator = null;
            if ((next = ParseMultiplicativeOperator(index, out multiplicativeOperator)) > 0) {
                read += next;

                //peek for unary expression
                OperationExpression rightUnaryExpression = null;
                if ((next = ParseUnaryExpression(index + read, out rightUnaryExpression)) > 0) {
                    read += next;

                    multiplicativeExpressionTail = new MultiplicativeExpressionTail();
					multiplicativeExpressionTail.characterPosition = lexicalElements [index].characterPosition;
                    multiplicativeExpressionTail.operation = multiplicativeOperator;
                    multiplicativeExpressionTail.right = rightUnaryExpression;

                    return read;
                }
            }

            multiplicativeExpressionTail = null;
            return 0;
        }

        /// <summary>
        /// Accepts "*" and "%" as Punctuator tokens and "/" only as a DivPunctuator token, checked
        /// in that order; returns 1 on a match.
        /// </summary>
        private int ParseMultiplicativeOperator(int index, out IPunctuator multiplicativeOperator) {
            if (index >= lexicalElements.Count)
            {
                multiplicativeOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "*" ||
                    lexicalElements[index].content == "%"
                   )
                {
                    multiplicativeOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            //the divide punctuator is lexed separately
            if (lexicalElements[index] is DivPunctuator && lexicalElements[index].content == "/")
            {
                multiplicativeOperator = lexicalElements[index] as IPunctuator;
                return 1;
            }

            multiplicativeOperator = null;
            return 0;
        }

        /// <summary>
        /// Tries a postfix expression first, then a prefix unary expression. For example, `x++`
        /// matches as postfix. `-x` fails the postfix attempt because '-' starts no left-hand side,
        /// and the method then matches it as a prefix unary expression. Failed attempts consume
        /// nothing, so the second attempt starts at index.
        /// </summary>
        private int ParseUnaryExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for postfix expression
            OperationExpression postfixExpression = null;
            // Any plain operand (identifier, literal, call or member) passes through here, since a
            // postfix expression without an operator returns its left-hand side unwrapped.
            if ((next = ParsePostfixExpression(index, out postfixExpression)) > 0) {
                read += next;
                operationExpression = postfixExpression;
                return read;
            }

            read = 0;

            //peek for unary expression
            ActualUnaryExpression actualUnaryExpression = null;
            if ((next = ParseActualUnaryExpression(index, out actualUnaryExpression)) > 0) {
                read += next;
                operationExpression = actualUnaryExpression;
                return read;
            }

            operationExpression = null;
            return 0;
        }

        /// <summary>
        /// Parses a left-hand side with an optional trailing '++' or '--'. Without the operator the
        /// left-hand side itself is returned, typed as an OperationExpression, so there is no extra
        /// node.
        /// </summary>
        private int ParsePostfixExpression(int index, out OperationExpression operationExpression) {
            if (index >= lexicalElements.Count)
            {
                operationExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for left hand side expression
            LeftHandSideExpression leftHandSideExpression = null;
            if ((next = ParseLeftHandSideExpression(index, out leftHandSideExpression)) > 0) {
                read += next;

                IPunctuator postfixOperator = null;
                //peek for postfix operator
                if ((next = ParsePostfixOperator(index + read, out postfixOperator)) > 0)
                {
                    read += next;
                    PostfixExpression postfixExpression = new PostfixExpression();
					postfixExpression.characterPosition = lexicalElements [index].characterPosition;
                    postfixExpression.leftHandSideExpression = leftHandSideExpression;
                    postfixExpression.operation = postfixOperator;
                    operationExpression = postfixExpression;
                }
                else
                {
                    operationExpression = leftHandSideExpression;
                }

                return read;
            }

            operationExpression = null;
            return 0;
        }

        private int ParsePostfixOperator(int index, out IPunctuator postfixOperator) {
            if (index >= lexicalElements.Count)
            {
                postfixOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "++" ||
                    lexicalElements[index].content == "--"
                   )
                {
                    postfixOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            postfixOperator = null;
            return 0;
        }

        /// <summary>
        /// Matches a prefix operator followed by another unary expression, recursing for chains.
        /// For example, `!!a` gives an outer node for '!' whose operand is an inner node for '!'
        /// over `a`, returning 3.
        /// </summary>
        private int ParseActualUnaryExpression(int index, out ActualUnaryExpression actualEnaryExpression) {
            if (index >= lexicalElements.Count)
            {
                actualEnaryExpression = null;
                return 0;
            }

            int next = 0;
            int read = 0;

            //peek for unary terms
            IPunctuator unaryOperator = null;
            if ((next = ParseUnaryOperator(index, out unaryOperator)) > 0) {
                read += next;

                //peek for another parse unary expression
                OperationExpression unaryExpression = null;
                // The operand is a full unary expression, so `-x++` parses as minus applied to the
                // postfix `x++`.
                if ((next = ParseUnaryExpression(index + read, out unaryExpression)) > 0) {
                    read += next;

                    actualEnaryExpression = new ActualUnaryExpression();
					actualEnaryExpression.characterPosition = lexicalElements [index].characterPosition;
                    actualEnaryExpression.operation = unaryOperator;
                    actualEnaryExpression.unaryExpression = unaryExpression;

                    return read;
                }
            }

            actualEnaryExpression = null;
            return 0;
        }

        /// <summary>
        /// Accepts the Punctuator contents "++", "--", "+", "-", "~" and "!" and the keywords
        /// delete, void and typeof, each as one token. The keyword branch returns 1 once the
        /// content matches, whatever the `as IPunctuator` cast yields for that token.
        /// </summary>
        private int ParseUnaryOperator(int index, out IPunctuator unaryOperator) {
            if (index >= lexicalElements.Count)
            {
                unaryOperator = null;
                return 0;
            }

            if (lexicalElements[index] is Punctuator)
            {
                if (lexicalElements[index].content == "++" ||
                    lexicalElements[index].content == "--" ||
                    lexicalElements[index].content == "+" ||
                    lexicalElements[index].content == "-" ||
                    lexicalElements[index].content == "~" ||
                    lexicalElements[index].content == "!"
                   )
                {
                    unaryOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }
            // The keyword check runs only after the punctuator check has failed; the two token
            // types have separate branches because the contents overlap with no other rule.
            if (lexicalElements[index] is Keyword)
            {
                if (lexicalElements[index].content == "delete" ||
                    lexicalElements[index].content == "void" ||
                    lexicalElements[index].content == "typeof"
                   )
                {
                    unaryOperator = lexicalElements[index] as IPunctuator;
                    return 1;
                }
            }

            unaryOperator = null;
            return 0;
        }
    }
}
