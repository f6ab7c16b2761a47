/*
 * Keeps a fading trail of a body's recent path and draws it as a ribbon mesh, storing points in
 * the unrotated frame of an origin object. Each Update uses CheckAnimationSources to pick the
 * active SpicePosition source and decides whether a put is due. PutDownAPoint then writes the
 * current position plus spline samples back to the previous put into a shared scratch buffer, and
 * moves them oldest-first into a circular point array. RememberPutParameters saves the put's times
 * and bracketing data points, which drive the next curvature test and sampling span.
 * PostCameraUpdate fades a per-camera alpha and rebuilds the mesh from the circular array, newest
 * point first, passing point index and lay-down time to the shader through tangents.
 */
using System;
using Common.Time;
using Common.Xml;
using EcmaScript;
using Explorer.Animation;
using Explorer.Animation.Spice;
using Explorer.Camera;
using Explorer.Utility;
using UnityEngine;

namespace Explorer.Objects
{
	public class LocalFrameTrail : Component
	{
		/// <summary>
		/// When set, a flip in time direction clears the trail before the next put; alwaysReset
		/// takes precedence over it.
		/// </summary>
		[ExposedMember]
		public bool doRedrawTrailOnTimeDirectionChange;
		/// <summary>
		/// Clears the trail at every put check, so each put resamples the whole trail from the
		/// spline.
		/// </summary>
		[ExposedMember]
        public bool alwaysReset;
		/// <summary>
		/// Makes ResetTrail use the forward-time marker (minus infinity) even while time runs
		/// backward.
		/// </summary>
		[ExposedMember]
        public bool onlyResetInPositiveTime;
		/// <summary>
		/// Interval between timed puts, in the units of DeltaTimeManager.dt; zero or less disables
		/// timed puts. It is also passed to the shader in _RenderParams.
		/// </summary>
		[ExposedMember]
		public float timeLength;

		private int _numOfPoints = 64;
		private int _pointsPerSpline = 8;

		/// <summary>
		/// Counts down by dt each Update; a timed put is due at zero or below, and every put
		/// restarts it at timeLength.
		/// </summary>
		private float _pointTimer;

		[ExposedMember]
		public Color color = new Color(1, 1, 1, 0.5f);

		/// <summary>
		/// Fade value kept separately for each camera, indexed by camera.
		/// </summary>
		private DependentState<float> alpha;

		[ExposedMember]
		public float fadeSpeed = 10f;
		[ExposedMember]
		public float thickness = 0.75f;

		[ExposedMember]
		public bool projectToGround;

		/// <summary>
		/// Circular store; pointIndex marks the newest entry, and numOfActivePoints counts the
		/// valid entries up to _numOfPoints.
		/// </summary>
		private Point[] pointArray;
		private int numOfActivePoints;

		/// <summary>
		/// Starts at -1 so the first added point lands in slot 0.
		/// </summary>
		private int pointIndex = -1;

		/// <summary>
		/// Infinite initial marks make the first put backfill as many spline samples as the buffer
		/// holds. lastPutTimeDirection starts at 0, so the first Update never sees a direction
		/// change.
		/// </summary>
		private float lastPutRealTime = Single.NegativeInfinity;
		private double lastPutInternalTime = Double.NegativeInfinity;
		private double lastPutTimeDirection;

		/// <summary>
		/// Starting at -1 means the first source found also clears the trail.
		/// </summary>
		private int lastAnimationSourceIndex = -1;

		/// <summary>
		/// Data points that bracketed the last put; their interval length sets the curvature step.
		/// </summary>
		private AnimationDataPointPos lastStartDataPoint;
		private AnimationDataPointPos lastEndDataPoint;

		private GameObject gameObject;
		private MeshFilter meshFilter;
		private Mesh mesh;
		public MeshRenderer renderer;

		private Vector3[] verts;

		/// <summary>
		/// Frame in which trail points are stored and drawn.
		/// </summary>
		private SystemObject originParent;

