/*
 * Turns a source string into a flat list of tokens, a list of single-line comments and a list of
 * error messages, all filled by the constructor. Construction first builds positionMap, which
 * records a line and column for every character index. Scan then walks the string once with a
 * shared cursor, trying whitespace, comments, tokens and division punctuators in that order at
 * each position. The Parse methods take the cursor by ref and return whether they matched; the
 * top-level ones leave it where it was when they fail, so the next rule can try. Each token
 * carries the position of its first character from positionMap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using EcmaScript.Grammar;

namespace EcmaScript
{
    /// <summary>
    /// Line and column of one source character as recorded by Scanner.ScanLines; numbering starts
    /// from the scanner's starting line and column, 1 and 1 by default.
    /// </summary>
    public struct CharacterPosition
    {
        public int lineNumber;
        public int columnNumber;

        public override string ToString()
        {
            return "(" + lineNumber + ", " + columnNumber + ")";
        }

        /// <summary>
        /// Both fields -1, for a position that does not exist; a fresh value is built on each read.
        /// </summary>
        public static CharacterPosition invalid
        {
            get
            {
                return new CharacterPosition
                {
                    lineNumber = -1,
                    columnNumber = -1,
                };
            }
        }
    }

    ///<summary>
    ///Scanner lexes the given input string into a list of input elements, as well as 
    /// any string processing errors. Lexing defines 'tokens' the building blocks of source programs.
    /// this is done according to 'lexical grammar' definitions.
    ///</summary>
    public class Scanner
    {
        /// <summary>
        /// The source text passed to the constructor; every index and every positionMap entry
        /// refers to it.
        /// </summary>
        public string contents;
        /// <summary>
        /// Tokens in source order; whitespace and comments are never added here.
        /// </summary>
        public List<InputElement> elements;
        public List<Comment> comments;
        /// <summary>
        /// Messages for unterminated strings, reserved words and unparsable numbers; lexing
        /// continues after each one, so a non-empty list still comes with a full token list.
        /// </summary>
        public List<string> errors;

        /// <summary>
        /// One entry per character of contents, filled before scanning so any Parse method can look
        /// up the position of an index directly.
        /// </summary>
        private CharacterPosition[] positionMap;
        /// <summary>
        /// Cursor of Scan; the Parse methods receive it by ref through their same-named parameter,
        /// so their advances move this field.
        /// </summary>
        private int index;

        public Scanner(string contents)
        {
            Initialize(contents);
            ScanLines(1, 1);
            Scan();
        }

        /// <summary>
        /// Numbers positions from the given line and column, so positions in a fragment can match
        /// its place in a larger text.
        /// </summary>
        public Scanner(string contents, int startingLine, int startingColumn)
        {
            Initialize(contents);
            ScanLines(startingLine, startingColumn);
            Scan();
        }

        /// <summary>
        /// Must run before ScanLines and Scan, which read contents and append to the lists created
        /// here.
        /// </summary>
        void Initialize(string contents)
        {
            this.contents = contents;
            this.elements = new List<InputElement>();
            this.comments = new List<Comment>();
            this.errors = new List<string>();
        }

        /// <summary>
        /// Empties the token and error lists; nothing is rescanned.
        /// </summary>
        public void Clear()
        {
            elements.Clear();
            errors.Clear();
        }

        /// <summary>
        /// Each character's position is stored before the counters move past it, so the map gives
        /// where a character starts. Example: for "a\tb\nc" from (1, 1), 'a' is (1, 1), the tab (1,
        /// 2), 'b' (1, 6) because a tab adds four columns, the newline (1, 7) and 'c' (2, 1).
        /// </summary>
        void ScanLines(int startingLine, int startingColumn)
        {
            this.positionMap = new CharacterPosition[contents.Length];
            int currentLineNumber = startingLine;
            int currentColumnNumber = startingColumn;

            for (int i = 0; i < contents.Length; i++)
            {
                positionMap[i] = new CharacterPosition();
                positionMap[i].lineNumber = currentLineNumber;
                positionMap[i].columnNumber = currentColumnNumber;

                if (contents[i] == '\t')
                {
                    currentColumnNumber += 4;
                }
                else
                {
                    currentColumnNumber += 1;
                }

                // A CRLF pair counts as one line break: the loop skips the '\n' so the line number
                // rises once, not twice.
                if ((i < contents.Length - 1) && contents.Substring(i, 2) == "\r\n")
                {
                    i++;
                    currentLineNumber++;
                    currentColumnNumber = 1;
                }
                else if (contents[i] == '\n' || contents[i] == '\r')
                {
                    // A lone '\n' or '\r' also ends the line.
                    currentLineNumber++;
                    currentColumnNumber = 1;
                }
            }
        }

        /// <summary>
        /// Each pass either lets one rule consume input or skips exactly one character, so the
        /// cursor always moves forward and the loop ends.
        /// </summary>
        void Scan()
        {
            index = 0;
            while (index < contents.Length)
            {
                if (ParseWhiteSpace(ref index))
                {
                    continue;
                }

                // Comments are tried before ParseDivPunctuator so that "//" is not lexed as two
                // division tokens.
                if (ParseComment(ref index))
                {
                    continue;
                }

                if (ParseToken(ref index))
                {
                    continue;
                }
                // Division punctuators are tried only after ParseToken fails, so '/' and '/='
                // never go through ParsePunctuator.
                if (ParseDivPunctuator(ref index))
                {
                    continue;
                }

                // A character that no rule accepts, such as a single quote or '#', is dropped
                // without an error entry.
                index++;
            }
            return;
        }

        // Whitespace rules
        //////////////////////////////////////////////////
        bool ParseWhiteSpace(ref int index)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // Char.IsWhiteSpace is true for '\n' and '\r' as well, so line breaks are consumed
            // here and no line terminator token is produced.
            if (Char.IsWhiteSpace(contents[index]))
            {
                index += 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used as a lookahead by ParseSingleLineCommentChar, which passes a copy of the cursor so
        /// the terminator itself is not consumed.
        /// </summary>
        bool ParseLineTerminator(ref int index)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            char c = contents[index];
            if (c == '\n' || c == '\r')
            {
                index += 1;
                return true;
            }

            return false;
        }

        ///<summary>
        ///Comments
        ///</summary>
        ///<remarks>
        /// Note that only single line comments are supported right now.
        ///</remarks>
        bool ParseComment(ref int index)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // Only the "//" form is recognised; any other input falls through to the token rules.
            if (ParseSingleLineComment(ref index))
            {
                return true;
            }

            return false;
        }

        bool ParseSingleLineComment(ref int index)
        {
            if (index + 1 >= contents.Length)
            {
                return false;
            }

            // The length check above guarantees two characters are available for Substring.
            if (contents.Substring(index, 2) == "//")
            {
                Comment c = new Comment();
                // The comment's position is that of its first slash.
                c.characterPosition = this.positionMap[index];

                index += 2;
                StringBuilder accumulator = new StringBuilder();
                // The result is ignored: "//" directly followed by a line break or end of input
                // still yields a Comment, with empty content.
                ParseSingleLineCommentChars(ref index, ref accumulator);
                c.content = accumulator.ToString();
                comments.Add(c);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes characters up to, but not including, the next '\n' or '\r'; the terminator is left
        /// for ParseWhiteSpace.
        /// </summary>
        bool ParseSingleLineCommentChars(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // Returns false only when not even one character was taken.
            if (ParseSingleLineCommentChar(ref index, ref accumulator))
            {
                while (ParseSingleLineCommentChar(ref index, ref accumulator))
                {
                }
                return true;
            }

            return false;
        }

        bool ParseSingleLineCommentChar(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // A copy of the cursor goes to the lookahead so that finding a terminator does not
            // move the real cursor.
            int i2 = index;
            if (!ParseLineTerminator(ref i2))
            {
                accumulator.Append(contents[index]);
                index += 1;
                return true;
            }

            return false;
        }

        // Lexical rules
        //////////////////////////////////////////////////

        bool ParseToken(ref int index)
        {
            // Order matters: identifiers come before numbers so a letter start is never read as
            // numeric, and punctuators come before numbers so a leading '.' is a punctuator, e.g.
            // ".5" becomes '.' followed by the integer 5.
            if (index >= contents.Length)
            {
                return false;
            }

            if (ParseIdentifierName(ref index))
            {
                return true;
            }

            if (ParsePunctuator(ref index))
            {
                return true;
            }

            if (ParseNumericLiteral(ref index))
            {
                return true;
            }

            if (ParseStringLiteral(ref index))
            {
                return true;
            }

            return false;
        }

        bool ParseIdentifierName(ref int index)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // If started is in a correct place (beginning of an identifier)
            // Then go into an identifier processing
            char c = this.contents[index];
            // Identifiers start with a letter, '_' or '$'; digits are accepted only after the
            // first character, by ParseIdentifierNameChar.
            if (Char.IsLetter(c) || c == '_' || c == '$')
            {
                CharacterPosition startPosition = positionMap[index];

                StringBuilder accumulator = new StringBuilder();
                // The first character is known to pass ParseIdentifierNameChar, so the accumulated
                // name is never empty.
                ParseIdentifierNameChars(ref index, ref accumulator);
                String lexedIdentifier = accumulator.ToString();

                // Special case - logic
                if (lexedIdentifier == "true")
                {
                    // true, false and null become typed literal tokens rather than identifiers;
                    // matching is case-sensitive, so "True" stays an Identifier.
                    this.elements.Add(new BoolLiteral
                    {
                        characterPosition = startPosition,
                        content = lexedIdentifier,
                        nativeValue = true
                    });
                    return true;
                }
                if (lexedIdentifier == "false")
                {
                    this.elements.Add(new BoolLiteral
                    {
                        characterPosition = startPosition,
                        content = lexedIdentifier,
                        nativeValue = false
                    });
                    return true;
                }
                if (lexedIdentifier == "null")
                {
                    this.elements.Add(new NullLiteral
                    {
                        characterPosition = startPosition,
                        content = lexedIdentifier
                    });
                    return true;
                }

                // Usable keywords (except special cases)
                if (lexedIdentifier == "do" ||
                    lexedIdentifier == "else" ||
                    lexedIdentifier == "for" ||
                    lexedIdentifier == "if" ||
                    lexedIdentifier == "var" ||
                    lexedIdentifier == "while" ||
                    lexedIdentifier == "yield")
                {
                    // Only these seven words become Keyword tokens.
                    this.elements.Add(new Keyword
                    {
                        characterPosition = startPosition,
                        content = lexedIdentifier
                    });
                    return true;
                }

                // Actual ECMA-262 5.1 provides the following 'future reserved words.'
                if (lexedIdentifier == "break" ||
                    lexedIdentifier == "case" ||
                    lexedIdentifier == "catch" ||
                    lexedIdentifier == "continue" ||
                    lexedIdentifier == "debugger" ||
                    lexedIdentifier == "default" ||
                    lexedIdentifier == "delete" ||
                    lexedIdentifier == "finally" ||
                    lexedIdentifier == "function" ||
                    lexedIdentifier == "in" ||
                    lexedIdentifier == "instanceof" ||
                    lexedIdentifier == "new" ||
                    lexedIdentifier == "return" ||
                    lexedIdentifier == "switch" ||
                    lexedIdentifier == "this" ||
                    lexedIdentifier == "throw" ||
                    lexedIdentifier == "try" ||
                    lexedIdentifier == "typeof" ||
                    lexedIdentifier == "void" ||
                    lexedIdentifier == "with")
                {
                    // These words still produce a token, so lexing goes on, but an error is also
                    // recorded; the message reads the element just added to give its position and
                    // text.
                    this.elements.Add(new FutureReservedWord
                    {
                        characterPosition = startPosition,
                        content = lexedIdentifier
                    });
                    errors.Add(this.elements[this.elements.Count - 1].characterPosition + " Using reserved keyword '" + this.elements[this.elements.Count - 1].content + "', expect parsing errors.");
                    return true;
                }

                // Any other name, including words on neither list such as "class", becomes an
                // ordinary Identifier.
                this.elements.Add(new Identifier
                {
                    characterPosition = startPosition,
                    content = lexedIdentifier
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recurses once per accepted character, so the call depth grows with the identifier's
        /// length.
        /// </summary>
        bool ParseIdentifierNameChars(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            if (ParseIdentifierNameChar(ref index, ref accumulator))
            {
                ParseIdentifierNameChars(ref index, ref accumulator);
                return true;
            }
            return false;
        }

        bool ParseIdentifierNameChar(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            char c = contents[index];
            if (Char.IsLetterOrDigit(c) || c == '_' || c == '$')
            {
                accumulator.Append(contents[index]);
                index += 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Longest match wins: three-character operators are tried before two-character ones, and
        /// those before single characters. "&gt;&gt;=" is matched whole by the first test, while
        /// "&gt;&gt;&gt;=" gives "&gt;&gt;&gt;" followed by "=".
        /// </summary>
        bool ParsePunctuator(ref int index)
        {
            // if there are enough characters to try for a tri-char punctuator, then try it.
            if (index + 2 < contents.Length)
            {
                // index + 2 < contents.Length guarantees that three characters remain.
                String triCharString = contents.Substring(index, 3);
                if (triCharString == "===" ||
                    triCharString == "!==" ||
                    triCharString == ">>>" ||
                    triCharString == "<<=" ||
                    triCharString == ">>=")
                {
                    this.elements.Add(new Punctuator
                    {
                        characterPosition = positionMap[index],
                        content = triCharString
                    });
                    index += 3;
                    return true;
                }
            }

            // if there are enough characters to try for a bi-char punctuator
            if (index + 1 < contents.Length)
            {
                String bcStr = contents.Substring(index, 2);
                if (bcStr == "<=" ||
                    bcStr == ">=" ||
                    bcStr == "==" ||
                    bcStr == "!=" ||
                    bcStr == "++" ||
                    bcStr == "--" ||
                    bcStr == "<<" ||
                    bcStr == ">>" ||
                    bcStr == "&&" ||
                    bcStr == "||" ||
                    bcStr == "+=" ||
                    bcStr == "-=" ||
                    bcStr == "*=" ||
                    bcStr == "%=" ||
                    bcStr == "&=" ||
                    bcStr == "|=" ||
                    bcStr == "^=")
                {
                    this.elements.Add(new Punctuator
                    {
                        characterPosition = positionMap[index],
                        content = bcStr
                    });
                    index += 2;
                    return true;
                }
            }

            // find a simple punctuator
            if (index < contents.Length)
            {
                char c = contents[index];
                // '/' is not in these lists because ParseDivPunctuator handles it.
                if (c == '{' ||
                    c == '}' ||
                    c == '(' ||
                    c == ')' ||
                    c == '[' ||
                    c == ']' ||
                    c == '.' ||
                    c == ';' ||
                    c == ',' ||
                    c == '<' ||
                    c == '>' ||
                    c == '+' ||
                    c == '-' ||
                    c == '*' ||
                    c == '%' ||
                    c == '&' ||
                    c == '|' ||
                    c == '^' ||
                    c == '!' ||
                    c == '~' ||
                    c == '?' ||
                    c == ':' ||
                    c == '=')
                {
                    this.elements.Add(new Punctuator
                    {
                        characterPosition = positionMap[index],
                        content = c.ToString()
                    });
                    index += 1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads digits, an optional fraction and an optional exponent into one string; the token
        /// is an IntegerLiteral when neither trailer was present and a DoubleLiteral otherwise.
        /// Example: "12abc" yields the integer 12, and Scan then lexes "abc" as an identifier.
        /// </summary>
        bool ParseNumericLiteral(ref int index)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            bool shouldBeInt = true;
            StringBuilder accumulator = new StringBuilder();
            // Taken before any digit is read, because the cursor moves during accumulation.
            CharacterPosition nlStart = positionMap[index];

            ParseDigitChars(ref index, ref accumulator);
            if (ParseDecimalTrailer(ref index, ref accumulator))
            {
                shouldBeInt = false;
            }
            if (ParseExponentTrailer(ref index, ref accumulator))
            {
                shouldBeInt = false;
            }

            // Nothing matched, e.g. at a quote character; the cursor has not moved, so
            // ParseStringLiteral can try next.
            if (accumulator.ToString() == string.Empty)
            {
                return false;
            }

            if (shouldBeInt)
            {
                int intValue;
                // Values outside int's range fail here, e.g. "3000000000".
                if (int.TryParse(accumulator.ToString(), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
                {
                    this.elements.Add(new IntegerLiteral
                    {
                        characterPosition = nlStart,
                        content = accumulator.ToString(),
                        nativeValue = intValue
                    });
                    return true;
                }
                else
                {
                    // An unparsable integer still produces a token, with value 0, so the token
                    // list keeps one entry per literal.
                    errors.Add(nlStart + " Could not parse numeric literal as an integer; parsing as 0");
                    this.elements.Add(new IntegerLiteral
                    {
                        characterPosition = nlStart,
                        content = accumulator.ToString(),
                        nativeValue = 0
                    });
                    return true;
                }
            }
            else
            {
                double floatValue;
                // A trailer with no digits after it leaves text that may not parse, e.g. "1e",
                // which takes the NaN branch below.
                if (double.TryParse(
                    accumulator.ToString(),
                    NumberStyles.Float | NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture,
                    out floatValue))
                {
                    this.elements.Add(new DoubleLiteral
                    {
                        characterPosition = nlStart,
                        content = accumulator.ToString(),
                        nativeValue = floatValue
                    });
                    return true;
                }
                else
                {
                    errors.Add(nlStart + " Could not parse numeric literal as a double; parsing as NaN.");
                    this.elements.Add(new DoubleLiteral
                    {
                        characterPosition = nlStart,
                        content = accumulator.ToString(),
                        nativeValue = double.NaN
                    });
                    return true;
                }
            }
        }

        /// <summary>
        /// Takes a '.' and any digits after it; the '.' alone is enough to return true, so "1."
        /// becomes a double.
        /// </summary>
        bool ParseDecimalTrailer(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            if (contents[index] == '.')
            {
                accumulator.Append(contents[index]);
                index++;
                ParseDigitChars(ref index, ref accumulator);
                return true;
            }

            return false;
        }

        bool ParseExponentTrailer(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // A sign is accepted only directly after the 'e' or 'E'.
            if (contents[index] == 'e' || contents[index] == 'E')
            {
                accumulator.Append(contents[index]);
                index++;
                if (index < contents.Length && (contents[index] == '+' || contents[index] == '-'))
                {
                    accumulator.Append(contents[index]);
                    index++;
                }
                ParseDigitChars(ref index, ref accumulator);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Recursive like ParseIdentifierNameChars, one call per digit; returns whether at least
        /// one digit was taken.
        /// </summary>
        bool ParseDigitChars(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            if (ParseDigitChar(ref index, ref accumulator))
            {
                ParseDigitChars(ref index, ref accumulator);
                return true;
            }

            return false;
        }

        bool ParseDigitChar(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            char c = contents[index];

            if (Char.IsDigit(c))
            {
                accumulator.Append(contents[index]);
                index += 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only double-quoted strings are recognised; the token's content is the text between the
        /// quotes, without them, with escapes already resolved.
        /// </summary>
        bool ParseStringLiteral(ref int index)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            if (contents[index] == '"')
            {
                StringLiteral sl = new StringLiteral();
                sl.characterPosition = this.positionMap[index];
                index += 1;

                StringBuilder accumulator = new StringBuilder();
                // The result is ignored, so "" still produces a StringLiteral with empty content.
                ParseStringLiteralChars(ref index, ref accumulator);

                sl.content = accumulator.ToString();
                elements.Add(sl);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for an empty string, whose closing quote the first call already consumed.
        /// Otherwise reads until a closing quote, a raw line break or end of input.
        /// </summary>
        bool ParseStringLiteralChars(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                // positionMap[contents.Length - 1] is the document's last character; contents is
                // non-empty here because an opening quote was consumed.
                errors.Add("Unterminated string literal at end of document. " + this.positionMap[contents.Length - 1]);
                return false;
            }
            if (ParseStringLiteralChar(ref index, ref accumulator))
            {
                while (true)
                {
                    if (index >= contents.Length)
                    {
                        errors.Add("Unterminated string literal at end of document. " + this.positionMap[contents.Length - 1]);
                        break;
                    }
                    if (!ParseStringLiteralChar(ref index, ref accumulator))
                    {
                        break;
                    }
                }
                return true;
            }

            return false;
        }

        bool ParseStringLiteralChar(ref int index, ref StringBuilder accumulator)
        {
            if (index >= contents.Length)
            {
                return false;
            }

            // The closing quote is consumed but false is returned, which ends the loop in
            // ParseStringLiteralChars; false therefore means "stop", not "nothing read".
            if (contents[index] == '"')
            {
                // Indicated end of JSON string
                index += 1;

                // Don't go any deeper, we're done.
                return false;
            }

            char c = contents[index];
            if (c == '\\')
            {
                index += 1;

                if (index >= contents.Length)
                {
                    errors.Add("Unterminated string literal and escape sequence at end of document. " + this.positionMap[contents.Length - 1]);
                    return false;
                }

                // A backslash before a line break is a line continuation: both the backslash and
                // the break, CRLF counted as one, are left out of the content.
                if ((index < contents.Length - 1) && contents.Substring(index, 2) == "\r\n")
                {
                    index += 2;
                    return true;
                }
                else if (contents[index] == '\n' || contents[index] == '\r')
                {
                    // Escaped newline.
                    index += 1;
                    return true;
                }

                // Known escapes map to their control characters; any other escaped character is
                // kept as itself, so "\q" gives "q" and "\0" gives "0".
                switch (contents[index])
                {
                    case 'a': accumulator.Append('\a'); break;
                    case 'b': accumulator.Append('\b'); break;
                    case 'f': accumulator.Append('\f'); break;
                    case 'n': accumulator.Append('\n'); break;
                    case 'r': accumulator.Append('\r'); break;
                    case 't': accumulator.Append('\t'); break;
                    case 'v': accumulator.Append('\v'); break;
                    case '\'': accumulator.Append('\''); break;
                    case '\"': accumulator.Append('\"'); break;
                    case '\\': accumulator.Append('\\'); break;
                    default:
                        accumulator.Append(contents[index]);
                        break;
                }

                index += 1;
                return true;
            }

            // An unescaped line break ends the string with an error; the break is not consumed, so
            // ParseWhiteSpace takes it next and lexing resumes on the following line.
            if (contents[index] == '\n' || contents[index] == '\r')
            {
                errors.Add("Unterminated string literal at end of line. " + this.positionMap[index]);
                return false;
            }

            accumulator.Append(contents[index]);
            index += 1;
            return true;
        }

        ///<summary>
        /// 'DivPunctuator' in the spec is used instead of generic punctuator for the following tokens:
        /// '/' and '/='
        ///</summary>
        ///<remarks>
        /// This is in order to provide special instructions to re-lexing regular expressions.
        ///</remarks>
        bool ParseDivPunctuator(ref int index)
        {
            // if there are enough characters to try for a bi-char punctuator
            if (index + 1 < contents.Length)
            {
                String bcStr = contents.Substring(index, 2);
                // "/=" is checked before '/' so it is not split into '/' and '='.
                if (bcStr == "/=")
                {
                    this.elements.Add(new DivPunctuator
                    {
                        characterPosition = positionMap[index],
                        content = bcStr
                    });
                    index += 2;
                    return true;
                }
            }

            // find a simple punctuator
            if (index < contents.Length)
            {
                char c = contents[index];
                if (c == '/')
                {
                    this.elements.Add(new DivPunctuator
                    {
                        characterPosition = positionMap[index],
                        content = c.ToString()
                    });
                    index += 1;
                    return true;
                }
            }

            return false;
        }
    }
}
