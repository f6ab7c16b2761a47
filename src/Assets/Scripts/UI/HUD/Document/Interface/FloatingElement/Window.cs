/*
 * Top-level IMGUI window whose parent is always the screen element. Render calls GUI.Window with a
 * callback that draws the children and, when draggable, makes the whole window a drag handle. It
 * stores the rect GUI.Window returns as the element's rect and runs onDrag when that rect differs
 * from the previous one.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Interface.Floating
{
	public class Window : FloatingContentContainerElement, IUsesGuiLayout
	{
		public bool isDraggable = true;

		[ExposedMember]
		public string onDragScriptId = string.Empty;

		public Window(string id, Document parentDocument) : base(id, parentDocument, ScreenElement.Get())
		{
		}

		public static Window Parse(XmlElement rootElem, Document parentDocument)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			Window window = new Window(id, parentDocument);
			window.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(window);
			return window;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				isDraggable = XmlParser.ParseBoolAttribute("isDraggable", rootElem, isDraggable);
				onDragScriptId = Parser.ParseEvent("onDrag", rootElem, parentDocument, onDragScriptId);

				Parse(rootElem, Parser.ParseFloatingElement);
			}
		}
		//Method to draw GUI
		public override void Render()
		{
			if (_isEnabled)
			{
				SetColor();
				Rect newRect;
				if (style == null)
				{
					// GetHashCode serves as the window id, which IMGUI uses to tell windows apart
					// from frame to frame.
					newRect = GUI.Window(GetHashCode(), _rectComponent.rect, RenderWindow, _contentComponent.content);
				}
				else
				{
					newRect = GUI.Window(GetHashCode(), _rectComponent.rect, RenderWindow, _contentComponent.content, style);
				}

				// While the rect is transitioning, the returned rect is discarded and onDrag is
				// not run.
				if (isDraggable && !_rectComponent.isTransitioning)
				{
					if (_rectComponent.rect != newRect)
					{
						Helper.ExecuteScriptWithVariable(onDragScriptId, _parentDocument, "element", this);
					}
					_rectComponent.rect = newRect;
				}

			} // END if enabled
		} // END Render
		/// <summary>
		/// Runs inside GUI.Window, so base.Render draws the children in window-local coordinates.
		/// </summary>
		private void RenderWindow(int windowId)
		{
			base.Render();
			if (isDraggable && !_rectComponent.isTransitioning)
			{
				// Called with no rect, GUI.DragWindow makes the whole window a drag area. It comes
				// after the children are drawn.
				GUI.DragWindow();
			}
		}
	}
}