		public LocalFrameTrail(SystemObject parent, string id, int numOfPoints, int pointsPerSpline) : base(parent, id)
		{
			_numOfPoints = numOfPoints;
			_pointsPerSpline = pointsPerSpline;

			alpha = new DependentState<float>(0);

			pointArray = new Point[_numOfPoints];

			gameObject = new GameObject(this.parent.gameObject.name + " LocalFrameTrail");

			meshFilter = gameObject.AddComponent<MeshFilter>();
			mesh = meshFilter.mesh;
			renderer = gameObject.AddComponent<MeshRenderer>();

			renderer.material = new Material(TrailMaterial.TrailMaterialString);

            // The grandparent is the origin unless it has no spheroid body, in which case the
            // great-grandparent is used.
            if (this.parent.parent.GetSpheroidBody() == null)
                originParent = this.parent.parent.parent;
            else
                originParent = this.parent.parent;
		}

		/// <summary>
		/// Scratch buffer shared by every instance; it only grows, to the largest numOfPoints seen,
		/// and each PutDownAPoint call fills and drains it before returning.
		/// </summary>
		static Point[] globalPointBuffer = null;		

		/// <summary>
		/// Gets the type name.
		/// </summary>
		/// <returns>A string containing "LocalFrameTrail"</returns>
		public override string TypeName()
		{
			return "LocalFrameTrail";
		}

		[ExposedMember]
		public int numOfPoints
		{
			get { return _numOfPoints; }
		}

		[ExposedMember]
		public int pointsPerSpline
		{
			get { return _pointsPerSpline; }
			// Clamped to at least 1 because it divides interval lengths when computing sample
			// steps.
			set { _pointsPerSpline = value < 1 ? 1 : value; }
		}

		public static LocalFrameTrail Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// Returns null when no parent is given, numOfPoints is 3 or less, or pointsPerSpline
			// is not positive; missing attributes default to 64 and 8.
			var id = XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			var numOfPoints = XmlParser.ParseIntAttribute("numOfPoints", rootElem, 64);
			var pointsPerSpline = XmlParser.ParseIntAttribute("pointsPerSpline", rootElem, 8);

            if ((parentSystemObject != null))
            {
                if ((numOfPoints > 3) && (pointsPerSpline > 0))
                {
                    var newParsedLocalFrameTrail = new LocalFrameTrail(parentSystemObject, id, numOfPoints, pointsPerSpline);

                    newParsedLocalFrameTrail.Parse(rootElem);

                    return newParsedLocalFrameTrail;
                }
            }

			return null;
		}

		/// <summary>
		/// Defines how we can parse this XMLObject from an XML file.
		/// </summary>
		/// <param name="rootElem">The root element.</param>
		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// Each attribute falls back to the field's current value, so an absent attribute
				// leaves the field as it was.
				doRedrawTrailOnTimeDirectionChange = XmlParser.ParseBoolAttribute("doRedrawTrailOnTimeDirectionChange", rootElem, doRedrawTrailOnTimeDirectionChange);
                alwaysReset = XmlParser.ParseBoolAttribute("alwaysReset", rootElem, alwaysReset);

				timeLength = XmlParser.ParseFloatAttribute("timeLength", rootElem, timeLength);

				color = XmlParser.ParseColorAttribute("color", rootElem, color);

				thickness = XmlParser.ParseFloatAttribute("thickness", rootElem, thickness);

				projectToGround = XmlParser.ParseBoolAttribute("projectToGround", rootElem, projectToGround);

