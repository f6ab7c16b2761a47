/*
 * Holds a shader looked up by name together with named float and color values, and copies those
 * values onto new materials. Parse builds one from an XML element whose name attribute picks the
 * shader and whose float and color children add properties. CreateMaterial and CreateMaterials
 * each make fresh materials and pass them through ApplyProperties, so properties must be set
 * before materials are made; later changes reach no existing material unless ApplyProperties is
 * called on it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;

[Serializable]
public class ShaderDefinition : IDisposable {

  private static ShaderDefinition defaultInstance = null;
  /// <summary>
  /// Created on first read and then shared by every caller.
  /// </summary>
  public static ShaderDefinition defaultDefinition {
    get {
      if (defaultInstance == null) {
        defaultInstance = new ShaderDefinition("Diffuse");
      }
      return defaultInstance;
    }
  }
	
  private string _name = string.Empty;
  public string name {
    get {
      return _name;
    }
  }

  private Shader _shader;
  public Shader shader {
    get {
      return _shader;
    }
  }

  private Dictionary<string, float> floatPropertyDict;
  private Dictionary<string, Color> colorPropertyDict;

  private bool disposed = false;
	
  public ShaderDefinition(string name) {
    _name = name;
    _shader = Shader.Find(_name);
    // When the lookup fails, both the name and the shader switch to Diffuse, so name reports the
    // shader actually in use.
    if (_shader == null) {
      _name = "Diffuse";
      _shader = Shader.Find("Diffuse");
    }
    floatPropertyDict = new Dictionary<string, float>();
    colorPropertyDict = new Dictionary<string, Color>();
  }

  private static Dictionary<string, int> propertyIdDict;

  public static ShaderDefinition Parse(XmlElement rootElem) {
    string shaderName = XmlParser.ParseStringAttribute("name", rootElem, string.Empty);
    // A missing or empty name attribute gives null instead of a definition.
    if (shaderName == string.Empty) {
      return null;
    }
		
    ShaderDefinition shaderDefinition = new ShaderDefinition(shaderName);
    // Children with other tags are skipped; a float without a value stores 0, a color without one
    // stores Color.clear, and a repeated property name overwrites the earlier value.
    foreach (XmlElement elem in rootElem.children) {
      string propertyName = string.Empty;
      switch (elem.tag) {
      case "float":
        propertyName = XmlParser.ParseStringAttribute("name", elem, string.Empty);
        if (propertyName != string.Empty) {
          shaderDefinition.SetFloatProperty(propertyName, XmlParser.ParseFloatAttribute("value", elem, 0f));
        }
        break;
      case "color":
        propertyName = XmlParser.ParseStringAttribute("name", elem, string.Empty);
        if (propertyName != string.Empty) {
          shaderDefinition.SetColorProperty(propertyName, XmlParser.ParseColorAttribute("value", elem, Color.clear));
        }
        break;
      }
    }
    return shaderDefinition;
  }

  public Material CreateMaterial() {
    Material material = new Material(_shader);
    ApplyProperties(ref material);
    return material;			
  }

  public Material[] CreateMaterials() {
    // Always six separate materials, each carrying the same shader and properties.
    Material[] materials = new Material[6];
    for (int i = 0; i < 6; i++) {
      materials[i] = new Material(_shader);
      ApplyProperties(ref materials[i]);
    }

    return materials;
  }

  /// <summary>
  /// Writes every stored float first, then every stored color, onto the given material.
  /// </summary>
  public void ApplyProperties(ref Material material) {
    foreach (string propertyName in floatPropertyDict.Keys) {
      material.SetFloat(propertyName, floatPropertyDict[propertyName]);
    }
    foreach (string propertyName in colorPropertyDict.Keys) {
      material.SetColor(propertyName, colorPropertyDict[propertyName]);
    }
  }

  public void SetFloatProperty(string propertyName, float value) {
    floatPropertyDict[propertyName] = value;
  }
	
  public void ClearFloatProperty(string propertyName) {
    // Clearing a name that was never set does nothing.
    if (floatPropertyDict.ContainsKey(propertyName)) {
      floatPropertyDict.Remove(propertyName);
    }
  }
	
  public void ClearFloatProperties() {
    floatPropertyDict.Clear();
  }

  public void SetColorProperty(string propertyName, Color value) {
    colorPropertyDict[propertyName] = value;
  }
	
  public void ClearColorProperty(string propertyName) {
    if (colorPropertyDict.ContainsKey(propertyName)) {
      colorPropertyDict.Remove(propertyName);
    }
  }
	
  public void ClearColorProperties() {
    colorPropertyDict.Clear();
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
  /// <summary>
  /// With disposing true the dictionaries become null, so later Set, Clear or Apply calls throw
  /// NullReferenceException.
  /// </summary>
  protected void Dispose(bool disposing) {
    //changement only on non-disposed object
    if (!disposed) {
      //release the reference to the shared shader object
      if (shader != null) {
        _shader = null;
      }
			
      if (disposing) {
        floatPropertyDict = null;
        colorPropertyDict = null;
      }
    }
    disposed = true;
  }
}
