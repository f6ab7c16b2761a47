/*
 * Loads fonts from Resources/Fonts by name, wraps each in a GUIStyle, caches the styles and
 * measures text with them through a lazily created singleton. Every lookup goes through
 * GetFontStyleByName, so each font name is loaded at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EcmaScript;

namespace Explorer {
  public class FontManager {
    private Dictionary<string, GUIStyle> fontStyleDict;
    private GUIContent tempContent;

    private FontManager() {
      fontStyleDict = new Dictionary<string, GUIStyle>();
      tempContent = new GUIContent();
    }
    
    private static FontManager instance = null;
    public static FontManager Get() {
      if (instance == null) {
        instance = new FontManager();
      }
      return instance;
    }

    [ExposedFunction]
    public GUIStyle GetFontStyleByName(string fontName) {
      if (!fontStyleDict.ContainsKey(fontName)) {
        // A missing font is stored as null, so later calls return null without trying to load it
        // again.
        fontStyleDict[fontName] = MakeFontStyle(fontName);
      }
      return fontStyleDict[fontName];
    }

    [ExposedFunction]
    public Font GetFontByName(string fontName) {
      GUIStyle fontStyle = GetFontStyleByName(fontName);
      if (fontStyle != null) {
        return fontStyleDict[fontName].font;
      } 
      else {
        return null;
      }
    }

    public static GUIStyle MakeFontStyle(string fontName) {
      Font font = Resources.Load("Fonts/"+fontName) as Font;
      if (font != null) {
        GUIStyle fontStyle = new GUIStyle();
        fontStyle.font = font;
        return fontStyle;
      } 
      return null;
    }

    public int GetFontSizeByName(string fontName) {
      // Takes the last space-separated word as the size, so "Arial 14" gives 14; int.Parse throws
      // if that word is not an integer.
      string[] parts = fontName.Split(new char[] { ' ' });
      int fontSize = 0;
      if (parts.Length > 0) {
        fontSize = int.Parse(parts[parts.Length - 1]);
      }
      return fontSize;
    }

    [ExposedFunction]
    public Vector2 CalculateScreenSize(string fontName, string text) {
      // A single shared GUIContent is reused for every measurement.
      tempContent.text = text;
      GUIStyle fontStyle = GetFontStyleByName(fontName);
      if (fontStyle != null) {
        return fontStyle.CalcSize(tempContent);
      }
      return Vector2.zero;
    }
  }
}