				base.Parse(rootElem);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Unity objects are destroyed on either path; managed references are dropped only when
			// disposing.
			if (!disposed)
			{
				UnityEngine.Object.Destroy(gameObject);
				UnityEngine.Object.Destroy(meshFilter);
				UnityEngine.Object.Destroy(mesh);
				UnityEngine.Object.Destroy(renderer);

				if (disposing)
				{
					pointArray = null;
					verts = null;
					lastStartDataPoint = null;
					lastEndDataPoint = null;
					alpha = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Scans from the highest index down, so the last source that is a SpicePosition, enabled,
		/// valid in time and covering the current time wins. A winner whose index differs from last
		/// time clears the trail first; returns null when none qualifies.
		/// </summary>
		private SpicePosition CheckAnimationSources()
		{
			var currTime = TimeManager.Get().time;

			// Check for at least one enabled and in-time animation source
			for (var i = (parent.positionAnimationSources.Length - 1); i >= 0; i--)
			{
				var source = parent.positionAnimationSources[i] as SpicePosition;
				if ((source != null) && source.isEnabled && source.isValidInTime &&
				    (currTime >= source.forcedCoverageStart && currTime <= source.forcedCoverageEnd))
				{
					// See if there was an animation transition.
					if (lastAnimationSourceIndex != i)
						ResetTrail();

					lastAnimationSourceIndex = i;

					return source;
				}
			}

			return null;
		}

		public override void Update()
		{
			if(parent.isSuppressedCompletely)
			    return;

    		var spicePosition = CheckAnimationSources();

			if (spicePosition != null)
			{
				var spiceChannel = spicePosition.positionData;

				if (spiceChannel.isActive)
				{
					var dt = DeltaTimeManager.dt;

					_pointTimer -= dt;

					var firstPointInRange = numOfActivePoints == 0;

					// True only when the current direction and the one stored at the last put have
					// opposite signs.
					var timeDirectionChange = TimeManager.Get().timeDirection * lastPutTimeDirection < 0;

					var curvatureDependentPutDown = DetermineIfEnoughCurvatureHasPassed();

					var timeDependentPutDown = timeLength > 0 && _pointTimer <= 0;

					// A put happens on an empty trail, a direction flip, enough elapsed internal
					// time, an expired timer, or always when alwaysReset is set.
					if (firstPointInRange || timeDirectionChange || curvatureDependentPutDown || timeDependentPutDown || alwaysReset)
					{
						if (alwaysReset)
						    ResetTrail();
                        else if (doRedrawTrailOnTimeDirectionChange)
                        {
                            if (timeDirectionChange)
						        ResetTrail();
                        }

						PutDownAPoint(spicePosition, spiceChannel);
						_pointTimer = timeLength;
					}
				}
			}
		}

		[ExposedFunction]
		public void ResetTrail()
		{
			// Emptying the count makes the next Update put a point at once. The infinite marker
			// makes that put backfill as far as the spline and buffer allow: minus infinity
			// samples backward from now, plus infinity samples forward.
			numOfActivePoints = 0;

			if ((TimeManager.Get().timeDirection >= 0) || onlyResetInPositiveTime)
				lastPutInternalTime = Double.NegativeInfinity;
			else
				lastPutInternalTime = Double.PositiveInfinity;
		}

		[ExposedFunction]
		public void ResetTrailToTime(double time)
		{
            // Updates lastAnimationSourceIndex first, which may itself reset the trail.
            CheckAnimationSources();

			numOfActivePoints = 0;
			// Puts the last-put marker just below time, so the next put backfills from the current
			// time back to it.
			lastPutInternalTime = time - double.Epsilon;
		}

		/// <summary>
		/// True when internal time has moved, in either direction, more than one sample step since
		/// the last put. Example: interval length 3600 with 8 points per spline gives a step of
		/// 450, so a put is due once 451 has passed.
		/// </summary>
		private bool DetermineIfEnoughCurvatureHasPassed()
		{
			if ((lastStartDataPoint != null) && (lastEndDataPoint != null))
			{
				var currInternalTime = TimeManager.Get().time;

				var timeChange = currInternalTime - lastPutInternalTime;

				var accuracy = lastStartDataPoint.interval.length / pointsPerSpline;

				return Math.Abs(timeChange) > accuracy;
			}

			return false;
		}

        /// <summary>
        /// Keeps the vector's direction but rescales it to 1.005 times the distance the origin
        /// body's reference ellipsoid gives for it, so the point sits just outside that ellipsoid.
        /// </summary>
        private Vector3d GroundProjectedLocalVector(Vector3d localVector)
        {
            var body = originParent.GetSpheroidBody();

            var origDist = body.referenceEllipsoid.CentricVectorToCentricRadius(localVector);
            
            var groundedVector = localVector.normalized*(origDist*1.005);

            return groundedVector;
        }

		/// <summary>
		/// Slot 0 holds the current position rotated into originParent's local frame; the populate
		/// methods add spline samples between now and the last put at slots 1 and up. The buffer is
		/// handed over in reverse, so the current position ends at pointIndex.
		/// </summary>
		private void PutDownAPoint(SpicePosition spicePosition, AnimationChannel spiceChannel)
		{
			var currRealTime = DeltaTimeManager.propogatedRealTime;
			var currInternalTime = TimeManager.Get().time;

			var localPointBuffer = GetPointBuffer();

			var bufferIndex = 0;

            if(projectToGround)
                PutPointIntoBuffer(ref localPointBuffer, bufferIndex, GroundProjectedLocalVector(Vector3d.InverseTransformAsDirection(originParent.transform.rotation, parent.localPosition)), currRealTime);
            else
			    PutPointIntoBuffer(ref localPointBuffer, bufferIndex, Vector3d.InverseTransformAsDirection(originParent.transform.rotation, parent.localPosition), currRealTime);

			// Without both bracketing data points only the current position is stored.
			var channelHasValidDataPoints = ((spiceChannel.lastStartDataPoint != null) &&
			                                 (spiceChannel.lastEndDataPoint != null));

			if (channelHasValidDataPoints)
			{
				// Compared with the last put rather than with the global direction, so a
				// minus-infinity reset marker always takes the forward path.
				var goingForwardInTime = (currInternalTime - lastPutInternalTime) >= 0;

				if (goingForwardInTime)
				{
					PopulateSubFrameBufferByGoingForwardInTime(ref localPointBuffer, ref bufferIndex, spicePosition, spiceChannel);
				}
				else
				{
					PopulateSubFrameBufferByGoingBackwardInTime(ref localPointBuffer, ref bufferIndex, spicePosition, spiceChannel);
				}
			}

			TransferBufferToTrailArray(ref localPointBuffer, bufferIndex);

			RememberPutParameters(spiceChannel);
		}

		private Point[] GetPointBuffer()
		{
			// Grows only when too small, so a smaller trail reuses a larger buffer.
			if (globalPointBuffer == null)
			{
				globalPointBuffer = new Point[numOfPoints];
			}
			else if (globalPointBuffer.Length < numOfPoints)
			{
				globalPointBuffer = new Point[numOfPoints];
			}

			return globalPointBuffer;
		}

		private void PutPointIntoBuffer(ref Point[] localPointBuffer, int index, Vector3d position, float realTime)
		{
			localPointBuffer[index].position = position;
			localPointBuffer[index].realTimeLaidDown = realTime;
		}

        /// <summary>
        /// Set by RecordOrientationData during sampling and read right after to rotate each sample.
        /// </summary>
        private Quaternion frameRotation;

		/// <summary>
		/// Callback for the orientation channel's Update; stores the interpolated orientation, and
		/// keeps the previous value when either data point is null.
		/// </summary>
		public void RecordOrientationData(AnimationDataPoint dataPoint, AnimationDataPoint nextDataPoint, double parameter)
		{
			var quatDataPoint = (AnimationDataPointOri)dataPoint;
			var quatNextDataPoint = (AnimationDataPointOri)nextDataPoint;

			if ((quatDataPoint != null) && (quatNextDataPoint != null))
			{
				frameRotation = quatDataPoint.GetOrientation(quatNextDataPoint, parameter);
			}
		}

		/// <summary>
		/// Steps back from the current time by interval length divided by pointsPerSpline until it
		/// passes the last put or the buffer fills. Example: last put 1000, now 2000, step 450
		/// gives samples 1550 and 1100, then 650 stops the loop, leaving bufferIndex at 2.
		/// </summary>
		private void PopulateSubFrameBufferByGoingForwardInTime(ref Point[] localPointBuffer, ref int bufferIndex, SpicePosition spicePosition, AnimationChannel spiceChannel)
		{
			var currRealTime = DeltaTimeManager.propogatedRealTime;

			var currInternalTime = TimeManager.Get().time;

			var putIndexSpanInRealSeconds = currRealTime - lastPutRealTime;

			var putIndexSpanInInternalTime = currInternalTime - lastPutInternalTime;

			var currParamTime = currInternalTime;

			var currStartDataPoint = spiceChannel.lastStartDataPoint as AnimationDataPointPos;
			var currEndDataPoint = spiceChannel.lastEndDataPoint as AnimationDataPointPos;

			var orientationChannel = ((originParent.orientationAnimationSource as SpiceOrientation).orientationData);

			// Capping bufferIndex below numOfPoints - 1 keeps the write at bufferIndex + 1 inside
			// the buffer.
			while (currParamTime > lastPutInternalTime && bufferIndex < numOfPoints - 1)
			{
				var deltaTime = currStartDataPoint.interval.length/pointsPerSpline;
				// A minimum step of 1 stops very short intervals from producing runs of
				// near-identical samples.
				if (deltaTime < 1)
					deltaTime = 1;

				currParamTime -= deltaTime;

				if (currParamTime < lastPutInternalTime)
					break;

				var lastStartCheck = false;
				// A step past the start of the current interval is clamped to that start
				// (parameter 0), and the loop then moves to the previous data point.
				if (currParamTime < currStartDataPoint.interval.start)
				{
					currParamTime = currStartDataPoint.interval.start;
					lastStartCheck = true;
				}
				var parameter = (currParamTime - currStartDataPoint.interval.start)/
				                currStartDataPoint.interval.length;

                var position = currStartDataPoint.GetPosition(currEndDataPoint, parameter);

				// Real time is interpolated linearly across the put span. Example: last put at
				// real time 10, now 11, and internal times 1000 to 2000 give the 1550 sample a
				// time of 10.55.
				var currPutIndexInSeconds =
					lastPutRealTime +
					(float) ((currParamTime - lastPutInternalTime)/putIndexSpanInInternalTime)*putIndexSpanInRealSeconds;

				bufferIndex++;

                position = position + spicePosition.offset;
                
                // Evaluates the origin's orientation at the sample time so each sample is rotated
                // by the frame as it was then.
                orientationChannel.Update(false, currParamTime, 0, RecordOrientationData);

                if(projectToGround)
                    PutPointIntoBuffer(ref localPointBuffer, bufferIndex, GroundProjectedLocalVector(Vector3d.InverseTransformAsDirection(frameRotation, position)), currPutIndexInSeconds);
                else
				    PutPointIntoBuffer(ref localPointBuffer, bufferIndex, Vector3d.InverseTransformAsDirection(frameRotation, position), currPutIndexInSeconds);

				if (lastStartCheck)
				{
					currEndDataPoint = currStartDataPoint;
					// Runs out of data when no earlier sibling exists, which ends the backfill.
					currStartDataPoint = currStartDataPoint.GetSiblingDataPoint(-1);

					if (currStartDataPoint == null)
						break;
				}
			}
		}

		/// <summary>
		/// Mirror of the forward method: steps forward from now toward the later last-put time,
		/// clamps at interval ends and advances to the next data point.
		/// </summary>
		private void PopulateSubFrameBufferByGoingBackwardInTime(ref Point[] localPointBuffer, ref int bufferIndex, SpicePosition spicePosition, AnimationChannel spiceChannel)
		{
			var currRealTime = DeltaTimeManager.propogatedRealTime;
			var currInternalTime = TimeManager.Get().time;

			var putIndexSpanInRealSeconds = currRealTime - lastPutRealTime;

			// Reversed so the span is positive while time runs backward.
			var putIndexSpanInInternalTime = lastPutInternalTime - currInternalTime;

			var currParamTime = currInternalTime;

			var currStartDataPoint = spiceChannel.lastStartDataPoint as AnimationDataPointPos;
			var currEndDataPoint = spiceChannel.lastEndDataPoint as AnimationDataPointPos;

            var orientationChannel = ((originParent.orientationAnimationSource as SpiceOrientation).orientationData);

			while (currParamTime < lastPutInternalTime && bufferIndex < numOfPoints - 1)
			{
				var deltaTime = currStartDataPoint.interval.length/pointsPerSpline;
				if (deltaTime < 1)
					deltaTime = 1;

				currParamTime += deltaTime;

				if (currParamTime > lastPutInternalTime)
					break;

				var lastStartCheck = false;
				// Clamped to the interval end, after which the loop moves on to the next data
				// point.
				if (currParamTime > currStartDataPoint.interval.end)
				{
					currParamTime = currStartDataPoint.interval.end;
					lastStartCheck = true;
				}

				var parameter = (currParamTime - currStartDataPoint.interval.start)/
				                currStartDataPoint.interval.length;

				var position = currStartDataPoint.GetPosition(currEndDataPoint, parameter);

				var currPutIndexInSeconds =
					lastPutRealTime +
					(float) ((lastPutInternalTime - currParamTime)/putIndexSpanInInternalTime)*putIndexSpanInRealSeconds;

				bufferIndex++;

				position = position + spicePosition.offset;

                orientationChannel.Update(false, currParamTime, 0, RecordOrientationData);

                if(projectToGround)
                    PutPointIntoBuffer(ref localPointBuffer, bufferIndex, GroundProjectedLocalVector(Vector3d.InverseTransformAsDirection(frameRotation, position)), currPutIndexInSeconds);
                else
				    PutPointIntoBuffer(ref localPointBuffer, bufferIndex, Vector3d.InverseTransformAsDirection(frameRotation, position), currPutIndexInSeconds);

				if (lastStartCheck)
				{
					currStartDataPoint = currEndDataPoint;
					currEndDataPoint = currEndDataPoint.GetSiblingDataPoint(1);

					if (currEndDataPoint == null)
						break;
				}
			}
		}

		/// <summary>
		/// Walks the buffer from the highest slot to slot 0, so the oldest sample is added first
		/// and the current position last.
		/// </summary>
		private void TransferBufferToTrailArray(ref Point[] localPointBuffer, int bufferIndex)
		{
			for (var i = bufferIndex; i >= 0; i--)
			{
				AddPointToTrailArray(localPointBuffer[i]);
			}
		}

		/// <summary>
		/// These values set where the next sampling span starts and what the curvature test
		/// measures against.
		/// </summary>
		private void RememberPutParameters(AnimationChannel spiceChannel)
		{
			lastPutRealTime = DeltaTimeManager.propogatedRealTime;
			lastPutInternalTime = TimeManager.Get().time;
			lastPutTimeDirection = TimeManager.Get().timeDirection;

			lastStartDataPoint = spiceChannel.lastStartDataPoint as AnimationDataPointPos;
			lastEndDataPoint = spiceChannel.lastEndDataPoint as AnimationDataPointPos;
		}

		private void AddPointToTrailArray(Point point)
		{
			// Example with 64 slots: after slot 63 the index wraps to 0 and overwrites the oldest
			// point, while the count stays at 64.
			pointIndex = (pointIndex + 1)%_numOfPoints;

			pointArray[pointIndex] = point;

			if (numOfActivePoints < _numOfPoints)
				numOfActivePoints++;
		}

		/// <summary>
		/// Post-camera update. Basically the last thing to happen in a frame.
		/// </summary>
		/// <param name="explorerCamera">The camera rendering this object.</param>
		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if(!doRender)
				return;

			// The right eye reads and updates its stereo partner's state, so both eyes share one
			// fade.
			var camera = explorerCamera.isUsingStereoscopic && !explorerCamera.isLeftEye
				               ? explorerCamera.stereoPartner
				               : explorerCamera;
			UpdateAlpha(camera);
			RenderTrail(explorerCamera);
		}

		public override void Hide()
		{
			renderer.enabled = false;
			base.Hide();
		}

		/// <summary>
		/// Moves alpha toward color.a when trails are shown, or toward 0 when they are not.
		/// Example: fadeSpeed 10 and dt 0.016 give a blend factor of 0.16, so from 0 toward 0.5 it
		/// reaches 0.08 after one frame.
		/// </summary>
		private void UpdateAlpha(Camera.Camera explorerCamera)
		{
			var dt = DeltaTimeManager.dt;

			var thisAlpha = alpha[explorerCamera];
			// Get variables that can disable a trail.
			var isVisibleOnTrails = explorerCamera.settings.doShowTrails;
			if (!parent.animationIsActive)
				isVisibleOnTrails = false;
			if (parent.isSuppressed[explorerCamera])
				isVisibleOnTrails = false;
		    var isInShadow = false;
			if (isInShadow)
				isVisibleOnTrails = false;

			if (isVisibleOnTrails)
			{
				// Highlighted or selected parents snap straight to full opacity instead of fading.
				if (parent.isHighlighted[explorerCamera] || SelectionManager.Get().selected == parent)
					thisAlpha = 1;
				else
					thisAlpha = Mathf.Lerp(thisAlpha, color.a, fadeSpeed*dt);
			}
			else
				thisAlpha = Mathf.Lerp(thisAlpha, 0, fadeSpeed*dt);

			alpha[explorerCamera] = thisAlpha;
		}

		private void RenderTrail(Camera.Camera explorerCamera)
		{
			// Stereo cameras share the alpha state as in UpdateAlpha, but viewport and settings
			// come from the camera actually rendering.
			var camera = explorerCamera.isUsingStereoscopic && !explorerCamera.isLeftEye
				             ? explorerCamera.stereoPartner
				             : explorerCamera;

			var thisAlpha = alpha[camera];

			renderer.enabled = false;

			// Check if this trail must be rendered at all...
			if (isActive)
			{
				if (parent.isUnapproachable)
					thisAlpha *= explorerCamera.settings.disabledAlphaModifier;

				// At least 4 points are needed because the end normal below reads verts[6].
				if (thisAlpha < 0.01f || numOfActivePoints < 4)
					return;
			}
			else
				return;

			renderer.enabled = true;

			var col = color;

			col.a = thisAlpha;

			renderer.material.SetColor("_Color", col);

			// Two vertices per point, split to either side by the shader through tangent z of -1
			// and 1; pair 0/1 is the live current position and pairs 1..n are the stored points,
			// newest first.
			verts = new Vector3[(numOfActivePoints + 1)*2];

			var triangles = new int[(numOfActivePoints + 1)*2*3];
			// When a point was put this frame, the newest stored point is that same current
			// position, so the zero-length segment from pair 0 is skipped. Unfilled triangle
			// entries stay 0.
			if (lastPutRealTime == DeltaTimeManager.propogatedRealTime)
			{
				for (var i = 0; i < numOfActivePoints - 1; i++)
				{
					triangles[i*6] = ((i + 1)*2);
					triangles[i*6 + 1] = ((i + 2)*2);
					triangles[i*6 + 2] = ((i + 1)*2 + 1);

					triangles[i*6 + 3] = ((i + 1)*2 + 1);
					triangles[i*6 + 4] = ((i + 2)*2);
					triangles[i*6 + 5] = ((i + 2)*2 + 1);
				}
			}
			else
			{
				for (var i = 0; i < numOfActivePoints; i++)
				{
					triangles[i*6] = (i*2);
					triangles[i*6 + 1] = ((i + 1)*2);
					triangles[i*6 + 2] = (i*2 + 1);

					triangles[i*6 + 3] = (i*2 + 1);
					triangles[i*6 + 4] = ((i + 1)*2);
					triangles[i*6 + 5] = ((i + 1)*2 + 1);
				}
			}

			renderer.material.SetColor("_Color", col);

			var normals = new Vector3[verts.Length];
			var tangents = new Vector4[verts.Length];

			renderer.material.SetVector("_TransformOrigin", (Vector3)(originParent.worldPosition - explorerCamera.transformOrigin));

			// .5f because the texture tops out at transparent every time it restarts.
			var thicknessMod = 2*.5f;

			// The w component converts thickness into a screen-relative width using viewport
			// height and the tangent of half the field of view.
			renderer.material.SetVector(
				"_RenderParams", new Vector4(DeltaTimeManager.propogatedRealTime,
				                             timeLength,
				                             numOfActivePoints,
				                             thicknessMod*thickness/
				                             (explorerCamera.pixelViewport.height)/
				                             Mathf.Tan((explorerCamera.fieldOfView)/2f*Mathf.Deg2Rad)*.5f));

			// Drawing starts at the newest point and walks back.
			var pointArrayIndex = pointIndex;

            if (projectToGround)
            {
                verts[0] = verts[1] = GroundProjectedLocalVector(parent.localPosition);
            }
            else
            {
                verts[0] = verts[1] = parent.worldPosition - originParent.worldPosition;
            }
			// Tangent x carries the point index, y its lay-down real time and z the ribbon side;
			// the head uses index 0 and the current time.
			tangents[0] = new Vector3(0, DeltaTimeManager.propogatedRealTime, -1);
			tangents[1] = new Vector3(0, DeltaTimeManager.propogatedRealTime, 1f);
			var lastVert = verts[0];

			for (var i = 1; i < numOfActivePoints + 1; i++)
			{
				var point = pointArray[pointArrayIndex];

				verts[i*2] = verts[i*2 + 1] = Vector3d.TransformAsDirection(originParent.transform.rotation, point.position);

				// Near-duplicate points reuse the last vertex at least 0.01 away, so the normal
				// still carries a usable preceding position.
				if ((verts[((i - 1)*2)] - verts[i*2]).magnitude >= 0.01f)
				{
					lastVert = verts[((i - 1)*2)];
				}

				normals[i*2] = normals[i*2 + 1] = lastVert;

				tangents[i*2] = new Vector3(i, point.realTimeLaidDown, -1);
				tangents[i*2 + 1] = new Vector3(i, point.realTimeLaidDown, 1f);

				pointArrayIndex = (pointArrayIndex - 1 < 0) ? _numOfPoints - 1 : pointArrayIndex - 1;
			}

			// The first drawn pair has no predecessor, so its normal is extrapolated from the next
			// two vertices.
			if (lastPutRealTime == DeltaTimeManager.propogatedRealTime)
			{
				normals[2] = normals[3] = verts[4] - verts[6] + verts[2];
			}
			else
			{
				normals[0] = normals[1] = verts[2] - verts[4] + verts[0];
			}

			mesh.vertices = verts;
			mesh.normals = normals;
			mesh.tangents = tangents;
			mesh.triangles = triangles;

			// Very large bounds keep the mesh from being culled, since the trail can extend far
			// from the origin.
			mesh.bounds = new Bounds(originParent.transform.position, new Vector3(1e12f, 1e12f, 1e12f));
		}

		/// <summary>
		/// A stored trail sample: position in originParent's unrotated frame plus the real time it
		/// represents.
		/// </summary>
		private struct Point
		{
			public Vector3d position;

			public float realTimeLaidDown;
		}
	}
}
