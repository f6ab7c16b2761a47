/*
 * Wraps child floating elements in an IMGUI scroll view whose scrollbar parts can each take a
 * document style. Parse reads the attributes and then the children. Update resolves the eight
 * scrollbar style ids to GUIStyles. Render opens the view, renders the children with the scroll
 * offset pushed to InterfaceManager, and closes it. onlyStart skips the EndScrollView call and
 * onlyEnd issues only that call, so a view begun by one element can be closed by another. With
 * both false one element does both, and with both true it draws nothing.
 */
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Explorer.Document.Data;

namespace Explorer.Document.Interface.Floating
{
	public class ScrollView : FloatingContainerElement
	{
		/// <summary>
		/// Kept across frames. Each frame BeginScrollView returns the position after user
		/// scrolling, and it is stored back here.
		/// </summary>
		[ExposedMember]
		public Vector2 scrollPosition = Vector2.zero;

		[ExposedMember]
		public bool onlyStart = false;

		[ExposedMember]
		public bool onlyEnd = false;

		/// <summary>
		/// Size of the scrollable content in view coordinates, 100 by 100 by default. Scrollbars
		/// are needed only when it is larger than the element's rect.
		/// </summary>
		[ExposedMember]
		public Rect viewRect = new Rect(0.0f, 0.0f, 100.0f, 100.0f);

		[ExposedMember]
		public bool alwaysShowHorizontal = false;

		[ExposedMember]
		public bool alwaysShowVertical = false;

		[ExposedMember]
		public string horizontalStyleId = string.Empty;
		/// <summary>
		/// Resolved from horizontalStyleId in Update. The other seven id and style pairs below
		/// follow the same pattern.
		/// </summary>
		private GUIStyle horizontalStyle;

		[ExposedMember]
		public string horizontalThumbStyleId = string.Empty;
		private GUIStyle horizontalThumbStyle;

		[ExposedMember]
		public string horizontalLeftStyleId = string.Empty;
		private GUIStyle horizontalLeftStyle;

		[ExposedMember]
		public string horizontalRightStyleId = string.Empty;
		private GUIStyle horizontalRightStyle;

		[ExposedMember]
		public string verticalStyleId = string.Empty;
		private GUIStyle verticalStyle;

		[ExposedMember]
		public string verticalThumbStyleId = string.Empty;
		private GUIStyle verticalThumbStyle;

		[ExposedMember]
		public string verticalUpStyleId = string.Empty;
		private GUIStyle verticalUpStyle;

		[ExposedMember]
		public string verticalDownStyleId = string.Empty;
		private GUIStyle verticalDownStyle;

		public ScrollView(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
		}

		public static ScrollView Parse(XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem);
			ScrollView scrollView = new ScrollView(id, parentDocument, parentElement);
			scrollView.Parse(rootElem);
			if (id != string.Empty) parentDocument.AddToDocument(scrollView);
			return scrollView;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				onlyStart = XmlParser.ParseBoolAttribute("onlyStart", rootElem, onlyStart);
				onlyEnd = XmlParser.ParseBoolAttribute("onlyEnd", rootElem, onlyEnd);
				scrollPosition = XmlParser.ParseVector2Attribute("scrollPosition", rootElem, scrollPosition);
				viewRect = XmlParser.ParseRectAttribute("viewRect", rootElem, viewRect);
				alwaysShowHorizontal = XmlParser.ParseBoolAttribute("alwaysShowHorizontal", rootElem, alwaysShowHorizontal);
				alwaysShowVertical = XmlParser.ParseBoolAttribute("alwaysShowVertical", rootElem, alwaysShowVertical);
				horizontalStyleId = XmlParser.ParseStringAttribute("horizontalStyle", rootElem, horizontalStyleId);
				horizontalThumbStyleId = XmlParser.ParseStringAttribute("horizontalThumbStyle", rootElem, horizontalThumbStyleId);
				horizontalLeftStyleId = XmlParser.ParseStringAttribute("horizontalLeftStyle", rootElem, horizontalLeftStyleId);
				horizontalRightStyleId = XmlParser.ParseStringAttribute("horizontalRightStyle", rootElem, horizontalRightStyleId);
				verticalStyleId = XmlParser.ParseStringAttribute("verticalStyle", rootElem, verticalStyleId);
				verticalThumbStyleId = XmlParser.ParseStringAttribute("verticalThumbStyle", rootElem, verticalThumbStyleId);
				verticalUpStyleId = XmlParser.ParseStringAttribute("verticalUpStyle", rootElem, verticalUpStyleId);
				verticalDownStyleId = XmlParser.ParseStringAttribute("verticalDownStyle", rootElem, verticalDownStyleId);

