/*
 * A Unity component that relays the engine's Start, Update, OnGUI and quit callbacks to the
 * Explorer singletons, and offers public string-taking methods that store configuration in
 * Explorer.Application, DownloadManager, InputManager and SettingsManager. The lifecycle methods
 * bracket their work with paired P.Start and P.End calls after P.Frame. Update and OnGUI catch
 * every exception and write it to Explorer.Console, so one failure does not stop later frames.
 * Most setters parse their argument themselves: '~' separates paired values, ',' separates width
 * and height, and numbers parse with the invariant culture. Input that does not match is mostly
 * dropped without any message.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Globalization;

using EcmaScript;

[AddComponentMenu ("Explorer/Application Agent")]
public class ApplicationAgent : MonoBehaviour {

    ApplicationAgent () {
        // Logs through System.Console, where every other method here writes to Explorer.Console.
        Console.WriteLine ("ApplicationAgent Constructed");
    }

    /// <summary>
    /// Stays null until Start runs, and then refers to the most recently started instance.
    /// </summary>
    public static ApplicationAgent socketApplication = null;

    void Start () {
        // P and its members A through G are all switched off, and PrototypeManager.count is
        // cleared, before P.InitReceiver and the first P.Frame run.
        P.enabled = false;
        P.A.enabled = false;
        P.B.enabled = false;
        P.C.enabled = false;
        P.D.enabled = false;
        P.E.enabled = false;
        P.F.enabled = false;
        P.G.enabled = false;
        PrototypeManager.count = false;

        P.InitReceiver ();

        P.Frame ();
        // Assigned before Explorer.Application starts, so it is already set for the whole of that
        // call.
        socketApplication = this;
        P.Start ("Start");
        Explorer.Application.Get ().Start ();
        P.End ();
    }

    void Update () {
        try {
            P.Frame ();
            // Sections nest: "Network" opens and closes inside "Update", and each P.Start needs a
            // matching P.End.
            P.Start ("Update");

            P.Start ("Network");
            // Each frame the network manager updates before the application does.
            Explorer.NetworkManager.Get ().Update ();
            P.End ();

            Explorer.Application.Get ().Update ();

            P.End ();
            
        } catch( Exception exception) {
            // Logged, not rethrown, so Unity still calls Update on the next frame.
            Explorer.Console.Get().Write("Unhandled exception in Update(): " + exception, false);
        }
    }

    void OnGUI () {
        try {
            P.Start ("OnGUI");
            Explorer.Application.Get ().UpdateGui ();
            P.End ();
        } catch( Exception exception) {
            Explorer.Console.Get().Write("Unhandled exception in OnGUI(): " + exception, false);
        }
    }

    void OnApplicationQuit () {
        // The application quits before the network manager gets OnQuit; the counts and P are
        // dumped after both.
        Explorer.Application.Get ().Quit();
        Explorer.NetworkManager.Get ().OnQuit ();
        PrototypeManager.DumpCounts ();
        P.Dump ();
        Explorer.Console.Get().Write ("APPLICATION FINISHED", false);
        // The process is killed only in a built player, because killing it inside the editor would
        // close the editor too.
        if (!UnityEngine.Application.isEditor) {
            Process.GetCurrentProcess ().Kill ();
        }
    }

    /////////////////////////////////////////////// Plugin Methods

    public bool ExternalCall (string name, string argument = null) {
        // Returns whatever NetworkManager.ExternalCall reports; argument defaults to null.
        return Explorer.NetworkManager.Get ().ExternalCall (name, argument);
    }

    public void SetApplicationState (string encodedState) {
        Explorer.Console.Get().Write("applicationState = " + encodedState, false);
        Explorer.Application.Get ().SetApplicationState (encodedState);
    }

    public void SetServerUrl (string serverUrl) {
        Explorer.Console.Get().Write("serverUrl = " + serverUrl, false);
        Explorer.Application.Get ().SetServerUrl (serverUrl);
    }

    public void SetAnimationUrl (string animationUrl) {
        Explorer.Console.Get().Write("animationUrl = " + animationUrl, false);
        Explorer.Application.Get ().SetAnimationUrl (animationUrl);
    }

    public void SetSceneDefinition (string sceneDefinitionUrl) {
        Explorer.Console.Get().Write("sceneDefinition = " + sceneDefinitionUrl, false);
        Explorer.Application.Get ().SetSceneDefinition (sceneDefinitionUrl);
    }

    public void SetInterface (string interfaceUrl) {
        Explorer.Console.Get().Write("interface = " + interfaceUrl, false);
        Explorer.Application.Get ().SetInterface (interfaceUrl);
    }

    public void SetDocument (string documentUrl) {
        Explorer.Console.Get().Write("document = " + documentUrl, false);
        // Only stores the URL on the launcher and loads nothing here.
        Explorer.Application.Get ().documentToLoadLauncher.url = documentUrl;
    }

    public void SetCache (string cache) {
        Explorer.Console.Get().Write("cache = " + cache, false);
        
        DownloadManager.Get().cache = cache;
    }

    public void SetBlob (string parameters) {
    	// Expects "first~second", so at least one '~' is required, and parts after the second are
    	// ignored. Both parts pass through ProcessUrl, and the log line treats the first as the
    	// cache entry and the second as its source.
    	string[] splitParameters = parameters.Split(new char[]{'~'});
        splitParameters[0] = Explorer.Application.Get().ProcessUrl(splitParameters[0]);
        splitParameters[1] = Explorer.Application.Get().ProcessUrl(splitParameters[1]);

        Explorer.Console.Get().Write("cache " + splitParameters[0] + " from " + splitParameters[1], false);
        
        DownloadManager.Get().AddBlobHandler(splitParameters[0], splitParameters[1]);
    }

    public void SetLocation (string parameters) {
    	string[] splitParameters = parameters.Split(new char[]{'~'});
        splitParameters[0] = splitParameters[0];
        // Only the second part goes through ProcessUrl; the first is passed on unchanged as the
        // location name.
        splitParameters[1] = Explorer.Application.Get().ProcessUrl(splitParameters[1]);

        Explorer.Console.Get().Write("map " + splitParameters[0] + " to " + splitParameters[1], false);
        
        Explorer.Application.Get().AddNewLocation(splitParameters[0], splitParameters[1]);
    }

    public void SetOpenOnlyWhenReady (string openOnlyWhenReady) {
        // The argument is ignored, so any call turns the option on, and nothing here turns it off.
        Explorer.Console.Get().Write("openOnlyWhenReady = true", false);

        Explorer.Application.Get().documentToLoadLauncher.openOnlyWhenReady = true;
    }

    public void SetStartWithTour (string startWithTour) {
        Explorer.Console.Get().Write("startWithTour = true", false);

        // As above, the argument is ignored and the variable is always set to true.
        Explorer.Application.Get().documentToLoadLauncher.AddEnvironmentVariable("startWithTour", true);
    }

	public void AddDocumentGlobalVariable (string queryString) {
		int equalsPosition = queryString.IndexOf('=');
		
		// Needs a non-empty key before the first '='. "=x" and strings with no '=' are skipped,
		// while later '=' characters stay in the value.
		if(equalsPosition > 0) {
			string key = queryString.Substring(0, equalsPosition);
			// Decodes only these eight escapes, in this order, one pass each. "a=x%20y%3Dz" gives
			// key "a" and value "x y=z". "%2520" becomes "%20" and stays that way, because "%20"
			// was already replaced before "%25" produced it.
			string value = queryString.Substring(equalsPosition + 1).
				Replace("%20", " ").
				Replace("%23", "#").
				Replace("%24", "$").
				Replace("%25", "%").
				Replace("%26", "&").
				Replace("%40", "@").
				Replace("%3D", "=").
				Replace("%3F", "?");
			
			Explorer.Console.Get().Write("Adding global variable to document: " + key + " = " + value, false);
		
        	Explorer.Application.Get().documentToLoadLauncher.AddEnvironmentVariable(key, value);
		}
	}

    public void SetMaxDownloads (string maxDownloadsString) {
        int maxDownloads;

        // A value that does not parse leaves the current maxDownloads untouched.
        if (int.TryParse(maxDownloadsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out maxDownloads)) {
            DownloadManager.Get().maxDownloads = maxDownloads;
        }
    }

    public void SetCustomMouseMovement () {
        Explorer.InputManager.Get().useCustomMouseMovement = true;
    }

    public void SetLookSpeed (string modString) {
        float mod = 1f;

        // The 1f starting value is never stored: TryParse overwrites it, and the setting changes
        // only when parsing succeeds. The invariant culture means "1.5" always reads as one and a
        // half.
        if (float.TryParse (modString, NumberStyles.Float, CultureInfo.InvariantCulture, out mod)) {
            Explorer.InputManager.Get().lookSpeedSetting = mod;
        }
    }

    public void SetScrollSpeed (string modString) {
        float mod = 1f;

        if (float.TryParse (modString, NumberStyles.Float, CultureInfo.InvariantCulture, out mod)) {
            Explorer.InputManager.Get().scrollSpeedSetting = mod;
        }
    }

    public void SetMinimumStarBrightness (string modString) {
        float mod = 1f;

        if (float.TryParse (modString, NumberStyles.Float, CultureInfo.InvariantCulture, out mod)) {
            Explorer.SettingsManager.Get().minStarBrightnessMultiplier = mod;
        }
    }

    public void SetInitialDesktopResolution (string widthHeightString) {
        string[] widthHeightSplit = widthHeightString.Split(new char[]{','});

        // Requires exactly one comma. A part that fails to parse becomes 0 and is still stored, so
        // "1920,abc" sets width 1920 and height 0.
        if(widthHeightSplit.Length == 2) {
            int width = 0;
            int height = 0;

            int.TryParse(widthHeightSplit[0], out width);
            int.TryParse(widthHeightSplit[1], out height);

            Explorer.SettingsManager.Get().initialDesktopWidth = width;
            Explorer.SettingsManager.Get().initialDesktopHeight = height;
        }
    }

    public void SetStartupDesktopResolution (string widthHeightString) {
        string[] widthHeightSplit = widthHeightString.Split(new char[]{','});

        // Same rules as the initial resolution: exactly two parts, and a part that fails to parse
        // is stored as 0.
        if(widthHeightSplit.Length == 2) {
            int width = 0;
            int height = 0;

            int.TryParse(widthHeightSplit[0], out width);
            int.TryParse(widthHeightSplit[1], out height);

            Explorer.SettingsManager.Get().startupDesktopWidth = width;
            Explorer.SettingsManager.Get().startupDesktopHeight = height;
        }
    }

    public void SetFullScreen (string widthHeightString) {
        // A blank or whitespace-only argument reuses settings.initialDesktopWidth and
        // settings.initialDesktopHeight. Otherwise both parsed values must be positive, or the
        // call does nothing.
        if(widthHeightString.Trim() == string.Empty) {
            Explorer.Application.Get().settings.SetFullScreen(
                Explorer.Application.Get().settings.initialDesktopWidth, 
                Explorer.Application.Get().settings.initialDesktopHeight);
        }
        else {
            string[] widthHeightSplit = widthHeightString.Split(new char[]{','});
    
            if(widthHeightSplit.Length == 2) {
                int width = 0;
                int height = 0;
    
                int.TryParse(widthHeightSplit[0], out width);
                int.TryParse(widthHeightSplit[1], out height);
    
                if(width > 0 && height > 0) {
                    Explorer.Application.Get().settings.SetFullScreen(width, height);
                }
            }
        }
    }

    public void SetLockedFullScreen (string widthHeightString) {

        string[] widthHeightSplit = widthHeightString.Split (new char[]{','});

        // Unlike SetFullScreen, this stores the size without checking that it is positive, and
        // sets both the forced and current full-screen flags.
        if (widthHeightSplit.Length == 2) {
            int width = 0;
            int height = 0;
            
            int.TryParse (widthHeightSplit [0], out width);
            int.TryParse (widthHeightSplit [1], out height);

            Explorer.SettingsManager.Get ().initialDesktopWidth = width;
            Explorer.SettingsManager.Get ().initialDesktopHeight = height;
            Explorer.SettingsManager.Get ().forceFullScreen = true;
            Explorer.SettingsManager.Get ().isFullScreen = true;
        }
    }
    
    public void SetWindowed (string widthHeightString) {
        // Mirrors SetFullScreen: a blank argument uses the initial desktop size, and explicit
        // sizes must both be positive.
        if(widthHeightString.Trim() == string.Empty) {
            Explorer.Application.Get().settings.SetWindowed(
                Explorer.Application.Get().settings.initialDesktopWidth, 
                Explorer.Application.Get().settings.initialDesktopHeight);
        }
        else {
            string[] widthHeightSplit = widthHeightString.Split(new char[]{','});
    
            if(widthHeightSplit.Length == 2) {
                int width = 0;
                int height = 0;
    
                int.TryParse(widthHeightSplit[0], out width);
                int.TryParse(widthHeightSplit[1], out height);
    
                if(width > 0 && height > 0) {
                    Explorer.Application.Get().settings.SetWindowed(width, height);
                }
            }
        }
    }

    public void SetLaunchURL (string uri) {
        // Stored as given, without running it through ProcessUrl.
        Explorer.Application.Get ().launchURL = uri;
    }

    public void SetCurrentBrowserAgent (string agent) {
        Explorer.Application.Get().SetCurrentBrowserAgent(agent);
    }

    // Called from browser	
    public void InitializationDone (string arg) {
        // The argument is ignored; the call only logs and hands control to
        // Explorer.Application.ParametersReceived.
        Explorer.Console.Get().Write("Initialization call made.", false);

        Explorer.Application.Get().ParametersReceived();
    }
}
