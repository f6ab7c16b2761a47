/*
 * Keeps a fading trail of past positions behind a system object that follows a SPICE position
 * animation, and draws it as a ribbon mesh. Update picks the active position source and decides
 * when to lay down points. PutDownAPoint fills a scratch buffer with the current position plus
 * spline positions sampled back to the previous put, then appends them oldest-first to a
 * fixed-size ring. PostCameraUpdate fades a per-camera alpha, and RenderTrail rebuilds vertices,
 * neighbour positions, tangents and indices from that ring, newest first, for the material's
 * shader. The two halves share pointArray, pointIndex, numOfActivePoints and lastPutRealTime.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using EcmaScript;
using Explorer.Utility;
using Common.Xml;
using Common.Time;
using Explorer;
using Explorer.Objects;
using Explorer.Animation;
using Explorer.Animation.Spice;

namespace Explorer.Objects
{
    public class Trail : Component
    {
        /// <summary>
        /// When true, a flip in the sign of time direction clears the trail before the next point
        /// is put down.
        /// </summary>
        [ExposedMember] public bool doRedrawTrailOnTimeDirectionChange = false;
        /// <summary>
        /// When true, Update puts a point on every active frame and clears the trail first, so only
        /// the latest batch of points remains.
        /// </summary>
        [ExposedMember] public bool alwaysReset = false;
        /// <summary>
        /// Makes ResetTrail restart from negative infinity even while time runs backward, so the
        /// next put takes the forward branch.
        /// </summary>
        [ExposedMember] public bool onlyResetInPositiveTime = false;
        /// <summary>
        /// Real seconds between timer-driven puts, also passed to the shader. At zero or below the
        /// timer never triggers a put.
        /// </summary>
        [ExposedMember] public float timeLength = 60f;

        /// <summary>
        /// Fixed at construction because it sizes pointArray; it has no setter.
        /// </summary>
        int _numOfPoints = 64;
        int _pointsPerSpline = 8;
        [ExposedMember] public int numOfPoints { get { return _numOfPoints; }}
        /// <summary>
        /// Clamped to at least 1 because it divides spline interval lengths.
        /// </summary>
        [ExposedMember] public int pointsPerSpline { get { return _pointsPerSpline; } set { _pointsPerSpline = value < 1 ? 1 : value; }}

        /// <summary>
        /// The alpha here is the faded-to target when the trail is shown but not highlighted.
        /// </summary>
        [ExposedMember] public Color color = new Color(1f, 1f, 1f, 0.5f);
        /// <summary>
        /// Multiplies dt as the Lerp factor. Any product of 1 or more snaps alpha to its target in
        /// one frame.
        /// </summary>
        [ExposedMember] public float fadeSpeed = 10.0f;
        [ExposedMember] public float thickness = 0.75f;

        public override string TypeName()
        {
            return "Trail";
        }            

        /// <summary>
        /// Returns null without a parent, with fewer than 4 points, or with pointsPerSpline below
        /// 1. For example, numOfPoints="3" yields no trail at all.
        /// </summary>
        public static Trail Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {            
            string _id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
            int _numOfPoints = XmlParser.ParseIntAttribute("numOfPoints", rootElem, 64);
            int _pointsPerSpline = XmlParser.ParseIntAttribute("pointsPerSpline", rootElem, 8);
            if (parentSystemObject != null && _numOfPoints > 3 && _pointsPerSpline > 0)
            {
                Trail trail = new Trail(parentSystemObject, _id, _numOfPoints, _pointsPerSpline);
                trail.Parse(rootElem);
                return trail;
            }
            return null;
        }

        /// <summary>
        /// Each attribute falls back to the current value, so missing attributes keep the field
        /// defaults. Point counts are read only by the static Parse, since the ring is already
        /// sized.
        /// </summary>
        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
                doRedrawTrailOnTimeDirectionChange = XmlParser.ParseBoolAttribute("doRedrawTrailOnTimeDirectionChange", rootElem, doRedrawTrailOnTimeDirectionChange);
                alwaysReset = XmlParser.ParseBoolAttribute("alwaysReset", rootElem, alwaysReset);
                timeLength = XmlParser.ParseFloatAttribute("timeLength", rootElem, timeLength);

                color = XmlParser.ParseColorAttribute("color", rootElem, color);
                thickness = XmlParser.ParseFloatAttribute("thickness", rootElem, thickness);

                base.Parse(rootElem);
            }
        }

        // Disposable objects
        float _pointTimer = 0.0f;
        /// <summary>
        /// One alpha per camera, so each view fades independently.
        /// </summary>
        Explorer.Camera.DependentState<float> alpha = null;
        /// <summary>
        /// Starts at -1 so the first AddPointToTrailArray writes slot 0.
        /// </summary>
        int pointIndex = -1;
        Point[] pointArray = null;
        /// <summary>
        /// Negative infinity means no point yet. ResetTrail rewrites this time sentinel to pick the
        /// direction of the next backfill.
        /// </summary>
        float lastPutRealTime = float.NegativeInfinity;
        double lastPutInternalTime = double.NegativeInfinity;
        /// <summary>
        /// Starts at -1 so the first source found in Update triggers a reset.
        /// </summary>
        int lastAnimationSourceIndex = -1;
        int numOfActivePoints = 0;
        /// <summary>
        /// Zero makes the direction-change product zero, so no flip is detected before the first
        /// put.
        /// </summary>
        double lastPutTimeDirection = 0.0;
        /// <summary>
        /// Spline data points active at the last put; DetermineIfEnoughCurvatureHasPassed uses them
        /// for its threshold.
        /// </summary>
        AnimationDataPointPos lastStartDataPoint = null;        
        AnimationDataPointPos lastEndDataPoint = null;        
        GameObject gameObject = null;
        MeshFilter meshFilter = null;
        Mesh mesh = null;
        public MeshRenderer renderer = null;

        /// <summary>
        /// The point count the mesh arrays were last sized for; CheckBuffers compares it with
        /// numOfActivePoints.
        /// </summary>
        int allocpoints = 0;
        /// <summary>
        /// Records which index layout is in indicies: true for the layout that skips the head quad.
        /// </summary>
        bool lastTimeIsRealTime = false;
        Vector3[] verts = null;
        int[] indicies = null;
        Vector3[] normals = null;
        Vector4[] tangents = null;

        /// <summary>
        /// Requires parent.gameObject to exist, since the trail object is named after it.
        /// </summary>
        public Trail(SystemObject parent, string id, int numOfPoints, int pointsPerSpline)
            : base(parent, id) 
        {
            _numOfPoints = numOfPoints;
            _pointsPerSpline = pointsPerSpline;

            alpha = new Explorer.Camera.DependentState<float>(0);

            pointArray = new Point[this._numOfPoints];

            // Create Trail GameObject
            gameObject = new GameObject(this.parent.gameObject.name + " Trail");
            meshFilter = gameObject.AddComponent<MeshFilter>();
            mesh = meshFilter.mesh;
            renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.material = new Material(TrailMaterial.TrailMaterialString);
        }

        /// <summary>
        /// A trail sample: its position and the real time it was laid down. The shader receives
        /// that time through the tangents.
        /// </summary>
        private struct Point
        {
            public Vector3d position;
            public float realTimeLaidDown;
        }
        
        /// <summary>
        /// The Unity objects are destroyed on both dispose paths. Managed references are cleared
        /// only when disposing is true, and the base class is called either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(!disposed)
            {
                UnityEngine.Object.Destroy(renderer);
                UnityEngine.Object.Destroy(mesh);
                UnityEngine.Object.Destroy(meshFilter);
                UnityEngine.Object.Destroy(gameObject);

                if (disposing)
                {
                    alpha = null;
                    pointArray = null;
                    lastStartDataPoint = null;
                    lastEndDataPoint = null;

                    verts = null;
                    indicies = null;
                    normals = null;
                    tangents = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs only while the parent is not fully suppressed. A point is put down only when an
        /// enabled, valid SPICE source covers the current time and its channel is active.
        /// </summary>
        public override void Update()
        {
            if (!parent.isSuppressedCompletely)
            {
                double internalTime = TimeManager.Get().time;

                SpicePosition referencedPositionAnimation = null;

                // We reverse the order of evalutation so that the ids are sorted from top to bottom, or in order of least favor to most favor
                for (int i = parent.positionAnimationSources.Length - 1; i >= 0 ; i--)
                {
                    SpicePosition positionAnimation = (parent.positionAnimationSources[i] as SpicePosition);

                    // The current time must lie inside the forced coverage window, inclusive at
                    // both ends.
                    if (positionAnimation != null && positionAnimation.isEnabled && positionAnimation.isValidInTime && internalTime >= positionAnimation.forcedCoverageStart && internalTime <= positionAnimation.forcedCoverageEnd)
                    {
                        // We've found the referenced position animation, reset the trail if it's different from the last one
                        if (lastAnimationSourceIndex != i)
                        {
                            // Switching to a different source discards the old points, since they
                            // came from another path.
                            ResetTrail();
                        }
                        lastAnimationSourceIndex = i;
                        referencedPositionAnimation = positionAnimation;
                        break;
                    }
                }

                if (referencedPositionAnimation != null)
                {
                    AnimationChannel spiceChannel = referencedPositionAnimation.positionData;

                    if (spiceChannel.isActive)
                    {
                        // The timer counts down in real time and is refilled with timeLength after
                        // every put.
                        float dt = Common.Time.DeltaTimeManager.dt;
                        _pointTimer -= dt;

                        bool hasNoPointsLaidDown = numOfActivePoints == 0;
                        // A flip shows as a negative product. A direction of zero on either side
                        // never counts as a flip.
                        bool timeDirectionHasChanged = TimeManager.Get().timeDirection * lastPutTimeDirection < 0d;
                        bool enoughCurvatureHasPassed = DetermineIfEnoughCurvatureHasPassed();
                        bool hasPriorityToLayDownTrailPoint = timeLength > 0f && _pointTimer <= 0f;

                        // Any one trigger lays down a point; the reset below applies only under
                        // the two options.
                        if (hasNoPointsLaidDown || timeDirectionHasChanged || enoughCurvatureHasPassed || hasPriorityToLayDownTrailPoint || alwaysReset)
                        {
                            if (alwaysReset || (doRedrawTrailOnTimeDirectionChange && timeDirectionHasChanged))
                            {
                                ResetTrail();
                            }

                            PutDownAPoint(referencedPositionAnimation, spiceChannel);
                            _pointTimer = timeLength;
                        }
                    }
                }
            }
        }

        [ExposedFunction]
        public void ResetTrail()
        {
            numOfActivePoints = 0;
            if (TimeManager.Get().timeDirection >= 0 || onlyResetInPositiveTime)
            {
                lastPutInternalTime = double.NegativeInfinity;
            }
            else
            {
                // Time is running backward, start from the other end
                lastPutInternalTime = double.PositiveInfinity;
            }
        }


        /// <summary>
        /// Example: an interval length of 3600 with pointsPerSpline 8 gives a threshold of 450. A
        /// point is due once the current time is more than 450 from the last put, in either
        /// direction. After a reset the difference is infinite, so this returns true once data
        /// points exist.
        /// </summary>
        private bool DetermineIfEnoughCurvatureHasPassed()
        {
            if (lastStartDataPoint != null && lastEndDataPoint != null)
            {
                double internalTime = TimeManager.Get().time;
                double deltaTime = internalTime - lastPutInternalTime;

                // We want to use the start data point spline length.
                // The other one might be at the beginning of the data and our timeslider might be starting off at the beginning.
                double dataIntervalLength = lastStartDataPoint.interval.length;
                double lengthThreshold = dataIntervalLength / pointsPerSpline;
                return Math.Abs(deltaTime) > lengthThreshold;
            }
            return false;
        }

        /// <summary>
        /// Slot 0 of the buffer holds the current position at the current real time. Slots 1 and up
        /// hold samples stepping from now back toward the last put. The transfer reverses them, so
        /// the current position lands last and becomes the ring's newest point.
        /// </summary>
        private void PutDownAPoint(SpicePosition spicePosition, AnimationChannel spiceChannel)
        {
            // Real time values
            float realTime = DeltaTimeManager.propogatedRealTime;
            double internalTime = TimeManager.Get().time;
            
            // Grab pointBuffer
            Point[] localPointBuffer = GetPointBuffer();
            int bufferIndex = 0;

            // Adds the current position to the point buffer
            PutPointIntoBuffer(ref localPointBuffer, bufferIndex, parent.localPosition, realTime);

            // In the case that a channel is active, we have to add a subframe to the point buffer which is a reincarnation of this position without the current position
            bool hasLastDataPoints = spiceChannel.lastStartDataPoint != null && spiceChannel.lastEndDataPoint != null;
            if (hasLastDataPoints)
            {
                // Equal times take the forward branch, where the loop condition fails at once, so
                // no subframes are added.
                bool hasMovedForwardThroughInternalTime = internalTime - lastPutInternalTime >= 0d;
                if (hasMovedForwardThroughInternalTime)
                {
                    PopulateSubFrameBufferByGoingForwardInTime(ref localPointBuffer, ref bufferIndex, spicePosition, spiceChannel);
                }
                else // We've moved backward in time, we need to accurately add the buffer points
                {
                    PopulateSubFrameBufferByGoingBackwardInTime(ref localPointBuffer, ref bufferIndex, spicePosition, spiceChannel);
                }
            }

            // Now we flush the points in the buffer from first to last into the trail array
            TransferBufferToTrailArray(ref localPointBuffer, bufferIndex);

            // Lastly, we save all the put state variables for next point outside of subpoints.
            RememberPutParameters(spiceChannel);
        }

        /// <summary>
        /// The buffer is static, shared by every Trail, and grown to the largest numOfPoints seen;
        /// it never shrinks. Its contents mean something only during one PutDownAPoint call, which
        /// fills and drains it.
        /// </summary>
        private Point[] GetPointBuffer()
        {
            if (Trail.globalPointBuffer == null)
            {
                Trail.globalPointBuffer = new Point[numOfPoints];
            }
            else if (Trail.globalPointBuffer.Length < numOfPoints)
             {
                 Trail.globalPointBuffer = new Point[numOfPoints];
             }
            return Trail.globalPointBuffer;
        }

        private void PutPointIntoBuffer(ref Point[] localPointBuffer, int index, Vector3d position, float realTime)
        {
            localPointBuffer[index].position = position;
            localPointBuffer[index].realTimeLaidDown = realTime;
        }

        private static Point[] globalPointBuffer = null;

        /// <summary>
        /// Steps the horizon from now back toward lastPutInternalTime in steps of interval length /
        /// pointsPerSpline, at least 1. Example: interval start 1000, length 800, 8 per spline
        /// gives a step of 100. With now at 1250 and the last put at 1020, samples fall at 1150 and
        /// 1050. The next step, 950, is below 1020 and stops the loop.
        /// </summary>
        private void PopulateSubFrameBufferByGoingForwardInTime(ref Point[] localPointBuffer, ref int bufferIndex, SpicePosition spicePosition, AnimationChannel spiceChannel)
        {        
            // Real time values
            float realTime = DeltaTimeManager.propogatedRealTime;
            float rtdt = realTime - lastPutRealTime;

            // Internal time values
            double internalTime = TimeManager.Get().time;
            double itdt = internalTime - lastPutInternalTime;

            // Reset our horizon item
            double uncompletedInternalTimeHorizon = internalTime;

            // Retain a local copy of the start and end data points
            AnimationDataPointPos startDataPoint = spiceChannel.lastStartDataPoint as AnimationDataPointPos;
            AnimationDataPointPos endDataPoint = spiceChannel.lastEndDataPoint as AnimationDataPointPos;

            // Flood fill buffer with positions from the last place a point was put to where we are now
            while (uncompletedInternalTimeHorizon > lastPutInternalTime && bufferIndex < numOfPoints - 1)
            {
                // Calculate length of this spline subsegment, make it at least one second, we don't want any overflow
                double internalTimeDifferentialPerSubframe = startDataPoint.interval.length / pointsPerSpline;
                if (internalTimeDifferentialPerSubframe < 1d)
                {
                    internalTimeDifferentialPerSubframe = 1d;
                }
                uncompletedInternalTimeHorizon -= internalTimeDifferentialPerSubframe;

                // Check to see if we've exhausted our needs
                if (uncompletedInternalTimeHorizon < lastPutInternalTime) { break; }

                // We might have moved to a different spline, determine if that's the case
                bool splineHasChanged = false;
                // Crossing the spline start clamps the sample onto that knot. The next iteration
                // then uses the previous spline and its own step length.
                if (uncompletedInternalTimeHorizon < startDataPoint.interval.start)
                {
                    uncompletedInternalTimeHorizon = startDataPoint.interval.start;
                    splineHasChanged = true;
                }

                double segment = (uncompletedInternalTimeHorizon - startDataPoint.interval.start) / startDataPoint.interval.length;
                Vector3d position = startDataPoint.GetPosition(endDataPoint, segment);

                // Maps the horizon linearly from 0 at the last put to 1 at now. In the example
                // above, 1150 gives (1150 - 1020) / 230 ≈ 0.57 of the real time that has passed.
                double fraction = (uncompletedInternalTimeHorizon - lastPutInternalTime) / itdt;
                float realTimeOfDataPoint = lastPutRealTime + (float)fraction * rtdt;

                bufferIndex++;
                PutPointIntoBuffer(ref localPointBuffer, bufferIndex, position + spicePosition.offset, realTimeOfDataPoint);
                
                // We slide horizon over only if we need to pick one more point
                if (splineHasChanged)
                {
                    // Moves one spline earlier; a null sibling means the start of the data, so
                    // sampling stops.
                    endDataPoint = startDataPoint;
                    startDataPoint = startDataPoint.GetSiblingDataPoint(-1);

                    if (startDataPoint == null) { break; }
                }
            }
        }

        /// <summary>
        /// Mirror of the forward fill for time running backward. The horizon climbs from now toward
        /// the later lastPutInternalTime, clamps at the interval end, and moves to the next sibling
        /// spline.
        /// </summary>
        private void PopulateSubFrameBufferByGoingBackwardInTime(ref Point[] localPointBuffer, ref int bufferIndex, SpicePosition spicePosition, AnimationChannel spiceChannel)
        {        
            // Real time values
            float realTime = DeltaTimeManager.propogatedRealTime;
            float rtdt = realTime - lastPutRealTime;

            // Internal time values
            double internalTime = TimeManager.Get().time;
            double itdt = lastPutInternalTime - internalTime;

            // We set these values below so that the algorithm starts where the last putdown point was.
            double uncompletedInternalTimeHorizon = internalTime;

            // Retain a local copy of the start and end data points
            AnimationDataPointPos startDataPoint = spiceChannel.lastStartDataPoint as AnimationDataPointPos;
            AnimationDataPointPos endDataPoint = spiceChannel.lastEndDataPoint as AnimationDataPointPos;

            // Right now, start and end start where time is current.
            // We need to move back capturing all the SPICE positions at the proscribed intervals as we go
            while (uncompletedInternalTimeHorizon < lastPutInternalTime && bufferIndex < numOfPoints - 1)
            {
                // Calculate length of this spline subsegment
                double internalTimeDifferentialPerSubframe = startDataPoint.interval.length / pointsPerSpline;
                if (internalTimeDifferentialPerSubframe < 1d)
                {
                    internalTimeDifferentialPerSubframe = 1d;
                }
                uncompletedInternalTimeHorizon += internalTimeDifferentialPerSubframe;

                // Check to see if we've exhausted our needs
                if (uncompletedInternalTimeHorizon > lastPutInternalTime) { break; }

                // We might have moved to a different spline, determine if that's the case
                bool splineHasChanged = false;
                if (uncompletedInternalTimeHorizon > startDataPoint.interval.end)
                {
                    uncompletedInternalTimeHorizon = startDataPoint.interval.end;
                    splineHasChanged = true;
                }

                double segment = (uncompletedInternalTimeHorizon - startDataPoint.interval.start) / startDataPoint.interval.length;
                Vector3d position = startDataPoint.GetPosition(endDataPoint, segment);

                // Also runs from 0 at the last put to 1 at now, so the real-time stamps
                // interpolate the same way as in the forward fill.
                double fraction = (lastPutInternalTime - uncompletedInternalTimeHorizon) / itdt;
                float realTimeOfDataPoint = lastPutRealTime + (float)fraction * rtdt;

                bufferIndex++;
                PutPointIntoBuffer(ref localPointBuffer, bufferIndex, position + spicePosition.offset, realTimeOfDataPoint);

                if (splineHasChanged)
                {
                    startDataPoint = endDataPoint;
                    endDataPoint = endDataPoint.GetSiblingDataPoint(1);

                    if (endDataPoint == null) { break; }
                }
            }
        }

        /// <summary>
        /// Walks the buffer from the highest index down, so the farthest subframe enters the ring
        /// first and the current position last.
        /// </summary>
        private void TransferBufferToTrailArray(ref Point[] localPointBuffer, int bufferIndex)
        {
            for (int j = bufferIndex; j >= 0; j--)
            {
                AddPointToTrailArray(localPointBuffer[j]);
            }
        }

        /// <summary>
        /// Run after the subframes, which read the previous put values; this replaces them for the
        /// next put.
        /// </summary>
        private void RememberPutParameters(AnimationChannel spiceChannel)
        {
            lastPutRealTime = Common.Time.DeltaTimeManager.propogatedRealTime;
            lastPutInternalTime = TimeManager.Get().time;
            lastPutTimeDirection = TimeManager.Get().timeDirection;
            lastStartDataPoint = spiceChannel.lastStartDataPoint as AnimationDataPointPos;
            lastEndDataPoint = spiceChannel.lastEndDataPoint as AnimationDataPointPos;
        }

        /// <summary>
        /// Example with 64 slots: index 63 wraps to 0 and overwrites the oldest point. The active
        /// count stops growing at 64.
        /// </summary>
        private void AddPointToTrailArray(Point point)
        {
            // Read and write the cyclic buffer
            pointIndex = (pointIndex + 1) % this._numOfPoints;
            this.pointArray[pointIndex] = point;

            // Increase the number of active points
            if (this.numOfActivePoints < this._numOfPoints)
            {
                this.numOfActivePoints++;
            }
        }

        /// <summary>
        /// The fade is keyed to the left-eye camera so both stereo eyes share one alpha. Drawing
        /// uses the actual camera for its origin and viewport.
        /// </summary>
        public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
        {
            if (this.doRender == false)
            {
                this.renderer.enabled = false;
                return;
            }

            Explorer.Camera.Camera explorerCameraLeft = (explorerCamera.isUsingStereoscopic && !explorerCamera.isLeftEye) ? explorerCamera.stereoPartner : explorerCamera;

            UpdateAlpha(explorerCameraLeft);
            RenderTrail(explorerCamera);
        }

        public override void Hide()
        {
            renderer.enabled = false;
            base.Hide();
        }

        /// <summary>
        /// The target alpha is 1 when the parent is highlighted or selected (set at once), color.a
        /// when shown, and 0 when hidden. Other cases ease by Mathf.Lerp with t = fadeSpeed * dt,
        /// clamped to 1. Example: alpha 0, color.a 0.5, t 0.16 gives 0.08.
        /// </summary>
        private void UpdateAlpha(Explorer.Camera.Camera explorerCamera)
        {
            // Cache these
            float dt = Common.Time.DeltaTimeManager.dt;

            float lalpha = alpha[explorerCamera];
            bool lshowTrail = explorerCamera.settings.doShowTrails;

            if (!parent.animationIsActive)
            {
                lshowTrail = false;
            }

            if (parent.isSuppressed[explorerCamera])
            {
                lshowTrail = false;
            }

            // Distance from position cutoff
            bool tooClose = parent.realDistance[explorerCamera] <= Math.Max(parent.systemRadius * 60, parent.currentSplineDistance);
            if (tooClose)
            {
                lshowTrail = false;
            }

            if (lshowTrail)
            {
                if (parent.isHighlighted[explorerCamera] || SelectionManager.Get().selected == parent)
                {                
                    lalpha = 1.0f;
                }
                else
                {
                    lalpha = Mathf.Lerp(lalpha, color.a, fadeSpeed * dt);   
                }   
            }
            else
            {
                lalpha = Mathf.Lerp(lalpha, 0.0f, fadeSpeed * dt);
            }

            alpha[explorerCamera] = lalpha;  
        }

        /// <summary>
        /// Returns true only after resizing and refilling indices. On false the caller may still
        /// need to switch the layout. Arrays hold one vertex pair for the live position plus one
        /// per point, with two triangles per quad.
        /// </summary>
        private bool CheckBuffers()
        {
            // Alloc new buffers if the amount of points has changed
            if (this.numOfActivePoints == this.allocpoints)
            {
                return false;
            }

            this.allocpoints = this.numOfActivePoints;  
            this.verts = new Vector3[(this.numOfActivePoints + 1) * 2];  
            this.indicies = new int[((this.numOfActivePoints + 1) * 2) * 3];
            this.normals = new Vector3[this.verts.Length];
            this.tangents = new Vector4[this.verts.Length];

            // Equality with the current real time is the branch these comments call paused. That
            // layout leaves out the quad from pair 0 to pair 1, giving n - 1 quads. The quad from
            // pair j+1 to pair j+2 has triangles (2a, 2b, 2a+1) and (2a+1, 2b, 2b+1); for j = 0
            // that is 2, 4, 3 and 3, 4, 5.
            if (this.lastPutRealTime == DeltaTimeManager.propogatedRealTime)
            {
                // Paused
                this.lastTimeIsRealTime = true;
                for (int j = 0; j < (this.numOfActivePoints - 1); j++)
                {
                    this.indicies[(j * 6)] = (j + 1) * 2;
                    this.indicies[(j * 6) + 1] = (j + 2) * 2;
                    this.indicies[(j * 6) + 2] = ((j + 1) * 2) + 1;
                    this.indicies[(j * 6) + 3] = ((j + 1) * 2) + 1;
                    this.indicies[(j * 6) + 4] = (j + 2) * 2;
                    this.indicies[(j * 6) + 5] = ((j + 2) * 2) + 1;
                }
            }
            else
            {
                // Not paused
                this.lastTimeIsRealTime = false;
                // Other layout: n quads from pair i to pair i+1 for i = 0 to n - 1. The trailing
                // six entries stay zero, giving zero-area triangles.
                for (int i = 0; i < this.numOfActivePoints; i++)
                {
                    this.indicies[(i * 6)] = (i) * 2;
                    this.indicies[(i * 6) + 1] = (i + 1) * 2;
                    this.indicies[(i * 6) + 2] = ((i) * 2) + 1;
                    this.indicies[(i * 6) + 3] = ((i) * 2) + 1;
                    this.indicies[(i * 6) + 4] = (i + 1) * 2;
                    this.indicies[(i * 6) + 5] = ((i + 1) * 2) + 1;
                }
            }

            return true;
        }
        
        /// <summary>
        /// The renderer is switched off first and on again only when the trail is active, alpha is
        /// at least 0.01 and at least 4 points exist. Unapproachable parents scale alpha by the
        /// camera's disabled modifier before that test.
        /// </summary>
        private void RenderTrail(Explorer.Camera.Camera explorerCamera)
        {
            Explorer.Camera.Camera explorerCameraLeft = (explorerCamera.isUsingStereoscopic && !explorerCamera.isLeftEye) ? explorerCamera.stereoPartner : explorerCamera;

            float laplha = alpha[explorerCameraLeft];

            this.renderer.enabled = false;
            if (this.isActive == true)
            {
                if (this.parent.isUnapproachable)
                {
                    laplha *= explorerCamera.settings.disabledAlphaModifier;
                }

                if (laplha < 0.01f || this.numOfActivePoints < 4)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            this.renderer.enabled = true;

            Color color = this.color;
            color.a = laplha;

            this.renderer.material.SetColor("_Color", color);

            // When the arrays were not reallocated, the indices are rewritten only if the paused
            // state has flipped since they were built.
            if (!CheckBuffers()) 
            {
                int j;
                if (this.lastPutRealTime == DeltaTimeManager.propogatedRealTime)
                {
                    if (!this.lastTimeIsRealTime)
                    {
                        this.lastTimeIsRealTime = true;
                        for (j = 0; j < (this.numOfActivePoints - 1); j++)
                        {
                            this.indicies[(j * 6)] = (j + 1) * 2;
                            this.indicies[(j * 6) + 1] = (j + 2) * 2;
                            this.indicies[(j * 6) + 2] = ((j + 1) * 2) + 1;
                            this.indicies[(j * 6) + 3] = ((j + 1) * 2) + 1;
                            this.indicies[(j * 6) + 4] = (j + 2) * 2;
                            this.indicies[(j * 6) + 5] = ((j + 2) * 2) + 1;
                        }
                    }
                }
                else
                {
                    if (this.lastTimeIsRealTime)
                    {
                        this.lastTimeIsRealTime = false;
                        for (j = 0; j < this.numOfActivePoints; j++)
                        {
                            this.indicies[(j * 6)] = (j) * 2;
                            this.indicies[(j * 6) + 1] = (j + 1) * 2;
                            this.indicies[(j * 6) + 2] = ((j) * 2) + 1;
                            this.indicies[(j * 6) + 3] = ((j) * 2) + 1;
                            this.indicies[(j * 6) + 4] = (j + 1) * 2;
                            this.indicies[(j * 6) + 5] = ((j + 1) * 2) + 1;
                        }
                    }
                }
            }

            // Vertices are written relative to the grandparent, so the shader gets that origin's
            // offset from the camera origin.
            renderer.material.SetVector("_TransformOrigin", (Vector3)(parent.parent.worldPosition - explorerCamera.transformOrigin));
            // w is thickness / viewport height * tan(fov / 2). Example: 0.75 / 1080 * tan(30°) ≈
            // 0.0004.
            renderer.material.SetVector("_RenderParams", new Vector4(Common.Time.DeltaTimeManager.propogatedRealTime, timeLength, numOfActivePoints, (1f * thickness)/explorerCamera.pixelViewport.height * Mathf.Tan(explorerCamera.fieldOfView/2 * (float)Math.PI / 180f)));

            int k = this.pointIndex;

            // Pair 0 is the parent's live position. Tangent x is the pair index, y the real-time
            // stamp, and z -1 or +1 for the ribbon side.
            this.verts[0] = this.verts[1] = this.parent.worldPosition - this.parent.parent.worldPosition;
            this.tangents[0] = new Vector3(0f, Common.Time.DeltaTimeManager.propogatedRealTime, -1f);
            this.tangents[1] = new Vector3(0f, Common.Time.DeltaTimeManager.propogatedRealTime, 1f);

            Vector3 normal = this.verts[0];
            // Walks the ring from the newest point backward, wrapping from 0 to the last slot, so
            // pair i holds the i-th newest point.
            for (int i = 1; i < this.numOfActivePoints + 1; i++)
            {
                Point point = this.pointArray[k];
                this.verts[i * 2] = point.position;
                this.verts[i * 2 + 1] = point.position;
                // The normal channel carries the position of the neighbour toward the head. It is
                // updated only when the segment is at least 0.01 long, so coincident points reuse
                // the last distinct neighbour.
                Vector3 vec = this.verts[(i - 1) * 2] - this.verts[i * 2];
                if (vec.magnitude >= 0.01f)
                {
                    normal = this.verts[(i - 1) * 2];
                }
                this.normals[i * 2] = normal;
                this.normals[i * 2 + 1] = normal;
                this.tangents[i * 2] = new Vector3((float)i, point.realTimeLaidDown, -1f);
                this.tangents[i * 2 + 1] = new Vector3((float)i, point.realTimeLaidDown, 1f);
                k = (k - 1 >= 0) ? k - 1 : _numOfPoints - 1;
            }
            // The head pair has no neighbour, so one is extrapolated by mirroring the next
            // segment: pair 1 in the paused layout, pair 0 otherwise. The at-least-4-points check
            // guarantees the indices read here exist.
            if (this.lastPutRealTime == Common.Time.DeltaTimeManager.propogatedRealTime)
            {
                // Paused
                this.normals[2] = this.normals[3] = this.verts[4] - this.verts[6] + this.verts[2];
            }
            else
            {
                this.normals[0] = this.normals[1] = this.verts[2] - this.verts[4] + this.verts[0];
            }
            // Vertices are assigned before triangles, so a grown index array is checked against
            // the new vertex count.
            this.mesh.vertices = this.verts;
            this.mesh.normals = this.normals;
            this.mesh.tangents = this.tangents;
            this.mesh.triangles = this.indicies;
            // A cube 1e12 wide centred on the grandparent keeps Unity's culling from dropping the
            // trail.
            this.mesh.bounds = new Bounds(this.parent.parent.transform.position, new Vector3(1e12f, 1e12f, 1e12f));
        }
    }
}
