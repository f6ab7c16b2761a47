/*
 * Static helpers for running a Document's scripts: look a script up by id, put identifiers into
 * the document's or the global identifier environment, execute the script, and write any parser
 * and runtime errors to the console. ExecuteScriptWithVariable chains the lookup and the run,
 * passing the found script along so it is not looked up twice.
 */
using EcmaScript;

namespace Explorer.Document
{
  //a function class that helps add and remove variables when execute a script
  public static class Helper
  {
    public static Script AddLocalVariable(string scriptId, Document document, string identifier, object value)
    {
      if (scriptId != string.Empty)
      {
        Script _script = document.GetScriptById(scriptId);

        if (_script != null)
        {
          // The identifier goes into the document-wide environment, not the script's own, and only
          // when the script id resolves. An empty or unknown id stores nothing and returns null.
          document.identifierEnvironment.PutIdentifier(identifier, value);

          return _script;
        }
      }
      return null;
    }

    public static void AddNotSoLocalVariable(string identifier, object value)
    {
      GlobalEnvironment.Get().identifierEnvironment.PutIdentifier(identifier, value);
    }

    public static void RemoveNotSoLocalVariable(string identifier)
    {
      // Removal stores null under the identifier rather than deleting the entry.
      AddNotSoLocalVariable(identifier, null);
    }
    
    public static void ExecuteScript(string scriptId, Document document, Script ecmaScript = null)
    {
      // A passed script takes precedence over scriptId. With neither, nothing runs.
      if(ecmaScript != null || scriptId != string.Empty)
      {
        if (ecmaScript == null)
        {
            ecmaScript = document.GetScriptById(scriptId);
        }

        if (ecmaScript != null)
        {
          if (Script.verboseScriptIdentifierDebugging)
          {
            System.Console.WriteLine("Executing " + ecmaScript.id);
          }
            
          bool result = ecmaScript.Execute();
            
          if (result == false)
          {
            string allExceptions = string.Empty;
            allExceptions += "Encountered errors while running script '" + scriptId + "' in '" + document.id + "'. Please see errors below.\n\n";

            string[] parserErrors = ecmaScript.parserErrors.ToArray();
            string[] runtimeErrors = ecmaScript.errors.ToArray();

            if(parserErrors.Length > 0)
            {
              allExceptions += "Parser Errors:\n\n" + string.Join("\n\n", parserErrors);
            }

            if(runtimeErrors.Length > 0)
            {
              allExceptions += "Runtime Errors:\n\n" + string.Join("\n\n", runtimeErrors);
            }

            Console.Get().Write(allExceptions, false);
            // Errors are cleared after logging, so the next failed run reports only its own
            // errors.
            ecmaScript.ClearErrors();
          }
        }
      }
    }

    public static void ExecuteScriptWithVariable(string scriptID, 
      Document document, string identifier, object value)
    {
      // If the id does not resolve, AddLocalVariable returns null, and ExecuteScript repeats the
      // lookup, finds nothing and does nothing.
      ExecuteScript(scriptID, document, Helper.AddLocalVariable(scriptID, document, identifier, value));
    }
    
    public static void GetStyleIfNonNull(ref UnityEngine.GUIStyle style, Document document, string styleId)
    {
      Explorer.Document.Interface.Style _style = document.GetStyleById(styleId);
      
      if(_style != null)
      {
        // A missing style leaves the caller's style untouched.
        style = _style.guiStyle;
      }
    }
  }
}
