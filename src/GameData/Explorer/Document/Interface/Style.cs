/*
 * Wraps a Unity GUIStyle and exposes its per-state text colours, spacing offsets, image position,
 * wrapping, clipping and fixed size to scripts. Parse builds one from an XML element, lets each
 * optional child element override the defaults, then registers the result with the document.
 * Background images are kept only as ids, and the two alignment fields are plain integers. Update
 * turns the ids into textures through the parent document and the integers into a TextAnchor, so
 * changes to those fields show only after Update runs. CalculateHeight and CalculateSize measure
 * an element's content with the wrapped style.
 */
namespace Explorer.Document.Interface {
	[System.Serializable]
	public class Style : Component {
		/// <summary>
		/// Every property reads or writes this object directly. Dispose sets it to null, so the
		/// members are usable only before disposal.
		/// </summary>
		private UnityEngine.GUIStyle style;
		
		public Style(string id, Document parentDocument, string fontName) : base(id, parentDocument) {
			this.style = new UnityEngine.GUIStyle();
			style.name = id;
			
			// The font is loaded from Resources under "Fonts/" plus the given name; for example,
			// Parse with name "Futura" and size "14" looks up "Fonts/Futura 14". If no Font asset
			// is found, the style keeps Unity's default font.
			UnityEngine.Font font = UnityEngine.Resources.Load("Fonts/"+fontName) as UnityEngine.Font;
			if(font != null) {
				style.font = font;	
			}
		}
		
		/// <summary>
		/// Lazily created shared instance. It has a null parent document, so its Update does
		/// nothing.
		/// </summary>
		private static Style _none = null;
		[EcmaScript.ExposedMember]
		public static Style none {
			get {
				if(_none == null) {
					_none = new Style("none", null, "Futura 12");
					// This replaces the GUIStyle the constructor built, so the font loaded there
					// is discarded and the instance uses Unity's empty style.
					_none.style = UnityEngine.GUIStyle.none;
				}
				return _none;
			}	
		}
		
		/// <summary>
		/// Returns the wrapped object itself, so changes made through it change this Style.
		/// </summary>
		public UnityEngine.GUIStyle guiStyle {
			get {
				return style;	
			}
		}
		
