/*
 * Wraps a Timer so a document can drive it and run a script when it finishes: both constructors
 * hook OnFinishScriptCall as the timer's finish callback, and Update advances the timer once per
 * call. WriteToXmlAsDocumentTimer writes a timer back out as a documentTimer element with its id,
 * starting time and ending time.
 */
using System.IO;
using Common.Xml;
using Common.Time;

namespace Explorer.Document.Content
{
	/// <summary>
	/// Object that contains a <see cref="Common.Time.Timer"/>
	/// </summary>
	[System.Serializable]
	public class DocumentTimer : Content
	{
		Timer _timer;

		[EcmaScript.ExposedMember]
		public Timer timer
		{
			get { return _timer; }
		}

		[EcmaScript.ExposedMember]
		public string onFinishScriptId = string.Empty;

		public DocumentTimer(string id, Document parentDocument) : base(id, parentDocument)
		{
			_timer = new Timer();
			_timer.onTimerFinish = OnFinishScriptCall;
		}
		
		public DocumentTimer(string id, Document parentDocument, Timer timer) : base(id, parentDocument)
		{
			_timer = timer;
			// Assignment replaces any finish callback the passed timer already had.
			_timer.onTimerFinish = OnFinishScriptCall;
		}

		public static DocumentTimer Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			Timer timer = Timer.Parse(rootElem);

			// Both an id and a timer parsed from the same element are required; otherwise no
			// object is created.
			if (id != string.Empty && timer != null)
			{
				DocumentTimer documentTimer = new DocumentTimer(id, document, timer);
				documentTimer.onFinishScriptId = Parser.ParseEvent("onFinish", rootElem, document, documentTimer.onFinishScriptId);
				return documentTimer;
			}

			return null;
		}

		public static void WriteToXmlAsDocumentTimer(StringWriter writer, int depth, Timer timer, string id)
		{
			// One tab per depth level, so depth 2 indents the element by two tabs.
			string tabs = string.Empty.PadLeft(depth, '\t');
			writer.Write(tabs);
			writer.Write("<documentTimer");
			writer.Write(" id=\"" + id + "\"");
			// Times are written in their default string form.
			writer.Write(" startingTime=\"" + timer.startingTime + "\"");
			writer.Write(" endingTime=\"" + timer.endingTime + "\"");
			writer.Write("/>");
			writer.WriteLine();
		}

		public override void Update()
		{
			_timer.TrappedUpdate();
		}

		public void OnFinishScriptCall()
		{
			// An empty id means there is no script to run on finish.
			if (onFinishScriptId != string.Empty)
			{
				Helper.ExecuteScript(onFinishScriptId, parentDocument, null);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				_timer = null;
			}
			
			base.Dispose(disposing);
		}
	}
}
