/*
 * Builds a runnable program from source text or from a Parser that was already built. The
 * constructors lex and parse, copy the parsed source elements and error messages into the
 * instance, and set up an environment stack whose slot 0 is the outer environment passed in and
 * whose slot 1 is a fresh child environment for this script. Execute evaluates the source elements
 * in order against that stack, turns exceptions into error messages and returns whether the error
 * list is empty. Nested scopes use PushStack and PopStack, which move a virtual length over the
 * array and reuse environment objects left above it.
 */
using System;
using System.Collections.Generic;

using Common;
using EcmaScript.Grammar;

namespace EcmaScript
{
    /// <summary>
    /// Thrown to stop Execute early; Execute catches it without adding an error, and the elements
    /// evaluated so far keep their effects.
    /// </summary>
    public class YieldException : Exception
    {
        public YieldException() { }
    }

    public class Script : IIdentifiable
    {
        [ExposedMember] public bool ignoreErrors = false; // if false, can't run script when there are lexer / parser errors
        [ExposedMember] public static bool verboseScriptExceptionDebugging = true;
        [ExposedMember] public static bool verboseScriptIdentifierDebugging = false;

        /// <summary>
        /// Set only by InitializeInstance; name and id both return it.
        /// </summary>
        private string _name = string.Empty;
        [ExposedMember] public string name { get { return _name; } }
        [ExposedMember] public string id { get { return _name; } }

        [ExposedMember] public string debugInfo = string.Empty; // a string where we record all debug information about the lexer and parser, which we can use to inspect the program

        private List<string> _parserErrors;
        /// <summary>
        /// Parse errors from the last parse; ClearErrors does not empty this list.
        /// </summary>
        public List<string> parserErrors { get { return _parserErrors; } }

        private List<string> _errors;
        /// <summary>
        /// Starts with the same parse errors, gains runtime errors from Execute and decides whether
        /// Execute may run.
        /// </summary>
        public List<string> errors { get { return _errors; } }

        private SourceElement[] _sourceElements;
        public SourceElement[] sourceElements { get { return _sourceElements; } }

        /// <summary>
        /// Only the first virtualLength entries form the live stack; slots above it are
        /// environments kept for reuse by PushStack.
        /// </summary>
        private IdentifierEnvironment[] programStack;
        private int virtualLength;

        [ExposedMember]
        public bool isInGlobalEnvironment
        {
            // Slot 0 is the outer environment and slot 1 the script's own global, so a length of
            // two means no scope is pushed.
            get { return virtualLength == 2; }
        }

        [ExposedMember]
        public IdentifierEnvironment baseEnvironment
        {
            get { return programStack[0]; }
        }

        [ExposedMember]
        public IdentifierEnvironment globalEnvironment
        {
            get { return programStack[1]; }
        }

        [ExposedMember]
        public IdentifierEnvironment topOfStack
        {
            // The innermost live scope; PushStack sets it as the parent of the next scope.
            get { return programStack[virtualLength - 1]; }
        }

        public Script(string name, string contents)
        {
            Scanner scanner = new Scanner(contents);
            Parser parser = new Parser(scanner);
            // Must run before the Clear calls below, since it reads the scanner's and parser's
            // lists.
            RecordDebugInformation(scanner, parser);

            InitializeInstance(
                name,
                parser,
                GlobalEnvironment.Get().identifierEnvironment
                );
            // The instance has copied what it needs, so the temporary scanner and parser lists are
            // emptied.
            parser.Clear();
            scanner.Clear();
            parser = null;
            scanner = null;
        }

        public Script(string name, string contents, IdentifierEnvironment identifierEnvironment)
        {
            Scanner scanner = new Scanner(contents);
            Parser parser = new Parser(scanner);
            RecordDebugInformation(scanner, parser);

            InitializeInstance(
                name,
                parser,
                identifierEnvironment
                );
            parser.Clear();
            scanner.Clear();
            parser = null;
            scanner = null;
        }

        /// <summary>
        /// The starting line and column go to the Scanner so error positions match where this text
        /// sits in a larger document.
        /// </summary>
        public Script(string name, string contents, IdentifierEnvironment identifierEnvironment, int startingLine, int startingColumn)
        {
            Scanner scanner = new Scanner(contents, startingLine, startingColumn);
            Parser parser = new Parser(scanner);
            RecordDebugInformation(scanner, parser);

            InitializeInstance(
                name,
                parser,
                identifierEnvironment
                );
            parser.Clear();
            scanner.Clear();
            parser = null;
            scanner = null;
        }

        /// <summary>
        /// The parser comes from the caller: debugInfo gets no lexer section and the parser is not
        /// cleared.
        /// </summary>
        public Script(string name, Parser parser)
        {
            RecordDebugInformation(null, parser);
            InitializeInstance(
                name,
                parser,
                GlobalEnvironment.Get().identifierEnvironment
                );
        }

        public Script(string name, Parser parser, IdentifierEnvironment identifierEnvironment)
        {
            RecordDebugInformation(null, parser);
            InitializeInstance(
                name,
                parser,
                identifierEnvironment
                );
        }