		/// <summary>
		/// The eight colour properties from here on each map to one GUIStyleState; the "On" ones
		/// map to the states Unity uses while a toggle-like control is on.
		/// </summary>
		[EcmaScript.ExposedMember]
		public UnityEngine.Color normalTextColor {
			get {
				return style.normal.textColor;	
			}	

			set {
				style.normal.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]		
		public UnityEngine.Color hoverTextColor {
			get {
				return style.hover.textColor;	
			}	

			set {
				style.hover.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]
		public UnityEngine.Color activeTextColor {
			get {
				return style.active.textColor;	
			}	

			set {
				style.active.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]
		public UnityEngine.Color focusedTextColor {
			get {
				return style.focused.textColor;	
			}	

			set {
				style.focused.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]
		public UnityEngine.Color normalOnTextColor {
			get {
				return style.onNormal.textColor;	
			}	

			set {
				style.onNormal.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]		
		public UnityEngine.Color hoverOnTextColor {
			get {
				return style.onHover.textColor;	
			}	

			set {
				style.onHover.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]
		public UnityEngine.Color activeOnTextColor {
			get {
				return style.onActive.textColor;	
			}	

			set {
				style.onActive.textColor = value;	
			}
		}

		[EcmaScript.ExposedMember]
		public UnityEngine.Color focusedOnTextColor {
			get {
				return style.onFocused.textColor;	
			}	

			set {
				style.onFocused.textColor = value;	
			}
		}
		
		/// <summary>
		/// These state accessors are not exposed to scripts. GUIStyleState is a reference type, so
		/// Parse and Update edit the wrapped style in place through the returned objects.
		/// </summary>
		public UnityEngine.GUIStyleState normal {
			get {
				return style.normal;	
			}	

			set {
				style.normal = value;
			}
		}
		
		public UnityEngine.GUIStyleState hover {
			get {
				return style.hover;	
			}	

			set {
				style.hover = value;
			}
		}		

		public UnityEngine.GUIStyleState active {
			get {
				return style.active;	
			}	

			set {
				style.active = value;
			}
		}		

		public UnityEngine.GUIStyleState focused {
			get {
				return style.focused;	
			}	

			set {
				style.focused = value;
			}
		}		

		public UnityEngine.GUIStyleState normalOn {
			get {
				return style.onNormal;	
			}	

			set {
				style.onNormal = value;
			}
		}
		
		public UnityEngine.GUIStyleState hoverOn {
			get {
				return style.onHover;	
			}	

			set {
				style.onHover = value;
			}
		}		

		public UnityEngine.GUIStyleState activeOn {
			get {
				return style.onActive;	
			}	

			set {
				style.onActive = value;
			}
		}		

		public UnityEngine.GUIStyleState focusedOn {
			get {
				return style.onFocused;	
			}	

			set {
				style.onFocused = value;
			}
		}		
		
		
		/// <summary>
		/// Maps to GUIStyle.border, the edge of the background image that is kept unscaled when the
		/// image is stretched.
		/// </summary>
		[EcmaScript.ExposedMember]
		public UnityEngine.RectOffset backgroundBorders {
			get {
				return style.border;	
			}	

			set {
				style.border = value;	
			}
		}
		
		[EcmaScript.ExposedMember]
		public UnityEngine.RectOffset backgroundOverflow {
			get {
				return style.overflow;	
			}	
			
			set {
				style.overflow = value;	
			}
		}
		
		/// <summary>
		/// External padding is the GUIStyle margin, the space outside the control; internal padding
		/// below is the padding between the control's edge and its content.
		/// </summary>
		[EcmaScript.ExposedMember]
		public UnityEngine.RectOffset externalPadding {
			get {
				return style.margin;	
			}	

			set {
				style.margin = value;	
			}
		}
		
		[EcmaScript.ExposedMember]
		public UnityEngine.RectOffset internalPadding {
			get {
				return style.padding;	
			}	

			set {
				style.padding = value;	
			}
		}
		
		[EcmaScript.ExposedMember]
		public UnityEngine.ImagePosition imagePosition {
			get {
				return style.imagePosition;	
			}	

			set {
				style.imagePosition = value;	
			}
		}

		/// <summary>
		/// These ids have no effect until Update looks each one up with GetImageById. An id with no
		/// matching image clears that state's background.
		/// </summary>
		[EcmaScript.ExposedMember]		
		public string normalBackgroundImageId = string.Empty;
		
		[EcmaScript.ExposedMember]
		public string hoverBackgroundImageId = string.Empty;

		[EcmaScript.ExposedMember]
		public string activeBackgroundImageId = string.Empty;

		[EcmaScript.ExposedMember]
		public string focusedBackgroundImageId = string.Empty;
		
		[EcmaScript.ExposedMember]
		public string normalOnBackgroundImageId = string.Empty;
		
		[EcmaScript.ExposedMember]
		public string hoverOnBackgroundImageId = string.Empty;

		[EcmaScript.ExposedMember]
		public string activeOnBackgroundImageId = string.Empty;

		[EcmaScript.ExposedMember]
		public string focusedOnBackgroundImageId = string.Empty;

		/// <summary>
		/// Expected values are -1, 0 or +1. For horizontal these mean left, centre and right; for
		/// vertical, -1 means upper and +1 means lower. Both default to 0, which Update turns into
		/// MiddleCenter.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int horizontalTextAlignment;

		[EcmaScript.ExposedMember]
		public int verticalTextAlignment;		
		
		[EcmaScript.ExposedMember]
		public bool wordWrap {
			get {
				return style.wordWrap;
			}	

			set {
				style.wordWrap = value;	
			}
		}
		
		/// <summary>
		/// True stores TextClipping.Clip and false stores Overflow. The getter reports true only
		/// for Clip.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool clipping {
			get {
				return (style.clipping == UnityEngine.TextClipping.Clip);
			}	

			set {
				style.clipping = (value) ? (UnityEngine.TextClipping.Clip) : (UnityEngine.TextClipping.Overflow);	
			}
		}
		
		/// <summary>
		/// Maps to GUIStyle.fixedWidth, where 0 means the width is not fixed. forcedHeight works
		/// the same way for height.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float forcedWidth {
			get {
				return style.fixedWidth;	
			}	

			set {
				style.fixedWidth = value;	
			}
		}
		
		[EcmaScript.ExposedMember]
		public float forcedHeight {
			get {
				return style.fixedHeight;	
			}	

			set {
				style.fixedHeight = value;	
			}
		}	

		[EcmaScript.ExposedMember]
		public bool doStretchHorizontally {
			get {
				return style.stretchWidth;	
			}	

			set {
				style.stretchWidth = value;	
			}
		}
		
		[EcmaScript.ExposedMember]
		public bool doStretchVertically {
			get {
				return style.stretchHeight;	
			}	

			set {
				style.stretchHeight = value;	
			}
		}
		
		/// <summary>
		/// Parse the specified rootElem and document.
		/// </summary>
		/// <param name='rootElem'>
		/// Root elem.
		/// </param>
		/// <param name='document'>
		/// Document.
		/// </param>
		public static Style Parse(Common.Xml.XmlElement rootElem, Document document) {
			// Id
			string id = Common.Xml.XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			
			// Parse default font
			string defaultFont = "Futura 12";
			// Only the first font element is read. Its name and size attributes are joined with a
			// space, and a missing element keeps "Futura 12".
			if(rootElem.HasElem("font")) {
				Common.Xml.XmlElement fontElem = rootElem.GetFirstElem("font");
				string fontName = Common.Xml.XmlParser.ParseStringAttribute("name", fontElem, "Futura");
				string fontSize = Common.Xml.XmlParser.ParseStringAttribute("size", fontElem, "12");
				
				defaultFont = fontName +" "+fontSize;
			}
			
			// Create style
			Style style = new Style(id, document, defaultFont);
			
			// NORMAL
			if(rootElem.HasElem("normal")) {
				// Each state block reads the first matching child. The current value is passed as
				// the default, so a missing attribute leaves the field unchanged.
				style.normalBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("normal"), style.normalBackgroundImageId);
				style.normal.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("normal"), style.normal.textColor);
			}

			// HOVER
			if(rootElem.HasElem("hover")) {
				style.hoverBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("hover"), style.hoverBackgroundImageId);
				style.hover.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("hover"), style.hover.textColor);
			}
			
			// ACTIVE
			if(rootElem.HasElem("active")) {
				style.activeBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("active"), style.activeBackgroundImageId);
				style.active.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("active"), style.active.textColor);
			}