				// The two-argument container Parse parses the children with
				// Parser.ParseFloatingElement first, then the rect and base attributes.
				Parse(rootElem, Parser.ParseFloatingElement);
			}
		}
		public override void Update()
		{
			base.Update();
			if (_isEnabled)
			{
				// Re-run on every enabled frame. Each field is written through ref and stays null
				// until its id resolves, and a null field selects the plain branch in Render.
				Helper.GetStyleIfNonNull(ref horizontalStyle, _parentDocument, horizontalStyleId);
				Helper.GetStyleIfNonNull(ref horizontalThumbStyle, _parentDocument, horizontalThumbStyleId);
				Helper.GetStyleIfNonNull(ref horizontalLeftStyle, _parentDocument, horizontalLeftStyleId);
				Helper.GetStyleIfNonNull(ref horizontalRightStyle, _parentDocument, horizontalRightStyleId);
				Helper.GetStyleIfNonNull(ref verticalStyle, _parentDocument, verticalStyleId);
				Helper.GetStyleIfNonNull(ref verticalThumbStyle, _parentDocument, verticalThumbStyleId);
				Helper.GetStyleIfNonNull(ref verticalUpStyle, _parentDocument, verticalUpStyleId);
				Helper.GetStyleIfNonNull(ref verticalDownStyle, _parentDocument, verticalDownStyleId);
			}
		} // END Update
		//Method to draw GUI
		public override void Render()
		{
			if (_isEnabled)
			{
				if (!onlyEnd)
				{
					SetColor();
					// The custom skin is used only when all eight scrollbar styles have resolved.
					// If any one is missing, the whole view uses the active skin.
					if (horizontalStyle == null || horizontalThumbStyle == null
						|| horizontalLeftStyle == null || horizontalRightStyle == null
						|| verticalStyle == null || verticalThumbStyle == null
						|| verticalUpStyle == null || verticalDownStyle == null)
					{
						scrollPosition = GUI.BeginScrollView(_rectComponent.rect, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical);
					}
					else
					{
						// Style.tempSkin is shared. It is filled and made GUI.skin only for the
						// BeginScrollView call, and GUI.skin is reset to the default right after,
						// so the children draw with the default skin.
						Style.tempSkin.horizontalScrollbar = horizontalStyle;
						Style.tempSkin.horizontalScrollbarThumb = horizontalThumbStyle;
						Style.tempSkin.horizontalScrollbarLeftButton = horizontalLeftStyle;
						Style.tempSkin.horizontalScrollbarRightButton = horizontalRightStyle;
						Style.tempSkin.verticalScrollbar = verticalStyle;
						Style.tempSkin.verticalScrollbarThumb = verticalThumbStyle;
						Style.tempSkin.verticalScrollbarUpButton = verticalUpStyle;
						Style.tempSkin.verticalScrollbarDownButton = verticalDownStyle;
						// The element's own style becomes the scroll view's background.
						Style.tempSkin.scrollView = style;
  
						GUI.skin = Style.tempSkin;
						scrollPosition = GUI.BeginScrollView(_rectComponent.rect, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical);
						GUI.skin = null;
					}
					// Push current offset to InterfaceManager:
					InterfaceManager.Get().PushOffset(-scrollPosition);
					// The container base renders the children inside the open scroll view.
					base.Render();

					// Pop offset:
					InterfaceManager.Get().PopOffset();
				}
				if (!onlyStart)
				{
					// Each BeginScrollView must be matched by an EndScrollView in the same GUI
					// pass, whether from this element or another.
					GUI.EndScrollView();
				}
			} // END if enabled

		} // END Render

		protected override void Dispose(bool disposing)
		{
			// The style references are dropped on both dispose paths; disposing adds nothing
			// further here.
			if (!disposed)
			{
				horizontalLeftStyle = null;
				horizontalRightStyle = null;
				horizontalStyle = null;
				horizontalThumbStyle = null;
				verticalDownStyle = null;
				verticalUpStyle = null;
				verticalStyle = null;
				verticalThumbStyle = null;

				if (disposing)
				{
				}
			}
			base.Dispose(disposing);
		}
	}
}