        /// <summary>
        /// Builds debugInfo in three sections: lexer tokens, syntax tree and parse errors, skipping
        /// a section when its argument is null. The lexer section replaces debugInfo; the others
        /// append to it.
        /// </summary>
        private void RecordDebugInformation(Scanner scanner, Parser parser)
        {
            if (scanner != null)
            {
                debugInfo = "LEXER\n";
                foreach (InputElement e in scanner.elements)
                {
                    debugInfo += e.ToString() + ": " + e.content + "\n";
                }
            }
            if (parser != null)
            {
                debugInfo += "\n\nABSTRACT SYNTAX TREE\n";
                foreach (SourceElement e in parser.elements)
                {
                    debugInfo += e.Print(0) + "\n";
                }

                debugInfo += "\n\nERRORS\n";
                foreach (String s in parser.errors)
                {
                    debugInfo += s + "\n";
                }
            }
        }

        private void InitializeInstance(string name, Parser parser, IdentifierEnvironment identifierEnvironment)
        {
            this._name = name;

            // Copies the parsed elements into a new array, so clearing the parser afterwards does
            // not empty the script.
            this._sourceElements = ArrayUtil<SourceElement>.Create(0);
            ArrayUtil<SourceElement>.AddRange(ref this._sourceElements, parser.elements);

            this._parserErrors = new List<string>();
            this._parserErrors.AddRange(parser.errors);
            this._errors = new List<string>();
            this._errors.AddRange(parser.errors);

            // The script's globals live in this new environment, and the given one becomes its
            // parent.
            IdentifierEnvironment localIdentifierEnvironment = new IdentifierEnvironment(this._name + " (global)");
            localIdentifierEnvironment.parent = identifierEnvironment;

            // Two slots match virtualLength = 2, the value Execute restores after each run.
            this.programStack = ArrayUtil<IdentifierEnvironment>.Create(2);
            this.programStack[0] = identifierEnvironment;
            this.programStack[1] = localIdentifierEnvironment;
            this.virtualLength = 2;
        }

        /// <summary>
        /// Replaces the code and both error lists with those of the new source; environments, name
        /// and debugInfo stay as they were, so state from an earlier run remains.
        /// </summary>
        [ExposedFunction]
        public void ReParse(string contents)
        {
            Scanner scanner = new Scanner(contents);
            Parser parser = new Parser(scanner);
            this._sourceElements = ArrayUtil<SourceElement>.Create(0);
            ArrayUtil<SourceElement>.AddRange(ref this._sourceElements, parser.elements);

            this._parserErrors.Clear();
            this._parserErrors.AddRange(parser.errors);
            this._errors.Clear();
            this._errors.AddRange(parser.errors);
            parser.Clear();
            scanner.Clear();
            parser = null;
            scanner = null;
        }

        public void Clear()
        {
            this._sourceElements = ArrayUtil<SourceElement>.Create(0);
            this._parserErrors.Clear();
            this._errors.Clear();

            this.programStack = ArrayUtil<IdentifierEnvironment>.Create(0);
            this.virtualLength = 0;
        }

        [ExposedFunction]
        public void ClearErrors()
        {
            this._errors.Clear();
        }

        [ExposedFunction]
        public bool Execute()
        {
            object o = null;
            return Execute(out o);
        }

        public bool Execute(out object lastResult)
        {
            lastResult = null;
            P.Start("Execute");

            if ((!P.enabled) && (P.B.enabled))
            {
                P.B.Start("Execute");
            }

            // Don't crash the game just because of a script error.
            if (this._errors.Count > 0)
            {
                // When errors exist and ignoreErrors is set, they are dropped and execution goes
                // ahead.
                if (this.ignoreErrors)
                {
                    this.ClearErrors();
                }
                else
                {
                    // This message is added on every refused attempt, so retrying never empties
                    // the list; ClearErrors must be called first.
                    this._errors.Add("Cannot execute script until all errors are cleared (including this one!).");

                    if ((!P.enabled) && (P.B.enabled))
                    {
                        P.B.End();
                    }
                    P.End();
                    return false;
                }
            }

            try
            {
                // lastResult ends as the value of the final element, or of the last element that
                // finished before an exception.
                foreach (SourceElement e in this._sourceElements)
                {
                    lastResult = e.Evaluate(this, Reference.nullref);
                }
            }
            catch (YieldException) { }
            catch (EcmaException jsEx)
            {
                if (!verboseScriptExceptionDebugging)
                {
                    this._errors.Add(jsEx.Message);
                }
                else
                {
                    this._errors.Add(jsEx.ToString());
                }
            }
            catch (Exception unityException)
            {
                this._errors.Add(unityException.ToString());
            }

            // Restores the stack to its two base slots, dropping any scopes left pushed when
            // evaluation stopped early.
            this.virtualLength = 2;


            if ((!P.enabled) && (P.B.enabled))
            {
                P.B.End();
            }
            P.End();

            // False whenever an error remains, including one added during this run.
            return this._errors.Count == 0;
        }

        /// <summary>
        /// Example: with a two-slot array, the first push appends a new environment whose parent is
        /// slot 1; after PopStack that slot stays, and the next push reuses it, re-parents it and
        /// clears it.
        /// </summary>
        public void PushStack()
        {
            if (this.virtualLength >= this.programStack.Length)
            {
                IdentifierEnvironment i = new IdentifierEnvironment(this._name + "+");
                i.parent = this.topOfStack;
                ArrayUtil<IdentifierEnvironment>.Add(ref this.programStack, i);
            }
            else
            {
                this.programStack[this.virtualLength].parent = this.topOfStack;
                this.programStack[this.virtualLength].ClearEnviornment();
            }
            this.virtualLength++;
        }

        public void PopStack()
        {
            // Only the length shrinks; the environment stays in the array for reuse.
            this.virtualLength--;
        }
    }
}
