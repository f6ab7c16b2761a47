using UnityEngine;

using Common;
using Common.Time;
using Common.Xml;
using Explorer.Objects;
using Explorer.Animation.Spice;

namespace Explorer.Animation
{
// ---
//	Example on how to use it:
//
// var body = new Body();
// body.addAnimation("SpiceOrientation", 
// {
// 	cache: "true",
// 	loopData: "false", 
// 	bufferCount: "5", 
// 	timeOffset: "0"
// });

public class SpiceOrientation : AnimationSource
{
	///////////////////////////////////////////////////////////////////////////
	// Animation interface
	///////////////////////////////////////////////////////////////////////////
	
	private AnimationChannel _orientationData;
	/// <summary>
	/// The channel calls this with two consecutive points and the 0..1 fraction between them.
	/// </summary>
	private ApplyAnimationDataFunc _applyFunction;
	[EcmaScript.ExposedMember]
	public double timeOffset;
	
	public DownloadQueueLocation downloadQueueLocation = DownloadQueueLocation.Front;
	public DownloadPriority downloadPriority = DownloadPriority.Urgent;
	
	///////////////////////////////////////////////////////////////////////////
	// Private data
	///////////////////////////////////////////////////////////////////////////
	
	private bool _isReady;
	private bool _isValidInTime;
	private bool _isActive;

	///////////////////////////////////////////////////////////////////////////
	// Constructors
	///////////////////////////////////////////////////////////////////////////
	
	public SpiceOrientation(SystemObject parentBody) : base(parentBody)
	{
		// Setup animation source
		_orientationData = SpiceManager.Get().GetOrientationChannel (parent.id);
		_applyFunction = ApplyOrientationData;
	}

	public SpiceOrientation(SystemObject parentBody, string key) : base(parentBody)
	{
		// Setup animation source
		_orientationData = SpiceManager.Get().GetOrientationChannel (key);
		_applyFunction = ApplyOrientationData;
	}

	
	[EcmaScript.ExposedMember]
	public string bodyId { get { return _orientationData.bodyId; } set { _orientationData.bodyId = value; } }
	[EcmaScript.ExposedMember]
	public AnimationChannel orientationData { get { return _orientationData; } }
	
	[EcmaScript.ExposedMember]
	public override bool isReady { get { return _isReady; } }
	[EcmaScript.ExposedMember]
	public override bool isValidInTime { get { return _isValidInTime; } }
	[EcmaScript.ExposedMember]
	public override bool isActive { get { return _isActive; } }
	
	//
	// Init from XML
	
	/// <summary>
	/// Parse the spiceOrientation
	/// </summary>
	/// <param name='rootElem'>
	/// Xml root element.
	/// </param>
	/// <param name='parentSystemObject'>
	/// Parent system object.
	/// </param>
	/// ---
	/// Example on how to setup an Spice animation source:
	/// Via JavaScript:
	/// var body = new Body();
	/// body.addAnimation("Spice", 
	/// {
	/// 	cache: "true",
	/// 	loopData: "true", 
	/// 	bufferCount: "5", 
	/// 	baseUrl: "http://ssd.jpl.nasa.gov/sat_elem/Saturn/orbitA.Best/", 
	/// 	bodyId: "-74000", 
	/// 	timeOffset: "0"
	/// });
	///
	/// Via Xml file:
	///	<SpiceAnimation
	///		id="bennu"
	///		bufferCount="30"
	///		loopData="false"
	///		timeOffset="0"
	///	/>

	public static SpiceOrientation Parse (XmlElement rootElem, SystemObject parentSystemObject) 
	{
		// The key defaults to the parent's id, and an "id" attribute overrides "key". Returns null
		// without a parent or with an empty key.
		string key = XmlParser.ParseStringAttribute("key", rootElem, parentSystemObject != null ? parentSystemObject.id : string.Empty );		
		key = XmlParser.ParseStringAttribute("id", rootElem, key );		
		
		if (parentSystemObject != null && key != string.Empty) 
		{
			SpiceOrientation orientation = new SpiceOrientation (parentSystemObject, key);
			orientation.Parse (rootElem);
			return orientation;
		}
		return null;
	}

