using UnityEngine;
using EcmaScript;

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
// body.addAnimation("Spice", 
// {
// 	cache: "true",
// 	loopData: "false", 
// 	bufferCount: "5", 
// 	bodyId: "-740", 
// 	timeOffset: "0"
// });

public class SpicePosition : AnimationSource
{
	///////////////////////////////////////////////////////////////////////////
	// Animation interface
	///////////////////////////////////////////////////////////////////////////
	
	private AnimationChannel _positionData;
	/// <summary>
	/// The channel calls this with two consecutive points and the 0..1 fraction between them.
	/// </summary>
	private ApplyAnimationDataFunc _applyFunction;
	[ExposedMember]
	public double           timeOffset;
	
	public DownloadQueueLocation downloadQueueLocation = DownloadQueueLocation.Front;
	public DownloadPriority downloadPriority = DownloadPriority.Urgent;
	/// <summary>
	/// Added to the interpolated position only, in the parent's local space. Velocity is left as
	/// is.
	/// </summary>
	[ExposedMember]
	public Vector3d offset = Vector3d.zero;
	
	/// <summary>
	/// Empty means never reparent. Otherwise the object with this id becomes the parent once it
	/// exists.
	/// </summary>
	[ExposedMember]
	public string parentBodyId = string.Empty;
	
	/// <summary>
	/// -1 leaves the parent's own setting untouched. Only values of 0 or more are copied on each
	/// applied sample.
	/// </summary>
	[ExposedMember]
	public int suppressionInheritanceOffset = -1;
	
	///////////////////////////////////////////////////////////////////////////
	// Private data
	///////////////////////////////////////////////////////////////////////////
	
	private bool _isReady;
	private bool _isValidInTime;
	private bool _isActive;

	///////////////////////////////////////////////////////////////////////////
	// Constructors
	///////////////////////////////////////////////////////////////////////////
	
	public SpicePosition(SystemObject parentBody) : base(parentBody)
	{
		// Setup animation source
		_positionData = SpiceManager.Get().GetPositionChannel (parent.id);
		_applyFunction = ApplyPositionData;
	}

	public SpicePosition(SystemObject parentBody, string key) : base(parentBody)
	{
		// Setup animation source
		_positionData = SpiceManager.Get().GetPositionChannel (key);
		_applyFunction = ApplyPositionData;
	}

	
	[ExposedMember]
	public string bodyId { get { return _positionData.bodyId; } set { _positionData.bodyId = value; } }
	[ExposedMember]
	public AnimationChannel positionData { get { return _positionData; } }
	
	[ExposedMember]
	public override bool isReady { get { return _isReady; } }
	[ExposedMember]
	public override bool isValidInTime { get { return _isValidInTime; } }
	[ExposedMember]
	public override bool isActive { get { return _isActive; } }
	
	//
	// Init from XML
	
	/// <summary>
	/// Parse the specified rootElem and parentSystemObject.
	/// </summary>
	/// <param name='rootElem'>
	/// Xml root element.
	/// </param>
	/// <param name='parentSystemObject'>
	/// Parent system object.
	/// </param>
	/// ---
	/// Example on how to create a spice position
	/// Xml file:
	///	<SpiceAnimation
	///		bufferCount="60"
	///		loopData="true"
	///	/>
	/// 
	public static SpicePosition Parse (XmlElement rootElem, SystemObject parentSystemObject) 
	{
		string key = XmlParser.ParseStringAttribute("key", rootElem, parentSystemObject != null ? parentSystemObject.id : string.Empty );		
		key = XmlParser.ParseStringAttribute("id", rootElem, key );		

		string baseUrl = XmlParser.ParseStringAttribute ("baseUrl", rootElem, string.Empty);
		// Falls back to baseUrl as the channel key when neither the attributes nor the parent
		// supply one.
		if ( key == string.Empty && baseUrl != string.Empty )
			key = baseUrl;
		
		if (parentSystemObject != null && key != string.Empty) 
		{
			SpicePosition position = new SpicePosition (parentSystemObject, key);
			position.Parse (rootElem);
			return position;
		}
		return null;
	}
	
	///
	/// Example on how to create a spice position:
	/// Via JavaScript:
	/// var body = new Body();
	/// body.addAnimation("Spice", 
	/// {
	/// 	cache: "true",
	/// 	loopData: "false", 
	/// 	bufferCount: "50", 
	/// 	timeOffset: "0"
	/// });