			// FOCUSED
			if(rootElem.HasElem("focused")) {
				style.focusedBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("focused"), style.focusedBackgroundImageId);
				style.focused.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("focused"), style.focused.textColor);
			}
			
			// NORMALON
			if(rootElem.HasElem("normalOn")) {
				style.normalOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("normalOn"), style.normalOnBackgroundImageId);
				style.normalOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("normalOn"), style.normalOn.textColor);
			}

			// HOVERON
			if(rootElem.HasElem("hoverOn")) {
				style.hoverOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("hoverOn"), style.hoverOnBackgroundImageId);
				style.hoverOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("hoverOn"), style.hoverOn.textColor);
			}
			
			// ACTIVEON
			if(rootElem.HasElem("activeOn")) {
				style.activeOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("activeOn"), style.activeOnBackgroundImageId);
				style.activeOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("activeOn"), style.activeOn.textColor);
			}

			// FOCUSEDON
			if(rootElem.HasElem("focusedOn")) {
				style.focusedOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("focusedOn"), style.focusedOnBackgroundImageId);
				style.focusedOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("focusedOn"), style.focusedOn.textColor);
			}
			
			// BACKGROUND BORDERS
			if(rootElem.HasElem("backgroundBorders")) {
				// The parsed RectOffset replaces the whole offset, not single sides.
				style.backgroundBorders = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("backgroundBorders"));
			}

			// BACKGROUND OVERFLOW
			if(rootElem.HasElem("backgroundOverflow")) {
				style.backgroundOverflow = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("backgroundOverflow"));
			}
			
			// EXTERNAL PADDING
			if(rootElem.HasElem("externalPadding")) {
				style.externalPadding = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("externalPadding"));
			}

			// INTERNAL PADDING
			if(rootElem.HasElem("internalPadding")) {
				style.internalPadding = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("internalPadding"));
			}
			
			// IMAGE POSITION
			if(rootElem.HasElem("imagePosition")) {
				Common.Xml.XmlElement imagePositionElem = rootElem.GetFirstElem("imagePosition");
				
				// The comparison ignores case and surrounding spaces. An unrecognised value leaves
				// the image position as it was.
				string imagePositionString = imagePositionElem.GetAttr("type").Trim().ToLower();
				
				if(imagePositionString == "imageleft") {
					style.imagePosition = UnityEngine.ImagePosition.ImageLeft;	
				}
				else if(imagePositionString == "imageabove") {
					style.imagePosition = UnityEngine.ImagePosition.ImageAbove;	
				}
				else if(imagePositionString == "imageonly") {
					style.imagePosition = UnityEngine.ImagePosition.ImageOnly;	
				}
				else if(imagePositionString == "textonly") {
					style.imagePosition = UnityEngine.ImagePosition.TextOnly;	
				}
			}

			// TEXT ALIGNMENT
			if(rootElem.HasElem("textAlignment")) {
				Common.Xml.XmlElement textAlignmentElem = rootElem.GetFirstElem("textAlignment");
				
				// Horizontal
				if(textAlignmentElem.HasAttr("horizontal")) {
					string horizontalString = textAlignmentElem.GetAttr("horizontal").Trim();
					
					// Words match regardless of case, but numbers must match exactly; for example
					// "+0" matches nothing and leaves the field unchanged.
					if(horizontalString.ToLower() == "left" || horizontalString == "-1") {
						style.horizontalTextAlignment = -1;	
					}
					else if(horizontalString.ToLower() == "center" || horizontalString == "0") {
						style.horizontalTextAlignment = 0;	
					}
					else if(horizontalString.ToLower() == "right" || horizontalString == "1" || horizontalString == "+1") {
						style.horizontalTextAlignment = +1;	
					}
				}
				
				// Vertical
				if(textAlignmentElem.HasAttr("vertical")) {
					string verticalString = textAlignmentElem.GetAttr("vertical").Trim();
					
					// In the markup, positive numbers mean up. The stored value is the opposite
					// sign, because ConvertTextAlignment reads negative as upper. For example,
					// vertical="1" with horizontal="right" stores (+1, -1), which Update turns
					// into UpperRight.
					if(verticalString.ToLower() == "lower" || verticalString.ToLower() == "bottom" || verticalString == "-1") {
						style.verticalTextAlignment = +1;	
					}
					else if(verticalString.ToLower() == "middle" || verticalString.ToLower() == "center" || verticalString == "0") {
						style.verticalTextAlignment = 0;	
					}
					else if(verticalString.ToLower() == "upper"  || verticalString.ToLower() == "top" || verticalString == "1" || verticalString == "+1") {
						style.verticalTextAlignment = -1;	
					}
				}
			}
			
			// WORD WRAP
			if(rootElem.HasElem("wordWrap")) {
				// Reads the "enabled" attribute and keeps the current value as the default.
				style.wordWrap = Common.Xml.XmlParser.ParseBoolAttribute("enabled", rootElem.GetFirstElem("wordWrap"), style.wordWrap);
			}

			// CLIPPING
			if(rootElem.HasElem("clipping")) {
				style.clipping = Common.Xml.XmlParser.ParseBoolAttribute("enabled", rootElem.GetFirstElem("clipping"), style.clipping);
			}
			
			// FORCED WIDTH
			if(rootElem.HasElem("forcedWidth")) {
				// Reads the "width" attribute; forced height below reads "height".
				style.forcedWidth = Common.Xml.XmlParser.ParseFloatAttribute("width", rootElem.GetFirstElem("forcedWidth"), style.forcedWidth);
			}

			// FORCED HEIGHT
			if(rootElem.HasElem("forcedHeight")) {
				style.forcedHeight = Common.Xml.XmlParser.ParseFloatAttribute("height", rootElem.GetFirstElem("forcedHeight"), style.forcedHeight);
			}
			
			// Registration needs a non-null document, because AddToDocument is called on it
			// directly.
			document.AddToDocument(style);
			return style;
		}

		public override void Update() {
			// Skips styles with no parent document, such as the shared none style. Otherwise all
			// eight backgrounds and the alignment are recomputed on every call, so later edits to
			// the id or alignment fields take effect here.
			if(this.parentDocument != null) {
				normal.background = GetTexture2DFromId(normalBackgroundImageId);
				hover.background = GetTexture2DFromId(hoverBackgroundImageId);
				active.background = GetTexture2DFromId(activeBackgroundImageId);
				focused.background = GetTexture2DFromId(focusedBackgroundImageId);	

				normalOn.background = GetTexture2DFromId(normalOnBackgroundImageId);
				hoverOn.background = GetTexture2DFromId(hoverOnBackgroundImageId);
				activeOn.background = GetTexture2DFromId(activeOnBackgroundImageId);
				focusedOn.background = GetTexture2DFromId(focusedOnBackgroundImageId);
				
				style.alignment = ConvertTextAlignment(horizontalTextAlignment, verticalTextAlignment);
			}
		}
		
		[EcmaScript.ExposedFunction]
		public float CalculateHeight(Element element, float width) {
			// Prefers the element's own content component. If there is none, it writes the
			// element's text into the shared ElementContent.temp, which every call overwrites. If
			// reading the text throws ComponentNotImplementedException, it measures
			// ElementContent.empty instead.
			UnityEngine.GUIContent content = null;
			if(element is IElementContent) {
				content = (element as IElementContent).contentComponent.content;	
			}
			if(content == null) {
				try {
				content = ElementContent.temp;
				content.image = null;
				content.text = element.text;
				}
				catch(ComponentNotImplementedException) {
					content = ElementContent.empty;	
				}
			}
			// CalcHeight wraps the text to the given width when word wrap is on.
			return style.CalcHeight(content, width);
		}		
				
		/// <summary>
		/// Chooses content exactly as CalculateHeight does, but CalcSize measures without a width
		/// limit and returns both width and height.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public UnityEngine.Vector2 CalculateSize(Element element) {
			UnityEngine.GUIContent content = null;
			if(element is IElementContent) {
				content = (element as IElementContent).contentComponent.content;	
			}
			if(content == null) {
				try {
				content = ElementContent.temp;
				content.image = null;
				content.text = element.text;
				}
				catch(ComponentNotImplementedException) {
					content = ElementContent.empty;	
				}
			}
			return style.CalcSize(content);
		}
		
		/// <summary>
		/// Returns null when the document has no image with this id.
		/// </summary>
		private UnityEngine.Texture2D GetTexture2DFromId(string id) {
			Explorer.Document.Content.Image image = parentDocument.GetImageById(id);
			if(image != null) {
				return image.texture;	
			}
			return null;
		}
		
		/// <summary>
		/// Only the sign of each argument matters. Negative horizontal means left, zero means
		/// centre and positive means right; negative vertical means upper and positive means lower.
		/// For example, (5, -3) gives UpperRight.
		/// </summary>
		private static UnityEngine.TextAnchor ConvertTextAlignment(int horizontal, int vertical) {
			if(horizontal < 0) {
				if(vertical < 0) {
					return UnityEngine.TextAnchor.UpperLeft;	
				}
				else if(vertical == 0) {
					return UnityEngine.TextAnchor.MiddleLeft;	
				}
				else {
					return UnityEngine.TextAnchor.LowerLeft;	
				}
			}
			else if(horizontal == 0) {
				if(vertical < 0) {
					return UnityEngine.TextAnchor.UpperCenter;	
				}
				else if(vertical == 0) {
					return UnityEngine.TextAnchor.MiddleCenter;	
				}
				else {
					return UnityEngine.TextAnchor.LowerCenter;	
				}
			}
			else {
				if(vertical < 0) {
					return UnityEngine.TextAnchor.UpperRight;	
				}
				else if(vertical == 0) {
					return UnityEngine.TextAnchor.MiddleRight;	
				}
				else {
					return UnityEngine.TextAnchor.LowerRight;	
				}
			}
		}
		
		// GUI Skin
		private static UnityEngine.GUISkin _tempSkin = null;
		[EcmaScript.ExposedMember]
		public static UnityEngine.GUISkin tempSkin {
			get {
				if(_tempSkin == null) {
					// Loaded once from Resources on first access. If the load returns null, the
					// next access tries again.
					_tempSkin = (UnityEngine.GUISkin)(UnityEngine.Resources.Load("Common/Gui/temp"));	
				}
				return _tempSkin;
			}
		}
		
		protected override void Dispose (bool disposing)
		{
			// The guard keeps a second Dispose call from changing anything here. Base Dispose is
			// still called either way.
			if(!this.disposed) {
				this.style = null;
				if(disposing) {
				}
			}
			base.Dispose (disposing);
		}
	}	
}