	public override void Parse (XmlElement rootElem)
	{
		if (rootElem != null)
		{
			// cache defaults to true, and neverCache stores its inverse.
			_orientationData.neverCache = !XmlParser.ParseBoolAttribute ("cache", rootElem, true);
			
			_orientationData.baseUrl = XmlParser.ParseStringAttribute ("baseUrl", rootElem, _orientationData.baseUrl);
			
			_orientationData.bufferCount = XmlParser.ParseIntAttribute ("bufferCount", rootElem, _orientationData.bufferCount);
			_orientationData.loopData = XmlParser.ParseBoolAttribute ("loopData", rootElem, _orientationData.loopData);
			timeOffset = XmlParser.ParseDoubleAttribute ("timeOffset", rootElem, timeOffset);
			_orientationData.isWatched = XmlParser.ParseBoolAttribute ("watch", rootElem, _orientationData.isWatched);
			
			// Set the download queue location
			string queueLocationString = XmlParser.ParseStringAttribute ("queueLocation", rootElem, downloadQueueLocation.ToString().ToLower()).ToLower();
			// Compared in lowercase. The default is the current location's name, so a missing or
			// unknown value keeps the current location.
			switch(queueLocationString)
			{
				case "front":
					downloadQueueLocation = DownloadQueueLocation.Front;
					break;
				case "end":
					downloadQueueLocation = DownloadQueueLocation.End;
					break;
				case "immediate":
					downloadQueueLocation = DownloadQueueLocation.Immediate;
					break;
			}
			
			// Always call base class parser function last to make sure events trigger at end of parse:
			base.Parse (rootElem);
		}
	}
	
	//
	// IDisposable
	
	protected override void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				// Hands the channel back to SpiceManager before the reference is dropped.
				SpiceManager.Get().ReleaseOrientationChannel (_orientationData.bodyId);
				
				_orientationData = null;
			}
		}
		
		base.Dispose(disposing);
	}
	
	///////////////////////////////////////////////////////////////////////////
	// Updates
	///////////////////////////////////////////////////////////////////////////
	
	public override void Update ()
	{
		if (parent == null)
		{
			throw new System.ApplicationException ("Animation source lost parent!");
		}

		// When not linked, set parent rotation to identity before applying data
		if (!_orientationData.isLinked)
		{
			parent.transform.rotation = Quaternion.identity;
		}
		
		bool forced = false;
		// Update orientation when not suppressed to place parent object under its parent
		if (parent.parent != null && !parent.neverSuppress)
		{
			// Skipped while the grandparent suppressed its children completely last frame or all
			// layers are disabled. The status flags then keep their previous values.
			if (parent.parent.wasSuppressingChildrenCompletelyLastFrame || parent.allLayersAreDisabled)
			{
				return;
			}
		}
		
		// Update spice to specified time

		_orientationData.currentDownloadQueueLocation = downloadQueueLocation;
		_orientationData.currentDownloadPriority = downloadPriority;
		// Data is sampled at global time shifted by timeOffset, and the channel applies it through
		// the callback.
		_orientationData.Update (forced, TimeManager.Get().time + timeOffset, TimeManager.Get().timeRate, _applyFunction);	
		
		// Cached so the exposed properties reflect the channel after this frame's update.
		_isReady = _orientationData.isReady;
		_isValidInTime = _orientationData.isValidInTime;
		_isActive = _orientationData.isActive;
	}
	
	public override void LateUpdate ()
	{
	}
	
	/// <summary>
	/// The casts throw if the channel holds another point type. Null points pass the cast and are
	/// skipped below.
	/// </summary>
	public void ApplyOrientationData(AnimationDataPoint dataPoint, AnimationDataPoint nextDataPoint, double parameter)
	{
		AnimationDataPointOri data = (AnimationDataPointOri)dataPoint;
		AnimationDataPointOri nextData = (AnimationDataPointOri)nextDataPoint;
		
		// With either point missing, the rotation keeps whatever Update set before the channel
		// ran.
		if (data != null && nextData != null)
		{
			// Apply data
			parent.transform.rotation = data.GetOrientation (nextData, parameter);
		}
	}

}

}