	public override void Parse (XmlElement rootElem)
	{
		if (rootElem != null)
		{
			_positionData.neverCache = !XmlParser.ParseBoolAttribute ("cache", rootElem, true);
			
			timeOffset = XmlParser.ParseDoubleAttribute ("timeOffset", rootElem, timeOffset);
			offset = XmlParser.ParseVector3dAttribute ("offset", rootElem, offset);
			parentBodyId = XmlParser.ParseStringAttribute("parentBodyId", rootElem, parentBodyId);
			suppressionInheritanceOffset = XmlParser.ParseIntAttribute("suppressionInheritanceOffset", rootElem, suppressionInheritanceOffset);
			
			
			_positionData.baseUrl = XmlParser.ParseStringAttribute ("baseUrl", rootElem, _positionData.baseUrl);
			
			_positionData.bufferCount = XmlParser.ParseIntAttribute ("bufferCount", rootElem, _positionData.bufferCount);
			_positionData.loopData = XmlParser.ParseBoolAttribute ("loopData", rootElem, _positionData.loopData);
			_positionData.isWatched = XmlParser.ParseBoolAttribute ("watch", rootElem, _positionData.isWatched);
			
			// Set the download queue location
			string queueLocationString = XmlParser.ParseStringAttribute ("queueLocation", rootElem, downloadQueueLocation.ToString().ToLower()).ToLower();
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
				SpiceManager.Get().ReleasePositionChannel (_positionData.bodyId);
				
				_positionData = null;
			}
		}
		
		base.Dispose(disposing);
	}
	
	///////////////////////////////////////////////////////////////////////////
	// Updates
	///////////////////////////////////////////////////////////////////////////
	
	[ExposedMember]
	public override bool updateEvenWhileSuppressed { get { return true; } }
	
	/// <summary>
	/// Runs even while suppressed, because updateEvenWhileSuppressed is true, and does its own
	/// suppression test. forced only bypasses that test.
	/// </summary>
	public void _Update (bool forced)
	{
		if (parent == null)
		{
			throw new System.ApplicationException ("Animation source lost parent!");
		}

		// When not linked, set parent position and velocity  to 0 before applying data
		if (!_positionData.isLinked)
		{
			parent.localPosition = Vector3d.zero;
			parent.localVelocity = Vector3d.zero;
		}
		
		// Update position when not suppressed to place parent object under its parent
		if (parent.parent == null || forced || parent.neverSuppress ||
			( !parent.parent.wasSuppressingChildrenCompletelyLastFrame && !parent.allLayersAreDisabled ) )
		{
			// Update spice to specified time

			_positionData.currentDownloadQueueLocation = downloadQueueLocation;
			_positionData.currentDownloadPriority = downloadPriority;
			// The channel always receives false here, whatever value forced had.
			_positionData.Update (false, TimeManager.Get().time + timeOffset, TimeManager.Get().timeRate, _applyFunction);		
			
			_isReady = _positionData.isReady;
			_isValidInTime = _positionData.isValidInTime;
			_isActive = _positionData.isActive;
		}
		
		// Change parent dynamically if it is set to change
		if (parentBodyId != string.Empty)
		{
			// Checked every frame, even when suppressed, so reparenting happens before data
			// arrives. An id with no matching object leaves the parent unchanged.
			SystemObject newParent = Application.Get().GetObjectById(parentBodyId);
			
			if (newParent != null && parent.parent != newParent)
				parent.parent = newParent;
		}
	}
	
	public override void Update ()
	{
		_Update (false);
	}
	
	public override void LateUpdate ()
	{
	}
	
	/// <summary>
	/// Used to place the object even while its parent suppresses it.
	/// </summary>
	public override void ForcedUpdate ()
	{
		_Update (true);
	}


	/// <summary>
	/// The casts throw if the channel holds another point type. With a null point, nothing is
	/// changed.
	/// </summary>
	public void ApplyPositionData(AnimationDataPoint dataPoint, AnimationDataPoint nextDataPoint, double parameter)
	{
		AnimationDataPointPos data = (AnimationDataPointPos)dataPoint;
		AnimationDataPointPos nextData = (AnimationDataPointPos)nextDataPoint;
		
		if (data != null && nextData != null)
		{
			// Change parent dynamically if it is set to change
			if (parentBodyId != string.Empty)
			{
				SystemObject newParent = Application.Get().GetObjectById(parentBodyId);
				
				if (newParent != null && parent.parent != newParent)
					parent.parent = newParent;
			}
			
			// Reparenting happens first, so the local position below is taken relative to the new
			// parent.
			if (suppressionInheritanceOffset >= 0)
				parent.suppressionInheritanceOffset = suppressionInheritanceOffset;
		
			// Apply data with offset
			parent.localPosition = data.GetPosition (nextData, parameter) + offset;
			// Velocity is set without the offset, since the offset is a constant shift.
			parent.localVelocity = data.GetVelocity (nextData, parameter);
		}
	}

}

}
