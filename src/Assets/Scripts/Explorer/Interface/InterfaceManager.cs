/*
 * Holds per-frame interface state: which cursor to draw, the tooltip and hovered element decoded
 * from GUI.tooltip, and a stack of nested element offsets. UpdateCursor and
 * UpdateTooltipAndRollover run from GUI code, since they read Event.current and GUI.tooltip. The
 * hand-cursor request and the forced tooltip each last for one update and are then cleared. The
 * target cursor stays on until it is reset.
 */
using System.Collections.Generic;
using UnityEngine;
using Explorer.Document.Interface;

using EcmaScript;

namespace Explorer {
  public class InterfaceManager {
    public struct TickerMessage {
      private string message;
      private float alpha;
    }

    [ExposedMember]
    public bool isVisible = true;

    // cursor
    private Texture2D handCursorTexture;
    [ExposedMember]
    public bool enableHandCursor = false;
    [ExposedMember]
    public bool objectsAreClickable = true;
    [ExposedMember]
    public bool showCursor = true;

    private InterfaceManager() {
      offsetStack = new Stack<Vector2>();
    }

    private static InterfaceManager instance = null;
    public static InterfaceManager Get() {
      if (instance == null) {
        instance = new InterfaceManager();
      }
      return instance;
    }

    private bool _forceHandCursor = false;
    /// <summary>
    /// Callers must set this every frame, because UpdateCursor clears it after drawing. It stays
    /// false while the application forces the default cursor.
    /// </summary>
    public bool forceHandCursor {
      get {
        return _forceHandCursor;
      }
      set {
        if (Application.Get().isGlobalForceDefaultCursor) {
          //NOTE: this will ALWAYS set _forceHandCursor to false, really though we only need make it false
          // while the modal is visible.  this is fully sufficient for the first part starts_game.js
          // will need to behave.  as long as the console ticker shows up when the modal is up,
          // we should be fine
          _forceHandCursor = false;
        } else {
          _forceHandCursor = value;
        }
      }
    }
    
    // target cursor
    private Texture2D targetCursorTexture;
    [ExposedMember]
    public bool enableTargetCursor = false;
    
    private bool _forceTargetCursor = false;
    [ExposedMember]
    public bool forceTargetCursor {
      get {
        return _forceTargetCursor;
      }
      set {
        _forceTargetCursor = value;
      }
    }

    // tooltips
    [ExposedMember]
    public bool showTooltips = true;
    private string _forcedTooltip = "";

    // rollovers
    private string _hoverDocument = "";
    private string _hoverElement = "";

    // tooltips
    private string _tooltip = "";

    private Vector2 _currentOrigin = Vector2.zero;

    public void UpdateCursor() {
      if (showCursor) {
        // The hand cursor takes priority over the target cursor. Either one hides the system
        // cursor and draws a 16x16 texture 5 pixels left of the pointer, loading the texture on
        // first use.
        if (_forceHandCursor && enableHandCursor) {
          Screen.showCursor = false;
          if (handCursorTexture == null) {
            handCursorTexture = Resources.Load("Interface/Common/hand_cursor") as Texture2D;
          }
          Vector2 eventMousePosition = Event.current.mousePosition;
          GUI.DrawTexture(new Rect(eventMousePosition.x-5, eventMousePosition.y, 16, 16), handCursorTexture);
        }
        else if (_forceTargetCursor && enableTargetCursor) {
          Screen.showCursor = false;
          if (targetCursorTexture == null) {
            targetCursorTexture = Resources.Load("Interface/Eoe/control_panel/telescope_target") as Texture2D;
          }
          Vector2 eventMousePosition = Event.current.mousePosition;
          GUI.DrawTexture(new Rect(eventMousePosition.x-5, eventMousePosition.y, 16, 16), targetCursorTexture);
        }
        else {
          Screen.showCursor = true;
        }
      }
      else {
        Screen.showCursor = false;
      }
      // Cleared on each call, so the hand cursor needs a fresh request every frame.
      _forceHandCursor = false;
    }

    #region Tooltips

    public string forcedTooltip {
      get {
        return _forcedTooltip;
      }
      // Also sets the visible tooltip at once; the next UpdateTooltipAndRollover applies it again
      // and then clears it.
      set {
        _forcedTooltip = value;
        _tooltip = value;
      }
    }
    #endregion

    #region Rollovers

    [ExposedMember]
    public string hoverDocument {
      get {
        return _hoverDocument;
      }
    }

    [ExposedMember]
    public string hoverElement {
      get {
        return _hoverElement;
      }
    }

    [ExposedMember]
    public string tooltip {
      get {
        return _tooltip;
      }
    }

    [ExposedFunction]
    public bool IsHoveringOverElement(Element element) {
      // Matches only when both the owning document's id and the element's id equal the last
      // decoded hover.
      return (_hoverDocument == element.parentDocument.id && _hoverElement == element.id);
    }

    [ExposedMember]
    public bool hasHover {
      get {
        return (_hoverDocument != "" && _hoverElement != "");
      }
    }
    #endregion

    /// <summary>
    /// Expects GUI.tooltip in the form document#element#text, for example "hud#zoomButton#Zoom in".
    /// Any other number of parts, including text that contains '#', clears all three values. A
    /// forced tooltip then replaces the text for this one update.
    /// </summary>
    public void UpdateTooltipAndRollover() {
      string tooltipString = GUI.tooltip;
      string[] components = tooltipString.Split(new char[] { '#' });
      if (components.Length == 3) {
        _hoverDocument = components[0];
        _hoverElement = components[1];
        _tooltip = components[2];
      } else {
        _hoverDocument = "";
        _hoverElement = "";
        _tooltip = "";
      }

      if (_forcedTooltip != "") {
        _tooltip = _forcedTooltip;
      }
      _forcedTooltip = "";
    }

    // offsetstack to allow for element-based offsets
    [ExposedMember]
    public Vector2 currentOrigin {
      get {
        return _currentOrigin;
      }
    }

    private Stack<Vector2> offsetStack;
    /// <summary>
    /// Pushes must be balanced by PopOffset calls. Each pop subtracts the offset its matching push
    /// added, and popping an empty stack throws InvalidOperationException.
    /// </summary>
    public void PushOffset(Vector2 offset) {
      _currentOrigin += offset;
      offsetStack.Push(offset);
    }
    public void PopOffset() {
      _currentOrigin -= offsetStack.Pop();
    }

    // right now, if there is something else intercepting the click (like a console ticker), we'll
    // get messed up, so let's do everything based on screen coordinates
    [ExposedFunction]
    public Rect TransformRectToScreen(Rect rect) {
      // Rect is a struct, so the caller's rect is unchanged; the result is shifted by the sum of
      // all pushed offsets.
      rect.x += _currentOrigin.x;
      rect.y += _currentOrigin.y;
      return rect;
    }

    #region Console Tickers
    public void AddMessageToTicker(string message) {
      
    }
    #endregion

    #region GUI access
    
    [ExposedMember]
    public int GUIbutton {
      get {
        // Unity's button index for the current GUI event: 0 is left, 1 is right and 2 is middle.
        return Event.current.button;
      }
    }

    #endregion
  }
}
