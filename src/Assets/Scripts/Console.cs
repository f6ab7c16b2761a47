/*
 * Provides an in-game script console. Text typed into a GUILayout field, or sent through Remote,
 * is parsed and run by a single EcmaScript Script bound to the explorer's identifier environment,
 * and the command, errors and results go into a scrollback capped at 50 lines. Every write goes
 * through _Write, which also logs to Unity or standard output and forwards the line through
 * NetworkManager's Rcon. Other threads use Write_R, which only queues text under a lock;
 * UpdateWrites drains that queue at the start of Render and before each direct write. Input
 * history is a list whose final entry is the fresh line opened after each submit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EcmaScript;
using Explorer;

namespace Explorer{
[Serializable]
	public class Console {

		public Console()
		{
		}
		
		static Console instance = null;
		public static Console Get()
		{
			// Styles, script and history are built only here, on the first Get; a Console made
			// with the public constructor has none of them.
			if(instance == null){
				instance = new Console();
				
				instance.topStyle = new GUIStyle();
				instance.topStyle.font = Resources.Load("Fonts/Courier New Bold 12") as Font;
				instance.topStyle.normal.textColor = Color.white*0.8f;
				instance.topStyle.normal.background = Resources.Load("Common/Textures/textfield") as Texture2D;
				instance.topStyle.wordWrap = true;

				instance.textStyle = new GUIStyle();
				instance.textStyle.font = Resources.Load("Fonts/Courier New Bold 12") as Font;
				instance.textStyle.normal.textColor = Color.white*0.8f;
				instance.textStyle.wordWrap = true;

				instance.bottomStyle = new GUIStyle();
				instance.bottomStyle.font = Resources.Load("Fonts/Courier New Bold 12") as Font;
				instance.bottomStyle.normal.textColor = instance.bottomStyle.active.textColor = instance.bottomStyle.hover.textColor = new Color(0.7f, 0.2f, 0.4f);
				instance.bottomStyle.normal.background = Resources.Load("Common/Textures/textfield") as Texture2D;
				instance.bottomStyle.hover.background = Resources.Load("Common/Textures/textfield hover") as Texture2D;
				instance.bottomStyle.active.background = Resources.Load("Common/Textures/textfield on") as Texture2D;
				
				RectOffset border = new RectOffset();
				border.left = border.right = border.top = border.bottom = 4;
				instance.bottomStyle.border = border;
				instance.topStyle.border = border;
				
				RectOffset padding = new RectOffset();
				padding.left = padding.right = padding.top = padding.bottom = 3;
				instance.bottomStyle.padding = padding;
				instance.topStyle.padding = padding;

				RectOffset margin = new RectOffset();
				margin.left = 0;
				margin.right = 2;
				margin.top = margin.bottom = 3;
				instance.bottomStyle.margin = margin;

				// The script starts with empty source; every command replaces it through ReParse.
				instance.script = new Script("console", string.Empty, ExplorerEnvironment.Get().identifierEnvironment);
				instance.script.ClearErrors();

				instance.inputSequence = new List<string>();
				// History starts with a single empty entry, the line being edited.
				instance.inputSequence.Add(string.Empty);
				instance.texts.Add("Welcome to the Eyes on the Solar System terminal!\n");
			}
			return instance;
		}
		
		/*
		 * Static Functions*******************************
		 */
		public static void Log(object message, bool traceback = false) {
			// traceback=true goes to Unity's Debug.Log, which records a stack trace; false goes to
			// standard output. Write passes its error flag here.
			if ( traceback )
				Debug.Log(message);
			else
				System.Console.WriteLine(message);
		}
		
		/*
		 * Members***************************************
		 */
		private EcmaScript.Script script;
		
		//These are for the UI Console
		public bool isVisible = false;
		GUIStyle topStyle;
		GUIStyle textStyle;
		GUIStyle bottomStyle;

		List<string> texts = new List<string>();
		int maxScrollbackLines = 50;
		Vector2 scrollPosition = Vector2.zero;

		int currentInputIndex;		
		List<string> inputSequence;
		
		
		/*
		 * Functions*************************************
		 */

		public void Render() {
			
			UpdateWrites();

			// a line that yielded goes on once a frame
			if (Event.current.type == EventType.Repaint && EcmaScript.Grammar.Statement.IsResuming(script) && !script.Execute()) {
				Write("Runtime Errors:");
				foreach (string item in script.errors) {
					Write(item);
				}
			}
			
			if (isVisible) {
				
				GUILayout.BeginArea(new Rect(100, 100, 800, 400));
				
				GUILayout.BeginVertical(topStyle);
				
				scrollPosition = GUILayout.BeginScrollView(scrollPosition, false, true);
				for ( int counter = 0; counter < texts.Count; counter++ ) {
					GUILayout.TextArea(texts[counter], textStyle, GUILayout.MaxHeight(6000));
				}
				GUILayout.EndScrollView();

				// The edited text is written back into the selected history entry, so editing a
				// recalled command changes that entry.
				inputSequence[currentInputIndex] = GUILayout.TextField(inputSequence[currentInputIndex], bottomStyle);

				GUILayout.EndVertical();
				
				GUILayout.EndArea();
			}
		}

		public void Remote(string command) {
			// Adds a semicolon unless the text already ends in ';' or '}', e.g. "x = 1" becomes "x
			// = 1;".
			if (!command.EndsWith(";") && !command.EndsWith("}"))
				command += ";";

			script.ReParse(command);

			Write("< " + command);

			// Parse errors stop before execution. Either kind of error is printed, and no result
			// value is shown on this path.
			if (script.errors.Count > 0) {
				Write("Parse Errors:");
				foreach (string item in script.errors) {
					Write(item);
				}

				// Exit
				return;
			}

			if (!script.Execute()) {
				Write("Runtime Errors:");
				foreach (string item in script.errors) {
					Write(item);
				}

				// Exit
				return;
			}
		}

		public void SubmitInput() {
			string inputText = inputSequence[currentInputIndex];
			if (!inputText.EndsWith(";") && !inputText.EndsWith("}"))
				inputText += ";";

			script.ReParse(inputText);

			Write("> " + inputText);
			
			if (script.errors.Count > 0) {
				Write("Parse Errors:");
				foreach (string item in script.errors) {
					Write(item);
				}
			}
			else {
				object result;
				if (!script.Execute(out result)) {
					Write("Runtime Errors:");
					foreach (string item in script.errors) {
						Write(item);
					}
				}
				else {
					// A Reference result is dereferenced to its value before printing; the check
					// compares exact types, so a subclass of Reference is printed as it is.
					if (result != null && result.GetType() == typeof(Reference)) {
						Reference gen = (Reference)result;
						result = EcmaScript.ExecutionHelper.GetValue(gen, CharacterPosition.invalid);
					}
					
					if (result == null) {
						Write("null");
					}
					else {
						Write(result.GetType());
						Write(result.ToString());
					}
				}
			}
			// Submitting a recalled entry copies it into the last slot, then a new empty slot is
			// added and selected. Example: history [a, b, ""] at index 0 becomes [a, b, a, ""] at
			// index 3.
			if(currentInputIndex != inputSequence.Count - 1)
				inputSequence[inputSequence.Count - 1] = inputSequence[currentInputIndex];
			inputSequence.Add(string.Empty);
			currentInputIndex = inputSequence.Count - 1;
		}

		public void AutoComplete() {
			string inputText = inputSequence[currentInputIndex];

			// Splits at the last dot: "camera.po" gives the expression "camera" and the prefix
			// "po". With no dot, the whole text is the expression and the prefix is empty.
			int lastDot = inputText.LastIndexOf('.');
			
			string[] texts = new string[]{ inputText, string.Empty};

			if (lastDot > -1) {
				texts = new string[]{
					inputText.Substring(0, lastDot), 
					inputText.Substring(lastDot + 1)
				};
			}
			inputText = texts[0];
			Write(inputText + ".");

			if (!inputText.EndsWith(";") && !inputText.EndsWith("}"))
				inputText += ";";
			
			script.ReParse(inputText);
			
			if (script.errors.Count == 0) {
				object result;
				if (script.Execute(out result)) {
					if (result != null && result.GetType() == typeof(Reference)) {
						Reference gen = (Reference)result;
						result = EcmaScript.ExecutionHelper.GetValue(gen, CharacterPosition.invalid);
					}
					
					if (result == null) {
						Write("Null object!");
					}
					else {
						// Members come from the value itself if it is an identifier environment;
						// otherwise from the type library's definition for its runtime type.
						EcmaScript.IdentifierEnvironment identEnv = result as EcmaScript.IdentifierEnvironment ?? EcmaScript.TypeLibrary.Get().GetTypeDefinition(result.GetType());

						if (identEnv == null) {
							Write("No definition identifier environment found!");
						}
						else {

							int amount = 0;
							string oneMatch = texts[1];
							foreach (string identifier in identEnv.GetAllIdentifierNamesOnly()) {
								// An empty prefix matches and lists every identifier.
								if (identifier.StartsWith(texts[1]) || texts[1] == String.Empty) {
									Write("  " + identifier);
									++amount;
									oneMatch = identifier;
								}
							}

							// Only a unique match is written into the input line; e.g. if
							// "position" is the only match for "po", the line becomes
							// "camera.position".
							if (amount == 1) {
								inputSequence[currentInputIndex] = texts[0] + "." + oneMatch;
							}
						}
					}
				}
			}
		}

		public void Write(object a, bool IsError = false) {
			if (a != null)
				_Write(a.ToString(), IsError);
			else
				_Write("NULL", true);
		}

		public void _Write(string message, bool isError = false) {

			// lockHeld skips draining when this write comes from UpdateWrites itself. Otherwise
			// the re-entrant lock would let it clear the queue while the outer loop is still
			// enumerating it.
			if(!lockHeld)
				UpdateWrites();
			Log(message, isError);

			texts.Add(message);

			// The scroll offset grows by the message's height at 500 px width so the view follows
			// new output. Once there are more than 50 lines, the oldest is dropped and its height
			// subtracted.
			scrollPosition = new Vector2(0, scrollPosition.y+textStyle.CalcHeight(new GUIContent(message), 500));
			if ( texts.Count > maxScrollbackLines ) {
				scrollPosition = new Vector2(0,scrollPosition.y-textStyle.CalcHeight(new GUIContent(texts[0]),500));
				texts.RemoveAt(0);
			}

			NetworkManager.Get().Rcon(message);
		}
		
		public void Write_R(string message)
		{	lock(writeLock)
			{
				multiTreadedWrites.Add(message);
			}
		}
		
		private bool lockHeld = false;
		private object writeLock = new object();
		private List<string> multiTreadedWrites = new List<string>();
		
		private void UpdateWrites()
		{
			lock(writeLock)
			{
				lockHeld = true;
				foreach(string message in multiTreadedWrites)
				{
					Write(message);
				}
				multiTreadedWrites.Clear();
				lockHeld = false;
			}
		}
		
		public void ToggleVisibility() {
			isVisible = !isVisible;
		}
		public void PreviousInCommandHistory(){
			// The index stays within 0..Count-1; stepping past either end does nothing.
			if(currentInputIndex > 0)
				currentInputIndex -- ;
		}
		public void NextInCommandHistory(){
			if(currentInputIndex < inputSequence.Count - 1)
				currentInputIndex ++;
		}
	}
}
