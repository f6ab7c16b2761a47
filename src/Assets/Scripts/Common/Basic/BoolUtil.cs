/*
 * Maps a few case-insensitive words and digits, ignoring surrounding whitespace, to a bool. Parse
 * throws FormatException on anything else, while TryParse returns false and sets the output to
 * false.
 */
using System;

public static class BoolUtil
{
  public static bool Parse(string text)
  {
    text = text.ToLower().Trim();

    //t
    if (text == "true" || text == "on" || text == "yes" || text == "1")
      return true;

    //f
    if (text == "false" || text == "off" || text == "no" || text == "0")
      return false;

    //err
    throw new FormatException();
  }

  public static bool TryParse(string text, out bool outBool)
  {
    text = text.ToLower().Trim();

    //t
    if (text == "true" || text == "on" || text == "yes" || text == "1")
    {
      outBool = true;
      return true;
    }
    
    //f
    if (text == "false" || text == "off" || text == "no" || text == "0")
    {
      outBool = false;
      return true;
    }
    
    //err
    outBool = false;
    return false;
  }
}
