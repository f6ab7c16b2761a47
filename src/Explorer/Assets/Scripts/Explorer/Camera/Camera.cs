/*
 * Drives one explorer view: each frame Update takes a pose from the active CameraState, or from a
 * CameraTransition between the current and next state, checks it against named constraints, clamps
 * it to maxDistance, and derives viewport pixels, mouse coordinates, closest objects, clip planes
 * and stereo separation from it. Every mode change goes through the current/next state pair,
 * either queued with SetNextState or swapped in with SetNextStateImmediately, after the exposed
 * helpers set the follow and look targets. A left-eye camera can run a right-eye partner for
 * stereo rendering. A recorder captures keyframes for playback and XML export.
 */
using UnityEngine;
using System;
using System.Collections;
using Common;
using EcmaScript;
using Explorer.Animation;
using Explorer.Objects;
using Common.Animation;

namespace Explorer.Camera
{
    public class Camera : IEquatable<Camera>
    {

        [ExposedMember] 
        public string starNameUnderMouse = String.Empty;

        [ExposedMember] 
        public string starClassUnderMouse = String.Empty;
        
        [ExposedMember] 
        public int starPlanetCountUnderMouse = 0;
        

        /// <summary>
        /// UpdateCamera clamps the length of the camera position to this value every frame and
        /// keeps the same ray, so a position 3.0E+22 out along x is pulled back to 1.5E+22.
        /// </summary>
        public static double maxDistance = 1.5E+22;
        /// <summary>
        /// Starting value of the field-of-view controller, in degrees. UpdateCamera derives the
        /// look speed from the current value, and ViewportPick derives its ray spread from it.
        /// </summary>
        public static float defaultFieldOfView = 60.0f;


        private string _id;

        private Settings _settings;

        private SystemObject _systemObject;

        private SystemObjectLabel _systemObjectLabel;

        private TransitionController<float> _fieldOfViewControl;

        private TransitionController<Rect> _normalizedViewportControl;

        private Vector3 _relativeMousePosition;

        private Vector3 _relativeNormalizedMousePosition;


        /// <summary>
        /// Builds the scene marker, settings and transition controllers, then starts in a
        /// FlyLookCamera at the given position and rotation. The marker's animation sources copy
        /// this camera's position and orientation, so the marker tracks the camera without separate
        /// bookkeeping. The GameObject is named from the count of cameras the manager holds when
        /// this constructor runs.
        /// </summary>
        public Camera(string id, Vector3d position, Quaternion rotation)
        {
            _id = id;

            //The system object and label that represent this camera in the scene:
            _systemObject = new SystemObject(Application.Get().root, _id + "_object");
            // Ghosts are skipped by FindClosestObjects and FindCenterViewObject, so the camera's
            // own marker is not picked as its closest or centered object.
            _systemObject.isAGhost = true;
            _systemObject.neverSuppress = true;
            // These sources read this camera's pose. Update runs the marker's position and
            // orientation sources last, after the camera has moved.
            ArrayUtil<Explorer.Animation.AnimationSource>.Add(ref _systemObject.positionAnimationSources, new CopyCameraPosition(_systemObject, this));
            ArrayUtil<Explorer.Animation.AnimationSource>.Add(ref _systemObject.orientationAnimationSources, new CopyCameraOrientation(_systemObject, this));

            _systemObjectLabel = new SystemObjectLabel(_systemObject, id);
            // The label is forced visible and lifted 8 units above the marker.
            // HideRepresentativeObjectBeforeRender and ShowRepresentativeObjectAfterRender toggle
            // it around the render of this camera's own view.
            _systemObjectLabel.forceDisplay = true;
            _systemObjectLabel.offset = new Vector2(0.0f, 8.0f);

            _settings = new Settings();

            _fieldOfViewControl = new TransitionController<float>(defaultFieldOfView, TransitionFunctions.TransitionFloat);
            // The viewport starts as the whole screen in normalized units (x, y, width, height =
            // 0, 0, 1, 1). The pixel viewport stays at zero size until UpdateCamera or a viewport
            // setter scales it.
            _normalizedViewportControl = new TransitionController<Rect>(new Rect(0.0f, 0.0f, 1.0f, 1.0f), TransitionFunctions.TransitionRect);

            if (_nextState == null)
            {
                // The initial state has no follow target and no look target.
                _currentState = new FlyLookCamera(this, null, null, position, rotation);
            }

            // Starting with an empty visible list lets UpdateFarClip, Raycast and SortVisibleList
            // run before outside code has filled the list.
            _visibleList = ArrayUtil<WeakSystemObject>.Create(0);
            _systemObjectComparer = new SystemObjectDistanceComparer(this);

            //Stereoscopic controllers:
            _parallaxTransitionSpeedController = new TransitionController<float>(5.0f, TransitionFunctions.TransitionFloat);
            // Eye separation starts at zero, so there is no offset between the eyes until
            // UpdateStereoParameters sets one. The focus-point multiplier starts at 1.0, which
            // leaves the computed focusDistance unscaled.
            _stereoscopicEyeDistanceController = new TransitionController<double>(0.0, TransitionFunctions.TransitionDouble);
            _focusDistanceController = new TransitionController<double>(-1.25, TransitionFunctions.TransitionDouble);
            _stereoscopicFocusPointController = new TransitionController<float>(1.0f, TransitionFunctions.TransitionFloat);

            // The GameObject provides the Transform that holds the camera's rotation. The position
            // is kept separately in the double-precision _position field.
            gameObject = new GameObject("Explorer Camera " + CameraManager.Get().cameraList.Length);
            _transform = gameObject.transform;
        }


        // Basic Camera Properties

        [ExposedMember]
        public string id
        {
            get { return _id; } //Get the id of the camera
        }

        /// <summary>
        /// This is reference equality. The class does not overload ==, so two cameras that share an
        /// id are still unequal.
        /// </summary>
        public bool Equals(Camera target)
        {
            return (this == target); //Tests the camera on whether it equals another object
        }

        [ExposedMember]
        public Settings settings
        {
            // On a right-eye camera these settings are overwritten from the left eye's settings
            // every frame.
            get { return _settings; } //related to the external settings for the simulation
        }

        [ExposedMember]
        public SystemObject systemObject
        {
            get { return _systemObject; } //the system object that represents this camera
        }

        [ExposedMember]
        public SystemObjectLabel systemObjectLabel
        {
            get { return _systemObjectLabel; } //the label of the camera's system object
        }

        [ExposedMember]
        public string labelText
        {
            get { return _systemObjectLabel.displayText; }
            set { _systemObjectLabel.displayText = value; }
        }

        [ExposedMember]
        public Color labelColor
        {
            get { return _systemObjectLabel.color; } //The color of the label text
            set { _systemObjectLabel.color = value; }
            
        }


        public void HideRepresentativeObjectBeforeRender()
        {
            // Only the label is hidden here. Call this before rendering this camera's view and
            // pair it with ShowRepresentativeObjectAfterRender.
            _systemObjectLabel.ForceHide(); //Starts before the camera view is rendered
        }


        public void ShowRepresentativeObjectAfterRender()
        {
            _systemObjectLabel.Show(); //Shows the camera's label again after the view is rendered
        }


        public float nearClip
        {
            // Written by UpdateNearClip. It keeps its previous value on frames with no closest
            // object.
            get { return _nearClip; } //The minimum distance before objects are not rendered
        }


        public float farClip
        {
            // Written by UpdateFarClip, which outside code calls.
            get { return _farClip; } //The maximum distance before objects are not rendered
        }


        [ExposedMember]
        public float fieldOfView
        {
            // Reads and writes go through the transition controller. UpdateCamera advances the
            // controller once per frame and then derives the look speed from it.
            get { return _fieldOfViewControl.GetValue(); }
            set { _fieldOfViewControl.Set(value); }
        }


        [ExposedMember]
        public TransitionController<float> fieldOfViewControl
        {
            get { return _fieldOfViewControl; }//returns the controller of the field of view
        }


        [ExposedMember]
        public Rect normalizedViewport
        {
            get { return _normalizedViewportControl.GetValue(); }
            // The pixel viewport is recomputed at once from the controller's value, not from the
            // argument, so both rects agree with what GetValue reports. UpdateCamera repeats the
            // same scaling every frame. Example: normalized (0.5, 0, 0.5, 1) on a 1920 by 1080
            // screen gives pixels (960, 0, 960, 1080).
            set
            {
                _normalizedViewportControl.Set(value);
                _pixelViewport = _normalizedViewportControl.GetValue() ;

                //Here is where the resolution is enforced on the render
                _pixelViewport.x *= Screen.width;
                _pixelViewport.y *= Screen.height;
                _pixelViewport.width *=  Screen.width;
                _pixelViewport.height *=  Screen.height;
            }
        }


        [ExposedMember]
        public TransitionController<Rect> normalizedViewportControl
        {
            get { return _normalizedViewportControl; } //Returns the controller of the normalized viewport
        }


        [ExposedMember]
        public Rect pixelViewport
        {
            get { return _pixelViewport; }
            set
            {
                // Pixels are converted back to fractions of the screen and routed through
                // normalizedViewport, so the controller stays the single source for both rects.
                // For example, a width of 960 on a 1920-pixel screen becomes 0.5.
                Rect newNormalizedViewport = value;
                newNormalizedViewport.x /= Screen.width;
                newNormalizedViewport.y /= Screen.height;
                newNormalizedViewport.width /= Screen.width;
                newNormalizedViewport.height /= Screen.height;
                normalizedViewport = newNormalizedViewport;
            } //set the viewport into pixels for the height and width of the x and y coordinates of the simulation
        }


        [ExposedMember]
        public float aspectRatio
        {
            // This reads the pixel viewport as it was last scaled. A 960 by 1080 viewport gives
            // about 0.889.
            get { return pixelViewport.width / pixelViewport.height; } //control the aspect ratio of the camera viewport height to width
        }


        [ExposedMember]
        public Vector3 relativeMousePosition
        {
            get { return _relativeMousePosition; } //Returns the position of the mouse relative to the simulation screen
        }


        [ExposedMember]
        public Vector3 relativeNormalizedMousePosition
        {
            get { return _relativeNormalizedMousePosition; } //Returns the simulation mouse position in normalized units x-y where 1 is the opposite end of the size of the screen
        }

        /// <summary>
        /// PrePostUpdate fills these three fields from ViewportPick at the current normalized mouse
        /// position. When nothing is hit, the collision point is Vector3.zero and the body is null.
        /// </summary>
        public bool objectWasPickedByMouse; //Bool to decide whether an object has been picked

        public WeakSystemObject mousePickedBody; //The object that was picked by the mouse

        public Vector3 mouseCollisionPoint = Vector3.zero; //The location in space that the mouse would interact with to pick an object


        /// <summary>
        /// These are one-shot parameters. UpdateCamera hands them to the next CameraTransition it
        /// creates and then clears this field, so they shape only that one transition.
        /// </summary>
        [ExposedMember]
        public CameraTransitionParameters cameraTransitionParameters;


        [ExposedMember] 
        public bool isActive = true;

        [ExposedMember]
        public bool isKeyboardControllable = true;

        [ExposedMember]
        public bool isMouseControllable = true;

        /// <summary>
        /// Constraints are keyed by name. The Add methods replace an entry with the same name, and
        /// CheckConstraints tests every active entry each frame when no transition is running.
        /// </summary>
        private Hashtable constraints = new Hashtable();


        /// <summary>
        /// When no transition is running, UpdateCamera takes the pose from the current state.
        /// _nextState is non-null exactly while a transition is pending or in progress, which is
        /// what isTransitioning reports.
        /// </summary>
        private CameraState _currentState;

        private CameraState _nextState;

        /// <summary>
        /// UpdateCamera creates this lazily on the first transitioning frame, or
        /// TransitionCameraFromTo builds it directly. SetNextState clears it so that a newly queued
        /// state gets a fresh transition.
        /// </summary>
        private CameraTransition _cameraTransition;


        [ExposedMember]
        public CameraState currentState
        {
            get { return _currentState; } //Gets the camera's current state
        }


        [ExposedMember]
        public CameraState nextState
        {
            get { return _nextState; } //Gets the camera's next state
        }


        [ExposedMember]
        public CameraTransition cameraTransition
        {
            get { return _cameraTransition; } //gets the camera's transition
        }


        [ExposedMember]
        public SystemObject followTarget
        {
            get { return _followTarget; } //gets the object that has been tagged as the follow target in the camera
        }


        [ExposedMember]
        public SystemObject lookTarget
        {
            get { return _lookTarget; } //gets the object that has been tagged as the look target in the camera
        }


        [ExposedMember]
        public bool isInOverShoulderMode
        {
            get { return _isInOverShoulderMode; } //Whether the camera is in over-the-shoulder mode
        }


        [ExposedMember]
        public BaseSpheroidBody flyOverTarget
        {
            // The target is stored as a weak component reference and is cast through Component to
            // the spheroid type on each read.
            get { return (BaseSpheroidBody)(Explorer.Objects.Component)_flyOverTarget; } //Gets the BaseSpheroidBodies that has been tagged by the camera as a position for it to fly/glide over
        }


        [ExposedMember]
        public bool isTransitioning
        {
            // This stays true from the moment a state is queued until a SetNextStateImmediately
            // form, CopyState or one of the Set camera methods clears the pending state.
            get { return (_nextState != null); } //is the camera in a transition
        }


        [ExposedMember]
        public SystemObject closestObject
        {
            get { return _closestObject; } //Gets the closest object to the simulated camera's current position
        }


        [ExposedMember]
        public double distanceToClosestObjectCenter
        {
            get { return _distanceToClosestObjectCenter; } //Gets the distance measurement of the closest object to the geometric center of the simulated camera
        }


        [ExposedMember]
        public double distanceToClosestObjectSurface
        {
            get { return _distanceToClosestObjectSurface; } //Gets the measurement to the closest object surface to the simulated camera position
        }


        [ExposedMember]
        public SystemObject closestStar
        {
            get { return _closestStar; } //Gets the closest star to the camera's simulated position
        }


        [ExposedMember]
        public double distanceToClosestStarCenter
        {
            get { return _distanceToClosestStarCenter; } //Gets the distance to the nearest star's center
        }


        [ExposedMember]
        public SystemObject frameDragObject
        {
            // A follow target takes the place of the object found by UpdateFrameDragObject.
            // Recorded position keys and the encoded state are then relative to the followed
            // object.
            get { return (followTarget != null ? _followTarget : _frameDragObject); } //Gets the object closest to the camera but still within a focus radius, if the camera is not following an object
        }


        [ExposedMember]
        public SystemObject centerViewObject
        {
            get { return _centerViewObject; } //returns the simulated object in the center of the viewport, which could be the closest object, the look target, or be empty if the camera is looking away from all objects
        }


        [ExposedMember]
        public bool hasFoundObjectUnderMouse
        {
            get { return _hasFoundObjectUnderMouse; } //Whether an object under the mouse has been found
        }


        /// <summary>
        /// This starts at infinity so that the first TryToSetAsObjectUnderMouse call with any
        /// finite distance wins. ResetObjectUnderMouse restores it to infinity.
        /// </summary>
        private double _distanceToObjectUnderMouse = double.PositiveInfinity;

        [ExposedMember]
        public double distanceToObjectUnderMouse
        {
            get { return _distanceToObjectUnderMouse; } //Distance from the camera to the object under the mouse
        }


        [ExposedMember]
        public SystemObject objectUnderMouse
        {
            get { return _objectUnderMouse; } //The object that can be chosen by the mouse
        }


        public WeakSystemObject[] visibleList
        {
            get { return _visibleList; } //List of the objects that are visible in the camera view
        }

        private SystemObjectDistanceComparer _systemObjectComparer;

        public SystemObjectDistanceComparer systemObjectComparer
        {
            // SortVisibleList orders the visible list with this comparer. That order decides which
            // hit Raycast reports and which entry UpdateFarClip treats as the last one.
            get { return _systemObjectComparer; }
        }


        /// <summary>
        /// Stereo is controlled from the left (master) eye. The right eye is created with these
        /// flags preset, and the setter below does nothing on it.
        /// </summary>
        private bool _isUsingStereoscopic = false;
        private bool _isUsingAnaglyphic = false;

        private bool _isLeftEye = true;

        /// <summary>
        /// This is a two-way link. The left eye creates the partner, the partner points back, and
        /// UpdateStereoscopicRightEye reads through this link every frame.
        /// </summary>
        private Camera _stereoscopicPartnerCamera;

        private TransitionController<float> _parallaxTransitionSpeedController;

        private TransitionController<double> _focusDistanceController;

        private TransitionController<double> _stereoscopicEyeDistanceController;

        private TransitionController<float> _stereoscopicFocusPointController;

        /// <summary>
        /// Fraction of the view-frame width that UpdateStereoParameters uses as the target parallax
        /// for the converged object.
        /// </summary>
        [ExposedMember]
        public float maxParallax = 0.038280003f;

        private Vector3d stereoscopicOffset = Vector3d.zero;

        /// <summary>
        /// Eye distance the controller drifts to when there is no usable target or when nearSurface
        /// is set.
        /// </summary>
        [ExposedMember]
        public float surfaceEyeSeparation = 6.5e-05f;

        /// <summary>
        /// Multiplier on parallaxTransitionSpeed. It changes during a long stereo transition with a
        /// large gap and is reset to 1 otherwise.
        /// </summary>
        private float stereoBoost = 1.0f;

        [ExposedMember]
        public bool isUsingStereoscopic
        {
            get { return _isUsingStereoscopic; } //used for stereoscopic rendering
            // Only the left eye acts on this setter. Turning stereo off is refused while anaglyph
            // is set, so that flag must be cleared first, which the anaglyph setter and Dispose
            // both do. Enabling creates the right-eye partner once and registers it with the
            // manager. Disabling zeroes the eye distance, then removes and disposes the partner.
            set
            {
                if (isLeftEye)
                {
                    if (!value && _isUsingAnaglyphic)
                    {
                        return;
                    }
                    _isUsingStereoscopic = value;

                    if (_isUsingStereoscopic)
                    {                      
                        if (_stereoscopicPartnerCamera == null)
                        {                            
                            _stereoscopicPartnerCamera = new Camera(_id + " (right eye)", position, transform.rotation); //creates the right eye camera at this camera's position and rotation

                            _stereoscopicPartnerCamera._isUsingStereoscopic = true;
                            _stereoscopicPartnerCamera._isLeftEye = false;
                            _stereoscopicPartnerCamera._stereoscopicPartnerCamera = this;

                            CameraManager.Get().AddCamera(_stereoscopicPartnerCamera);
                        }
                    }
                    else
                    {
                        _stereoscopicEyeDistanceController.Set(0.0);
                        if (_stereoscopicPartnerCamera != null)
                        {
                            CameraManager.Get().RemoveCamera(_stereoscopicPartnerCamera);
                            _stereoscopicPartnerCamera.Dispose();
                            _stereoscopicPartnerCamera = null;
                        }
                    }
                }
            }
        }


        [ExposedMember]
        public bool isUsingAnaglyphic
        {
            get { return _isUsingAnaglyphic; } //used to render using the Anaglyph version of 3D rendering
            // Turning anaglyph on is ignored while plain stereo is already on. The flag is written
            // before the stereo setter is called because that setter will not switch off while
            // anaglyph is set. So turning anaglyph on also turns stereo on and creates the
            // partner, and turning it off tears the partner down.
            set
            {
                if (_isUsingStereoscopic && value)
                {
                    return;
                }
                _isUsingAnaglyphic = value;               
                isUsingStereoscopic = _isUsingAnaglyphic;
                if (isUsingStereoscopic)
                {
                    // The partner gets the same flag, which keeps UpdateStereoscopicRightEye from
                    // shifting its viewport sideways.
                    _stereoscopicPartnerCamera._isUsingAnaglyphic = _isUsingAnaglyphic;
                }
            }
        }


        [ExposedMember]
        public bool isLeftEye
        {
            get { return _isLeftEye; }
        }


        [ExposedMember]
        public Camera stereoPartner
        {
            get { return _stereoscopicPartnerCamera; } //the camera of the other eye
        }


        public float parallaxTransitionSpeed
        {
            get { return _parallaxTransitionSpeedController.GetValue(); }
            set { _parallaxTransitionSpeedController.Set(value); }
        }


        [ExposedMember]
        public double focusDistance
        {
            get { return _focusDistanceController.GetValue(); }
            set { _focusDistanceController.Set(value); }
        }


        [ExposedMember]
        public TransitionController<double> focusDistanceController
        {
            get { return _focusDistanceController; } //returns the controller of the focus distance
        }


        [ExposedMember]
        public double stereoscopicEyeDistance
        {
            get { return _stereoscopicEyeDistanceController.GetValue(); }
            set { _stereoscopicEyeDistanceController.Set(value); }
        }


        [ExposedMember]
        public TransitionController<float> stereoscopicFocusPointController
        {
            get { return _stereoscopicFocusPointController; }
        }


        [ExposedMember]
        public float stereoscopicFocusPoint
        {
            get { return _stereoscopicFocusPointController.GetValue(); }
            set { _stereoscopicFocusPointController.Set(value); }
        }


        public Quaternion renderDirection
        {
            get { return transform.rotation; } //the direction the camera renders in
        }


        [ExposedMember]
        public bool isRecording
        {
            get { return _isRecording; } //whether camera motion is being recorded
        }


        [ExposedMember]
        public bool isPlaying
        {
            get { return _isPlaying; } //check if the current data frames are being replayed
        }


        [ExposedMember]
        public double recordingTimer
        {
            get { return _recordingTimer; } //time elapsed while recording
        }


        private bool _isRecording = false;

        private bool _isPlaying = false;

        private double _recordingTimer = 0.0;


        [ExposedFunction]
        public void StartRecordingMotion(bool visualize)
        {
            // Starts only when not already recording. Previous tracks are disposed and replaced,
            // so a new recording discards the last one. The AnimationTrack wrapper is reused and
            // repointed at the new tracks. The visualize flag goes only to the SpatialTrack.
            if (!_isRecording)
            {
                _isRecording = true;
                _isPlaying = false;

                _recordingTimer = 0.0;

                //create new tracks:
                if (spatialTrack != null)
                {
                    spatialTrack.Dispose();
                    spatialTrack = null;
                }
                if (orientationTrack != null)
                {
                    orientationTrack.Dispose();
                    orientationTrack = null;
                }
                if (timeTrack != null)
                {
                    timeTrack.Dispose();
                    timeTrack = null;
                }
                spatialTrack = new SpatialTrack(visualize);
                orientationTrack = new OrientationTrack();
                timeTrack = new TimeTrack();

                //set the tracks in the animation channel:
                if (animationTrack == null)
                {
                    animationTrack = new AnimationTrack(spatialTrack, orientationTrack, timeTrack);
                }
                else
                {
                    animationTrack.spatialTrack = spatialTrack;
                    animationTrack.orientationTrack = orientationTrack;
                    animationTrack.timeTrack = timeTrack;
                }

            }
        }


        [ExposedFunction]
        public void StopRecordingMotion()
        {
            // The playback timer is created on the first stop, and its end is set to the recorded
            // duration: 12.5 seconds of recording gives a timer ending at 12.5. PlayBackMotion and
            // SaveMotion both need this timer, so nothing can be played or saved before a
            // recording has been stopped.
            if (_isRecording)
            {
                _isRecording = false;

                //create playBackTimer if it doesn't exist:
                if (playBackTimer == null)
                {
                    playBackTimer = new Common.Time.Timer(0.0, 0.0);
                }
                playBackTimer.endingTime = _recordingTimer;

            }
        }


        [ExposedFunction]
        public void PlayBackMotion()
        {
            // The recorded track runs through a TrackCamera that is swapped in at once and driven
            // by the playback timer rather than simulation time. The timer is reset to its start
            // before it runs. UpdateMotionRecording ends playback once the timer stops playing.
            if (!_isRecording && playBackTimer != null)
            {
                _isPlaying = true;             
                SetCameraTrack(animationTrack, playBackTimer);
                playBackTimer.Reset();
                playBackTimer.Start();
            }
        }


        [ExposedFunction]
        public void StopMotionPlayBack()
        {
            // Resets and pauses the timer. SetFreeFly then clears the follow target and
            // SetFreeLook clears the look target, which leaves a target-free FlyLookCamera in
            // place of the TrackCamera.
            if (_isPlaying)
            {
                _isPlaying = false;
                playBackTimer.Reset();
                playBackTimer.Pause();

                //Release the camera after playback ends:
                SetFreeFly();
                SetFreeLook();
            }
        }


        [ExposedFunction]
        public void SaveMotion(string id)
        {
            // Writes one XML document under an explorer root: the playback timer, named id plus
            // "Timer", followed by the animation track written under id. The result is output as
            // id plus ".xml", so id "tour" gives a timer "tourTimer" in "tour.xml". Nothing is
            // written while recording or before any recording has stopped.
            if (!_isRecording && playBackTimer != null)
            {
                System.IO.StringWriter sw = new System.IO.StringWriter();
                sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<explorer>\n");
                Document.Content.DocumentTimer.WriteToXmlAsDocumentTimer(sw, 1, playBackTimer, id + "Timer");
                animationTrack.WriteToXml(sw, 1, id);
                sw.Write("</explorer>\n");

                Application.Get().OutputString(sw.ToString(), id + ".xml");
            }
        }


        private void UpdateMotionRecording()
        {
            // Runs once per camera update. While recording, a keyframe is taken on frames whose
            // count is a multiple of dataPointInterval, and the timer advances after the keyframe.
            // The first key therefore lands at time 0 and later keys at the accumulated frame
            // times. During playback the timer is stepped here, and playback ends when the timer
            // stops.
            if (_isRecording)
            {
                _isPlaying = false;
                //are we recording the new keyframe this frame, or not?
                if ((Time.frameCount % dataPointInterval) == 0)
                {
                    RecordKeyFrame();
                }
                _recordingTimer += Common.Time.DeltaTimeManager.dtAsDouble;
            }
            else if (_isPlaying)
            {
                playBackTimer.TrappedUpdate();
                if (!playBackTimer.isPlaying)
                {
                    StopMotionPlayBack();
                }
            }
        }


        private void RecordKeyFrame()
        {
            // All three tracks get a key at the same recording time so they stay aligned on
            // playback.
            RecordSpatialKeyFrame();
            RecordOrientationKeyFrame();
            RecordTimeKeyFrame();
        }


        private void RecordSpatialKeyFrame()
        {
            PositionKey pK = PreparePositionKeyFrame();
            VelocityKey vK = PrepareVelocityKeyFrame();

            SpatialKey sk = new SpatialKey(pK, vK);
            spatialTrack.AddKeyFrame(_recordingTimer, sk);
        }


        private PositionKey PreparePositionKeyFrame()
        {
            // The position is stored relative to the follow target, or else to the frame-drag
            // object, so playback reproduces the offset from a moving object. A camera at (10, 0,
            // 0) with the object at (4, 0, 0) stores (6, 0, 0). With neither object, the absolute
            // world position is stored.
            PositionKey sK = new PositionKey();

            SystemObject frameObject = (followTarget == null ? frameDragObject : followTarget);
            sK.transform = new OneBodyFrame(frameObject);
            if (frameObject != null)
            {
                sK.position = _position - frameObject.worldPosition;
            }
            else
            {
                sK.position = _position;
            }

            return sK;
        }


        private VelocityKey PrepareVelocityKeyFrame()
        {
            // The velocity key holds a newly created CatmullRomTangent and no measured velocity.
            VelocityKey vK = new VelocityKey();

            CatmullRomTangent vEntry = new CatmullRomTangent();
            vK.transform = vEntry;

            return vK;
        }


        private void RecordOrientationKeyFrame()
        {
            OrientationKey oK = new OrientationKey();

            // With a look target and no transition running, the key stores a look-at frame on that
            // target plus the current up vector. Otherwise it stores the absolute rotation.
            if (lookTarget != null && !isTransitioning)
            {
                LookAtFrame lK = new LookAtFrame(_lookTarget);
                lK.upVector = transform.up;
                oK.transform = lK;
            }
            else
            {
                oK.orientation = transform.rotation;
            }

            orientationTrack.AddKeyFrame(_recordingTimer, oK);
        }


        private void RecordTimeKeyFrame()
        {
            // Records the simulation clock alongside each pose, at the same recording time as the
            // spatial and orientation keys.
            TimeKey tK = new TimeKey();

            tK.time = TimeManager.Get().time;

            timeTrack.AddKeyFrame(_recordingTimer, tK);
        }

        private SpatialTrack spatialTrack;

        private OrientationTrack orientationTrack;

        private TimeTrack timeTrack;

        private AnimationTrack animationTrack;


        //this is for the playBack of the camera
        private Common.Time.Timer playBackTimer = null;


        [ExposedMember]
        public Vector3d position
        {
            get { return _position; } //the world position of the camera
        }


        public Vector3d transformOrigin
        {
            get
            {
                // Each eye gets its own origin. The left eye's offset points to its left, and the
                // right eye uses the negated offset, so the two origins sit symmetrically about
                // _position.
                if (_isUsingStereoscopic)
                {
                    return (_position + stereoscopicOffset);
                }
                else
                {
                    return _position;
                }
            } //the position offset for the stereoscopic eye
        }


        /// <summary>
        /// Distance moved during this update divided by the frame's delta time. It is measured
        /// after the pose is applied.
        /// </summary>
        private double _speed;

        [ExposedMember]
        public double speed
        {
            get { return _speed; } //speed of the camera over the last frame
        }


        /// <summary>
        /// These are per-frame requests. UpdateCameraStates zeroes them after the states have
        /// updated, so a caller must set them again every frame for them to keep acting.
        /// </summary>
        [ExposedMember]
        public float forcedZoomSpeed = 0.0f;

        [ExposedMember]
        public float forcedFovSpeed = 0.0f;


        /// <summary>
        /// When true, UpdateStereoParameters ignores the target distance and eases the eye
        /// separation toward surfaceEyeSeparation.
        /// </summary>
        [ExposedMember]
        public bool nearSurface = false;

        /// <summary>
        /// Keyframe spacing in frames. The default of 1 records a key on every frame.
        /// </summary>
        [ExposedMember]
        private int dataPointInterval = 1;

        [ExposedMember]
        public float speedFactor = 1.0f;

        [ExposedMember]
        public double minimumSpeed = 1.0;

        [ExposedMember]
        public double maximumSpeed = 1.0E15;

        [ExposedMember]
        public float accelerationSpeed = 10.0f;

        private float _lookSpeed = 0.1f;

        [ExposedMember]
        public float lookSpeed
        {
            get { return _lookSpeed; } //look speed derived from the field of view
        }


        [ExposedMember]
        public float scrollSpeed = 0.25f;

        /// <summary>
        /// Scales each object's system radius in UpdateFrameDragObject. A larger value keeps the
        /// frame-drag object on a nearer, smaller body longer before it climbs to a parent.
        /// </summary>
        public float focusRadiusMultiplier = 1.0f;

        /// <summary>
        /// Copied from the first failing constraint in CheckConstraints.
        /// </summary>
        public Vector3d constraintEscapeVector = Vector3d.zero;

        /// <summary>
        /// Counts consecutive frames whose state pose failed a constraint. It returns to 0 on the
        /// first frame that passes.
        /// </summary>
        public int constraintFailures = 0;


        private UnityEngine.Transform _transform;

        [ExposedMember]
        public UnityEngine.Transform transform
        {
            get { return _transform; } //returns the transform of the camera object
        }


        [ExposedMember]
        public Quaternion rotation
        {
            get { return _transform.rotation; } //Returns the current rotation of the camera
        }

        GameObject gameObject;


        //Number of frames spent in the current stereo transition.
        private int stereoTransitionFrames = 0;


        //The prior stereoDistance estimate (from the previous frame)... used to measure transitions.
        private double oldStereoDistance = 0.0;


        //The previous look target... used to measure transitions.
        WeakSystemObject oldStereoObject = null;


        /// <summary>
        /// Runs once per frame for this camera. State updates come first, then the pose is applied
        /// and speed measured, and only then the closest-object search, which frame drag and near
        /// clip read. The left eye does the full work and ends by computing its eye offset from
        /// this frame's rotation. The right eye instead copies pose, field of view and eye
        /// distances from its partner before running the same derived steps.
        /// </summary>
        public void Update()
        {
            double dt = Common.Time.DeltaTimeManager.dtAsDouble;

            //Store old position to calculate speed.
            Vector3d oldPosition = _position;


            //Stereoscopic rendering:
            if (isUsingStereoscopic)
            {
                //the left [master] eye does all controlling:
                if (isLeftEye)
                {
                    UpdateCameraStates();
                    UpdateCamera();
                    _speed = ((_position - oldPosition).magnitude / dt);

                    UpdateClosestObjects();
                    UpdateFrameDragObject();
                    UpdateCenterViewObject();
                    UpdateNearClip();
                    UpdateStereoParameters();
                    UpdateMotionRecording();
                    // This runs after UpdateCamera so the offset uses this frame's rotation.
                    UpdateStereoscopicLeftEye();
                }
                //the right eye just copies and offsets:
                else
                {
                    // The right eye runs no state logic of its own. Its pose comes entirely from
                    // the partner's current values.
                    UpdateStereoscopicRightEye();

                    _speed = ((_position - oldPosition).magnitude / dt);
                    UpdateClosestObjects();
                    UpdateFrameDragObject();
                    UpdateCenterViewObject();
                    UpdateNearClip();
                    UpdateStereoParameters();
                    UpdateMotionRecording();
                }
            }
            //Everything is as normal:
            else
            {
                UpdateCameraStates();
                UpdateCamera();
                _speed = ((_position - oldPosition).magnitude / dt);

                //Determines the closest object to this camera.
                UpdateClosestObjects();

                UpdateFrameDragObject();

                UpdateCenterViewObject();
                UpdateNearClip();

                UpdateMotionRecording();
            }
            // Moves the scene marker last so that it matches the final pose of this frame.
            _systemObject.positionAnimationSource.Update();
            _systemObject.orientationAnimationSource.Update();
        }

        public void PrePostUpdate()
        {
            SystemObject body;
            // Picks against the visible list as outside code last filled it, in the order
            // SortVisibleList left it, using the mouse position UpdateCamera computed this frame.
            objectWasPickedByMouse = ViewportPick(relativeNormalizedMousePosition, out mouseCollisionPoint, out body);
            mousePickedBody = body;
        }


        Vector3d _position = Vector3d.zero;


        /// <summary>
        /// Near and far planes start at these values and are replaced by UpdateNearClip and
        /// UpdateFarClip.
        /// </summary>
        private float _nearClip = 1.0f;

        private float _farClip = 100.0f;
        /// <summary>
        /// Lower bound for the clamped near plane in UpdateNearClip.
        /// </summary>
        public float minimumNearClip = 3.0f;
        private Rect _pixelViewport = new Rect(0f, 0f, 0f, 0f);


        private void UpdateStereoscopicLeftEye()
        {
            //The eye distance controller will only be using the left eye.
            _focusDistanceController.Update();
            _parallaxTransitionSpeedController.Update();
            _stereoscopicEyeDistanceController.Update();
            _stereoscopicFocusPointController.Update();

            stereoscopicOffset = (Vector3d)(-transform.right) * stereoscopicEyeDistance;
        }


        private void UpdateStereoscopicRightEye()
        {
            // Mirrors the partner every frame: settings, field of view, eye distance, focus
            // distance, position and rotation are copied, and the offset is negated so this eye
            // sits on the opposite side. In side-by-side mode the viewport shifts right by its own
            // width, so (0, 0, 0.5, 1) becomes (0.5, 0, 0.5, 1). Anaglyph keeps the same viewport
            // for both eyes.
            settings.CopyFrom(_stereoscopicPartnerCamera.settings);
            fieldOfView = _stereoscopicPartnerCamera.fieldOfView;
            Rect n = _stereoscopicPartnerCamera.normalizedViewport;
            if (!isUsingAnaglyphic)
            {
                n.x += n.width;
            }
            normalizedViewport = n;
            stereoscopicEyeDistance = _stereoscopicPartnerCamera.stereoscopicEyeDistance;
            focusDistance = _stereoscopicPartnerCamera.focusDistance;

            stereoscopicOffset = -_stereoscopicPartnerCamera.stereoscopicOffset;

            _position = _stereoscopicPartnerCamera._position;
            transform.rotation = _stereoscopicPartnerCamera.transform.rotation;
        }
        

        private bool CheckConstraints(Vector3d position, Quaternion rotation)
        {
            // Tests the proposed pose against each active constraint and stops at the first
            // failure, storing that constraint's escape vector. Inactive constraints are skipped,
            // and an empty table passes. When several constraints fail, which one is reported
            // follows the Hashtable's enumeration order.
            foreach (ICameraConstraint constraint in constraints.Values)
            {
                if (constraint.isActive)
                {
                    if (!constraint.Check(position, rotation))
                    {
                        constraintEscapeVector = constraint.escape;
                        return false;
                    }
                }
            }

            return true;
        }


        //Radial basis function constraints.


        //Place this camera within a bounded sigmoid "wall" around the target object.
        [ExposedFunction]
        public void AddRadialSigmoidConstraint(string name, SystemObject target, SystemObject normal, double inner, double outer, double distance)
        {
            // Adding under an existing name replaces that constraint.
            if (constraints.ContainsKey(name))
            {
                RemoveConstraint(name);
            }
            constraints.Add(name, new RadialSigmoidConstraint(target, normal, inner, outer, distance, -1.0, 100.0));
        }


        [ExposedFunction]
        public void AddRadialInsideBoundedSigmoidConstraint(string name, SystemObject target, SystemObject normal, double inner, double outer, double distance, double innerR)
        {
            // Same as AddRadialSigmoidConstraint except that innerR is passed where that method
            // passes -1.0.
            if (constraints.ContainsKey(name))
            {
                RemoveConstraint(name);
            }
            constraints.Add(name, new RadialSigmoidConstraint(target, normal, inner, outer, distance, innerR, 100.0));
        }


        //Place this camera within a cubic "wall" around the target object.
        [ExposedFunction]
        public void AddRadialCubicConstraint(string name, SystemObject target, SystemObject normal, double inner, double outer, double distance)
        {
            // Adding under an existing name replaces that constraint.
            if (constraints.ContainsKey(name))
            {
                RemoveConstraint(name);
            }
            constraints.Add(name, new RadialCubicConstraint(target, normal, inner, outer, distance));
        }


        [ExposedFunction]
        public void RemoveConstraint(string name)
        {
            // Removing a name that is not present does nothing.
            if (constraints.ContainsKey(name))
            {
                constraints.Remove(name);
            }
        }


        private void UpdateCameraStates()
        {
            // During a transition the outgoing and incoming states both update, and no constraint
            // is checked. Otherwise the current state tries its update. If it is still the current
            // state afterwards and not disposed, its new pose is checked and rolled back with
            // Restore on failure. If the update replaced the state, the check is skipped for that
            // frame.
            if (isTransitioning)
            {
                _currentState.UpdateDuringTransitionFrom();
                _nextState.UpdateDuringTransitionTo();
            }
            else
            {
                //Store the state to detect changes.
                CameraState state = _currentState;

                state.TryUpdate(false);

                //If the state has not changed...
                if (state == _currentState && !state.disposed)
                {
                    if (!CheckConstraints(state.GetPosition(), state.GetOrientation()))
                    {
                        state.Restore();
                        constraintFailures++;
                    }
                    else
                    {
                        constraintFailures = 0;
                    }
                }
                else if (state.disposed)
                {
                    Console.Get().Write("Warning: tried to restore a disposed state!", false);
                }
            }

            forcedZoomSpeed = 0.0f;
            forcedFovSpeed = 0.0f;
        }

        private void UpdateCamera()
        {
            // Advances the FOV and viewport controllers, then rebuilds the pixel viewport and the
            // mouse position relative to it. Last it applies the pose: a running transition writes
            // it, and otherwise the current state's position and orientation are copied.
            _fieldOfViewControl.Update();
            _normalizedViewportControl.Update();

            //Update pixel viewport.
            _pixelViewport = normalizedViewport;
            _pixelViewport.x *= UnityEngine.Screen.width;
            _pixelViewport.y *= UnityEngine.Screen.height;
            _pixelViewport.width *= UnityEngine.Screen.width;
            _pixelViewport.height *= UnityEngine.Screen.height;

            //Calculate the relative mouse position and normalized mouse position.
            _relativeMousePosition = UnityEngine.Input.mousePosition;

            // Unity's mouse position is in screen pixels from the bottom-left, so subtracting the
            // viewport origin gives coordinates inside this view. Mouse (1440, 540) in viewport
            // (960, 0, 960, 1080) gives (480, 540), normalized to (0.5, 0.5). Points outside the
            // view fall below 0 or above 1.
            _relativeMousePosition.x -= pixelViewport.x;
            _relativeMousePosition.y -= pixelViewport.y;

            _relativeNormalizedMousePosition = _relativeMousePosition;
            _relativeNormalizedMousePosition.x /= pixelViewport.width;
            _relativeNormalizedMousePosition.y /= pixelViewport.height;

            //Calculate the look speed from the FOV.
            _lookSpeed = 5.7f * Mathf.Tan(fieldOfView * Mathf.Deg2Rad) * Mathf.Deg2Rad;

            // The look speed just set grows with the field of view: at 60 degrees it is 5.7 × tan
            // 60° ≈ 9.87, times π/180 ≈ 0.172, and narrower views turn more slowly. While
            // transitioning, the transition is created once, consuming any pending
            // cameraTransitionParameters. Each frame the transition's Update result is kept as the
            // transition for the next frame.
            if (isTransitioning)
            {
                //If we don't have a camera transition yet, start one:
                if (_cameraTransition == null)
                {
                    if (cameraTransitionParameters == null)
                    {
                        _cameraTransition = new CameraTransition(_currentState, _nextState);
                    }
                    else
                    {
                        _cameraTransition = new CameraTransition(_currentState, _nextState, cameraTransitionParameters);
                        cameraTransitionParameters = null;
                    }
                }
                _cameraTransition = _cameraTransition.Update(Common.Time.DeltaTimeManager.dtAsDouble, this);
            }
            else
            {
                _position = _currentState.GetPosition();
                transform.rotation = _currentState.GetOrientation();
            }

            // The clamp runs after either pose source, so neither a state nor a transition can
            // leave the camera beyond maxDistance.
            if (_position.sqrMagnitude > (maxDistance * maxDistance))
            {
                _position = _position.normalized * maxDistance;
            }
        }


        private void UpdateNearClip()
        {
            // The near plane is the center distance minus 1.5 extent radii, scaled by a corner
            // correction for the field of view and aspect ratio. It is clamped between
            // minimumNearClip and 2,000,000 times the correction. A center 1000 away with extent
            // radius 100 gives 850 before correction. With no closest object the previous near
            // clip stays.
            if (closestObject != null)
            {
                //The center of the closest object is used for both stability and safety.
                double closestObjectDistanceFromCenter = (_position - closestObject.worldPosition).magnitude;

                //The near clipping plane is determined as the closestObjectDistance - 1.5 * closestObject.extentRadius
                float nearClip = (float)(closestObjectDistanceFromCenter - (closestObject.extentRadius * 1.50f));

                //Correct the near plane for this camera's aspect ratio.
                float correction = CameraUtil.ClipCornerCorrection(fieldOfView, aspectRatio);

                _nearClip = Mathf.Clamp(nearClip * correction, minimumNearClip, 2000000.0f * correction);
            }
        }


        private void UpdateStereoParameters()
        {
            // Picks the object to converge on: the look target, or the closest object when there
            // is none. The closest object also replaces a look target that is more than twice as
            // far away, for example 5000 against 2000. A change of object starts a transition
            // counted in frames, during which the eye distance eases toward its new value instead
            // of jumping.
            SystemObject lookTarget = _lookTarget ?? _closestObject;

            //Prefer the closest object if the look target is much farther away:
            if (lookTarget != closestObject)
            {
                SystemObject closest = _closestObject;
                double distToTarget = (_position - lookTarget.worldPosition).magnitude;
                double distToClosest = (_position - closest.worldPosition).magnitude;
                if (distToTarget > 2.0 * distToClosest)
                {
                    lookTarget = _closestObject;
                }
            }

            //If the look target has changed, initiate a transition:
            if (stereoTransitionFrames == 0 && lookTarget != (SystemObject)oldStereoObject)
            {
                ++stereoTransitionFrames;
            }

            //If we have a target and are not near a surface, use its real distance for stereoscopic measurements:
            if (lookTarget != null && nearSurface == false)
            {
                // rd is the distance to the target's extent surface. Because wd is rd ×
                // tan(fov/2), the ratio inside e is 0.5 for any non-zero rd, so e reduces to 2p.
                // With rd 1000 at 60 degrees: wd ≈ 577.4, p ≈ 22.1 with the default maxParallax, e
                // ≈ 44.2, and each eye is set about 22.1 from center.
                double rd = (_position - lookTarget.worldPosition).magnitude - lookTarget.extentRadius;

                //Determine the width of the viewframe at distance "d":
                double wd = rd * System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2.0f);

                //Determine the parallax necessary so that the target object exists behind the screen:
                double p = maxParallax * wd;

                //Determine the distance necessary so that point p is behind the screen:
                //this is the distance to make sure the other camera is looking at the same part of the same scene
                double e = -p / ((wd / (rd * 2.0f * System.Math.Tan(fieldOfView / 2.0f * Mathf.Deg2Rad))) - 1.0f);

                //Determine the focus point at the target object:
                //this is where the cameras should converge
                focusDistance = ((_position - lookTarget.worldPosition).magnitude + 2.0f * lookTarget.extentRadius) *
                                stereoscopicFocusPoint;

                // The focus distance just set is the center distance plus two extent radii, times
                // the focus-point multiplier: 1100 + 200 at multiplier 1 gives 1300. A stored zero
                // would divide by zero in the ratio below, so the first measurement starts from 1.
                if (oldStereoDistance == 0.0)
                {
                    oldStereoDistance = 1.0;
                }

                //If we are transitioning, update the cameras gradually (period):
                if (stereoTransitionFrames > 0)
                {
                    //Do a gradual linear readjustment.
                    float transitionAmount = Mathf.Abs((float)(e / oldStereoDistance - 1.0));
                    // The transition amount is the relative gap between the new full separation
                    // and last frame's: 44.2 against 40 gives about 0.105. Below 0.01 the
                    // transition counts as settled and the frame counter returns to 0.
                    if (transitionAmount < 0.01)
                    {
                        stereoTransitionFrames = 0;
                    }

                    // After more than 4 frames with a gap above 0.1, the speed multiplier becomes
                    // 7.5a² + 7.5a. For a = 0.5 that is 5.625, and for a = 0.105 it is about 0.87.
                    if (stereoTransitionFrames > 4 && transitionAmount > 0.1)
                    {
                        stereoBoost = 7.5f * transitionAmount * transitionAmount + 7.5f * transitionAmount;
                    }
                    else
                    {
                        stereoBoost = 1.0f;
                    }

                    ++stereoTransitionFrames;

                    // Each eye moves toward e/2. The value stored after this block for next
                    // frame's ratio is the controller's current separation times two, not e, so
                    // the ratio measures how far the eyes still lag behind the target.
                    _stereoscopicEyeDistanceController.TransitionTo(e / 2.0, stereoBoost * parallaxTransitionSpeed);
                }
                else
                {
                    //Center at targeted distance.
                    _stereoscopicEyeDistanceController.Set(e / 2.0);
                }

                //Set new old distance.
                oldStereoDistance = stereoscopicEyeDistance * 2.0;
            }
            //If we don't have an applicable camera target, then use the default distances:
            else
            {
                // With no target, or with nearSurface set, the separation eases toward
                // surfaceEyeSeparation. If a target exists, the focus distance still follows it by
                // the same formula as above.
                _stereoscopicEyeDistanceController.TransitionTo(surfaceEyeSeparation, parallaxTransitionSpeed);
                if (lookTarget != null)
                {
                    focusDistance = (((_position - lookTarget.worldPosition).magnitude + 2.0f * lookTarget.extentRadius) * stereoscopicFocusPoint);
                }
            }
        }


        private bool _hasFoundObjectUnderMouse = false;

        private WeakSystemObject _objectUnderMouse = null; //the simulated object that can be picked with the mouse

        private WeakSystemObject[] _visibleList;


        public void UpdateFarClip()
        {
            // Walks the visible list from the end and takes the first entry whose weak reference
            // is still good, which is the last live entry in comparer order after SortVisibleList.
            // The far plane is that object's transform distance from the origin plus its extent
            // radius scaled for this camera, and never less than 9,450,000. An empty list, or a
            // list with no live entries, gives exactly that floor.
            SystemObject farObject = null;

            //Visible list goes backwards to find the last valid object.
            for (int i = _visibleList.Length - 1; i >= 0; --i)
            {
                if (_visibleList[i].isGood)
                {
                    farObject = _visibleList[i];
                    break;
                }
            }


            if (farObject != null)
            {
                float farDistance = farObject.transform.position.magnitude + farObject.extentRadius * farObject.scaleFactor[this];
                _farClip = Mathf.Max(9450000.0f, farDistance);
            }
            else
            {
                _farClip = 9450000.0f;
            }
        }


        private WeakSystemObject _closestObject = null;

        private WeakSystemObject _closestStar = null;

        private double _distanceToClosestObjectCenter = Double.PositiveInfinity;

        private double _distanceToClosestObjectSurface = Double.PositiveInfinity;

        private double _distanceToClosestStarCenter = Double.PositiveInfinity;


        private void UpdateClosestObjects()
        {
            // Clears the previous results, then walks the whole hierarchy from the root. Each
            // frame this visits every object that is not completely suppressed.
            _closestObject = null;
            _distanceToClosestObjectCenter = Double.PositiveInfinity;
            _distanceToClosestObjectSurface = Double.PositiveInfinity;

            _closestStar = null;
            _distanceToClosestStarCenter = Single.MaxValue;

            FindClosestObjects(Application.Get().root);
        }


        private void FindClosestObjects(SystemObject systemObject)
        {
            // A depth-first search. A completely suppressed object removes its whole subtree,
            // while ghosts and unapproachable objects are skipped themselves but their children
            // are still searched. The closest object is ranked by surface distance: center 1000
            // away with radius 900 (surface 100) beats center 200 away with radius 1 (surface
            // 199). The closest star is ranked by center distance. On a tie the first object found
            // is kept.
            if (!systemObject.isSuppressedCompletely)
            {
                //We don't care about ghosts at this level.
                if (!systemObject.isAGhost)
                {
                    if (!systemObject.isUnapproachable)
                    {
                        double distanceToCenter = (systemObject.worldPosition - _position).magnitude; //distance to "center" of the object
                        double distanceToSurface = distanceToCenter - systemObject.objectRadius; //distance to "surface" of the object

                        if (distanceToSurface < _distanceToClosestObjectSurface)
                        {
                            _closestObject = systemObject;
                            _distanceToClosestObjectCenter = distanceToCenter;
                            _distanceToClosestObjectSurface = distanceToSurface;
                        }

                        if (systemObject.isAStar && distanceToCenter < _distanceToClosestStarCenter)
                        {
                            _closestStar = systemObject;
                            _distanceToClosestStarCenter = distanceToCenter;
                        }
                    }
                }
                foreach (SystemObject child in systemObject.children)
                {
                    FindClosestObjects(child);
                }
            }
        }


        private WeakSystemObject _frameDragObject = null;

        private WeakSystemObject _centerViewObject = null;

        private float closestCenterViewAngle = 0.0f;

        private WeakSystemObject _followTarget = null;

        private WeakSystemObject _lookTarget = null;

        private bool _isInOverShoulderMode = false;

        private WeakComponent _flyOverTarget = null;

        private void UpdateFrameDragObject()
        {
            // Starts at the closest object and climbs parents while the camera is farther than
            // that object's system radius times focusRadiusMultiplier, so the result is the
            // nearest ancestor whose neighborhood contains the camera. The loop ends at the first
            // such object or when the parent chain runs out. With no closest object the result is
            // null.
            if (closestObject == null)
            {
                _frameDragObject = null;
            }
            else
            {
                //Rather than having frame drag take an explicit list of parents for focus object, use the hierarchy instead.
                //This assumes decent spacing of child levels (the physical neighborhood should be small to separate ghost levels)
                //(and it scales better as well...)
                SystemObject frameDragObject = closestObject;
                while (frameDragObject.realDistance[this] > frameDragObject.systemRadius * focusRadiusMultiplier)
                {
                    frameDragObject = frameDragObject.parent;
                    if (frameDragObject == null)
                    {
                        //We do NOT want to return null if we didn't find an object, because the frame focus will reset and cause a sudden and drastic scaling change.
                        break;
                    }
                    if (!frameDragObject.isAGhost)
                    {
                        continue;
                    }
                }
                _frameDragObject = frameDragObject;
            }
        }


        private void UpdateCenterViewObject()
        {
            //If we're looking at something (if it exists and hasn't been blocked by something else):
            if (lookTarget != null)
            {
                _centerViewObject = _lookTarget;
            }
            else
            {
                _centerViewObject = null;
                closestCenterViewAngle = Single.PositiveInfinity;
                FindCenterViewObject(Application.Get().root);
            }
        }


        private void FindCenterViewObject(SystemObject systemObject)
        {
            // Keeps the smallest angle between the forward vector and the direction to each
            // object, counting only angles under half the field of view. At 60 degrees, an object
            // 31 degrees off axis never qualifies. Suppressed subtrees are skipped as in
            // FindClosestObjects.
            if (!systemObject.isSuppressedCompletely)
            {
                //we don't care about ghosts at this level:
                if (!systemObject.isAGhost)
                {
                    float lookAngle = Mathf.Abs(Vector3.Angle(transform.forward, (Vector3)(systemObject.worldPosition - _position)));

                    if (lookAngle < closestCenterViewAngle && lookAngle < fieldOfView * 0.5f)
                    {
                        _centerViewObject = systemObject;
                        closestCenterViewAngle = lookAngle;
                    }
                }
                foreach (SystemObject child in systemObject.children)
                {
                    FindCenterViewObject(child);
                }
            }
        }


        public void ResetObjectUnderMouse()
        {
            // Starts a new round of TryToSetAsObjectUnderMouse calls by clearing the flag, the
            // object and the distance, so that the next candidate wins.
            _hasFoundObjectUnderMouse = false;
            _distanceToObjectUnderMouse = double.PositiveInfinity;
            _objectUnderMouse = null;
        }


        public bool TryToSetAsObjectUnderMouse(SystemObject target, double distanceFromCamera)
        {
            // Keeps the nearest candidate of the current round. A call wins only with a strictly
            // smaller distance; the previous winner's highlight for this camera is then cleared
            // and the new object's set. On equal distances the earlier object stays. A null target
            // is ignored and the call returns false.
            if (target != null)
            {
                //Has another object already been selected? May happen if this object is nested (child object or ghost).
                bool wasSet = (distanceFromCamera < _distanceToObjectUnderMouse);
                if (wasSet)
                {
                    if (objectUnderMouse != null)
                    {
                        objectUnderMouse.isHighlighted[this] = false;
                    }

                    _hasFoundObjectUnderMouse = true;
                    _distanceToObjectUnderMouse = distanceFromCamera;
                    _objectUnderMouse = target;

                    target.isHighlighted[this] = true;
                    return true;
                }
            }
            return false;
        }


        //Checks what object is in px, py using coordinates between 0 and 1.
        public bool ViewportPick(Vector3 normalizedCoordinates, out Vector3 collisionPoint, out SystemObject pickedBody)
        {
            P.X.Start("Ray cast");
            // Builds a camera-space ray through a point on the plane z = 1, using tan(fov/2) as
            // the half-height and that times the aspect ratio as the half-width, then rotates it
            // into world directions. The center (0.5, 0.5) points straight ahead. At 60 degrees
            // and 16:9, the corner (1, 1) gives about (1.026, 0.577, 1). The ray origin is left at
            // zero rather than set to the camera position.
            float fovTan = UnityEngine.Mathf.Tan(fieldOfView / 2f * UnityEngine.Mathf.Deg2Rad);
            float halfWidth = fovTan * aspectRatio;
            Common.Geometry.Ray worldRay = new Common.Geometry.Ray();
            worldRay.origin = UnityEngine.Vector3.zero;
            worldRay.direction.x = halfWidth * (normalizedCoordinates.x * 2.0f - 1.0f);
            worldRay.direction.y = fovTan * (normalizedCoordinates.y * 2.0f - 1.0f);
            worldRay.direction.z = 1;
            worldRay.direction = transform.TransformDirection(worldRay.direction);

            var r = Raycast(worldRay, out collisionPoint, out pickedBody);
            P.X.End();
            return r;
        }

        
        private bool Raycast(Common.Geometry.Ray ray, out Vector3 collisionPoint, out SystemObject collisionBody)
        {
            // Returns the first live entry, in visible-list order, whose own raycast hits.
            // SortVisibleList therefore decides which of several overlapping objects is reported.
            // With no hit, the point is zeroed and the body is null.
            foreach (WeakSystemObject body in _visibleList)
            {
                if (!body.isGood)
                {
                    continue;
                }
                bool hit = ((SystemObject)body).Raycast(ray, out collisionPoint);
                if (hit)
                {
                    collisionBody = body;
                    return true;
                }
            }
            collisionPoint = Vector3.zero;
            collisionBody = null;
            return false;
        }


        public void ClearVisibleList()
        {
            // Outside code rebuilds the list with ClearVisibleList, AddToVisibleList and
            // SortVisibleList. The entries are weak references, which is why every reader checks
            // isGood.
            _visibleList = ArrayUtil<WeakSystemObject>.Create(0);
        }


        public void AddToVisibleList(SystemObject obj)
        {
            ArrayUtil<WeakSystemObject>.Add(ref _visibleList, obj);
        }


        public void SortVisibleList()
        {
            Array.Sort(_visibleList, systemObjectComparer);
        }


        public void SetNextState(CameraState state)
        {
            // Queues state as the transition target and drops any running transition so that
            // UpdateCamera builds a new one. If a target was already pending, the old current and
            // pending states are both disposed, and the new transition starts from a DummyCamera.
            _cameraTransition = null;
            if (_nextState != null)
            {
                _currentState.Dispose();
                _nextState.Dispose();
                _currentState = new DummyCamera(this); //we don't want to send the next state since it's owned by a disposed target
            }
            _nextState = state;
        }


        [ExposedFunction]
        public void SetNextStateImmediately(CameraState state)
        {
            // Replaces the current state at once and cancels any pending state. Nothing
            // interpolates, so the next Update applies the new state's pose directly.
            _currentState.Dispose();
            _currentState = state;
            if (_nextState != null)
            {
                _nextState.Dispose();
            }
            _nextState = null;
        }


        public void SetNextStateImmediately()
        {
            // Promotes the pending state without a transition. It expects a state to be pending;
            // with none, the current state becomes null.
            _currentState.Dispose();
            _currentState = _nextState;
            _nextState = null;
        }


        [ExposedFunction]
        public void CopyState(Camera otherCamera)
        {
            // A null camera is ignored. Otherwise the pending and current states are disposed, and
            // a DummyCamera built from the other camera takes over immediately.
            if (otherCamera != null)
            {
                if (_nextState != null)
                {
                    _nextState.Dispose();
                }
                _currentState.Dispose();
                _currentState = new DummyCamera(this, otherCamera);
                _nextState = null;
            }
        }


        [ExposedFunction]
        public void SetConstantCamera()
        {
            // Like the other Set camera methods below, this disposes any pending state and the
            // current one and installs the new state with no transition. GoToConstantCamera
            // instead queues a ConstantCamera through SetNextState.
            if (_nextState != null)
            {
                _nextState.Dispose();
            }
            _currentState.Dispose();
            _currentState = new ConstantCamera(this);
            _nextState = null;
        }


        [ExposedFunction]
        public void GoToConstantCamera()
        {
            SetNextState(new ConstantCamera(this));
        }


        [ExposedFunction]
        public void SetDummyCamera()
        {
            if (_nextState != null)
            {
                _nextState.Dispose();
            }
            _currentState.Dispose();
            _currentState = new DummyCamera(this);
            _nextState = null;
        }


        [ExposedFunction]
        public void SetFreeDummyCamera()
        {
            if (_nextState != null)
            {
                _nextState.Dispose();
            }
            _currentState.Dispose();
            // This dummy is built from the camera's current position and rotation.
            _currentState = new DummyCamera(this, position, transform.rotation);
            _nextState = null;
        }


        [ExposedFunction]
        public void SetFreeFollowDummyCamera()
        {
            if (_nextState != null)
            {
                _nextState.Dispose();
            }
            _currentState.Dispose();
            // Same as SetFreeDummyCamera, except that the follow target is also passed to the
            // dummy.
            _currentState = new DummyCamera(this, position, followTarget, transform.rotation);
            _nextState = null;
        }


        [ExposedFunction]
        public void PrepareCompareObjectTransition()
        {
            // Acts only when a compare object is active. The compare object's parent is passed to
            // the dummy as its follow target but is not stored in _followTarget.
            if (ComparisonManager.Get().activeCompareObject != null)
            {
                SystemObject followTarget = ComparisonManager.Get().activeCompareObject.parent;
                if (_nextState != null)
                {
                    _nextState.Dispose();
                }
                _currentState.Dispose();
                _currentState = new DummyCamera(this, position, followTarget, transform.rotation);
                _nextState = null;
            }
        }


        [ExposedFunction]
        public void ResetCamera()
        {
            // Clears all targets and queues a transition to a fixed point on the +y axis.
            // Euler(90, 0, 0) pitches Unity's forward vector down to −y, so the camera looks back
            // toward the origin.
            _followTarget = null;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            FlyLookCamera newCamera = new FlyLookCamera(this, null, null, Vector3d.up * 1.083626E+10, Quaternion.Euler(90, 0, 0));

            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void SetFreeFly()
        {
            // Drops the follow target and over-shoulder mode but keeps any look target, and swaps
            // in a FlyLookCamera at once. When a look target exists it is passed to the new state.
            _followTarget = null;
            _isInOverShoulderMode = false;

            if (lookTarget == null)
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, null, null);
                SetNextStateImmediately(newCamera);
            }
            else
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, null, _lookTarget);
                SetNextStateImmediately(newCamera);
            }
        }


        [ExposedFunction]
        public void SetFreeLook()
        {
            // Clears only the look target. A follow target is kept: over-shoulder mode queues an
            // OverShoulderCamera with a transition, and the other cases swap in a FlyLookCamera at
            // once.
            _lookTarget = null;

            if (followTarget == null)
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, null, null);
                SetNextStateImmediately(newCamera);
            }
            else if (_isInOverShoulderMode)
            {
                OverShoulderCamera newCamera = new OverShoulderCamera(this, _followTarget);
                SetNextState(newCamera);
            }
            else
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, _followTarget, null);
                SetNextStateImmediately(newCamera);
            }
        }


        [ExposedFunction]
        public void FlyToObject(SystemObject target)
        {
            // Stops at 5 fly-to radii from the target, with no speed override, so the state keeps
            // its default speed.
            SetFlyTo(target, 5.0, 0);
        }

        [ExposedFunction]
        public void ManualCamera(SystemObject target)
        {
            // Same stop distance, but the target's flyToRadius is passed as the speed override.
            // SetFlyTo only applies it when it is above zero.
            SetFlyTo(target, 5.0, target.flyToRadius);
        }

        public void SetFlyTo(SystemObject target, double distance, double manual_speed = 0.0)
        {
            // Follow and look targets are cleared, and the target is only set as the new state's
            // frame parent. A flyToRadius of 0 falls back to objectRadius. The stop point lies on
            // the line from the camera to the target, short of it by radius times distance: camera
            // at the origin, target at (100, 0, 0), radius 2 and distance 5 give (90, 0, 0),
            // facing +x.
            _followTarget = null;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            double flyToRadius = target.flyToRadius;
            if (target.flyToRadius == 0.0)
            {
                flyToRadius = target.objectRadius;
            }

            Vector3d targetPosition = target.worldPosition;
            Vector3d vectorToTarget = (targetPosition - _position).normalized;

            double distance2 = distance;

            Vector3d offsetPosition = targetPosition - (vectorToTarget * flyToRadius * distance2);
            UnityEngine.Quaternion lookAtRotation = UnityEngine.Quaternion.LookRotation((Vector3)vectorToTarget, UnityEngine.Vector3.up);

            FlyLookCamera flyCamera = new FlyLookCamera(this, null, null, offsetPosition, lookAtRotation);
            flyCamera.freeFly.SetFrameParent(target);
            //if manual speed > 0, we override the default.
            if (manual_speed > 0)
            {
                flyCamera.freeFly.manual_speed = manual_speed;
            }
            SetNextState(flyCamera);
        }


        [ExposedFunction]
        public void SetPositionAndOrientation(Vector3d worldPosition, Quaternion worldOrientation)
        {
            _followTarget = null;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            // Jumps immediately to the given pose, with the root object passed as the state's
            // frame and all targets cleared.
            FlyLookCamera flyCamera = new FlyLookCamera(this, Application.Get().root, null, worldPosition, worldOrientation);
            SetNextStateImmediately(flyCamera);
        }

        public void UpdatePositionAndOrientation(Vector3d worldPosition, Quaternion worldOrientation)
        {
            // Writes the pose directly without touching any state. UpdateCamera overwrites it on
            // the next frame from the current state or the transition, so a value written here
            // lasts only until then unless it is written again.
            _position = worldPosition;
            _transform.rotation = worldOrientation;
        }


        [ExposedFunction]
        public void SetPositionAndOrientationLockOn(Vector3d worldPosition, Quaternion worldOrientation, Explorer.Objects.SystemObject target)
        {
            _followTarget = null;
            // Like SetPositionAndOrientation, but the target is kept as the look target and passed
            // to the new state.
            _lookTarget = target;

            _isInOverShoulderMode = false;

            FlyLookCamera flyCamera = new FlyLookCamera(this, Application.Get().root, target, worldPosition, worldOrientation);
            SetNextStateImmediately(flyCamera);
        }


        [ExposedFunction]
        public void FlyToPosition(Vector3d targetPosition)
        {
            _followTarget = null;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            // Queues a transition to the point, facing along the direction of travel from the
            // current position. All targets are cleared.
            Vector3d vectorToTarget = (targetPosition - _position).normalized;
            UnityEngine.Quaternion lookAtRotation = UnityEngine.Quaternion.LookRotation((Vector3)vectorToTarget, UnityEngine.Vector3.up);

            FlyLookCamera flyCamera = new FlyLookCamera(this, null, null, targetPosition, lookAtRotation);
            SetNextState(flyCamera);
        }


        [ExposedFunction]
        public void TransitionCameraFromTo(Vector3d startingPosition, Quaternion startingOrientation, Vector3d endingPosition, Quaternion endingOrientation, double transitionLength)
        {
            _followTarget = null;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            // Jumps to the start pose first, then queues the end pose. The transition is built
            // after SetNextState because SetNextState clears _cameraTransition; building it here
            // means UpdateCamera uses it instead of creating a default one. The speed multiplier
            // is 2 divided by the length, so a length of 4 gives 0.5.
            DummyCamera startCamera = new DummyCamera(this, startingPosition, startingOrientation);
            SetNextStateImmediately(startCamera);

            DummyCamera endCamera = new DummyCamera(this, endingPosition, endingOrientation);

            CameraTransitionParameters cameraTransitionParameters = new CameraTransitionParameters();
            cameraTransitionParameters.transitionSpeedMultiplier = 2d / transitionLength;

            SetNextState(endCamera);
            _cameraTransition = new CameraTransition(startCamera, endCamera, cameraTransitionParameters);
        }


        [ExposedFunction]
        public void TransitionCameraTo(Vector3d endingPosition, Quaternion endingOrientation, double transitionLength)
        {
            _followTarget = null;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            // The transition is left for UpdateCamera to create. The parameters stored below are
            // what it consumes when it builds the transition from the current state.
            DummyCamera endCamera = new DummyCamera(this, endingPosition, endingOrientation);

            CameraTransitionParameters cameraTransitionParameters = new CameraTransitionParameters();
            cameraTransitionParameters.transitionSpeedMultiplier = 2d / transitionLength;

            SetNextState(endCamera);
            this.cameraTransitionParameters = cameraTransitionParameters;
        }


        [ExposedFunction]
        public void TransitionCameraRelativeTo(SystemObject relativeObject, Vector3d endingRelativePosition, Quaternion endingOrientation, double transitionLength)
        {
            // as TransitionCameraTo, to an end that follows the object
            Vector3d endingPosition = relativeObject.worldPosition + endingRelativePosition;
            TransitionCameraTo(endingPosition, endingOrientation, transitionLength);
            // Replaces the pending absolute end with one that follows relativeObject. Because a
            // state is already pending, SetNextState disposes the current and pending states and
            // starts from a DummyCamera, while the stored transition parameters remain for
            // UpdateCamera. The follow target is set last because TransitionCameraTo clears it.
            SetNextState(new DummyCamera(this, endingPosition, relativeObject, endingOrientation));
            _followTarget = relativeObject;
        }


        [ExposedFunction]
        public void StrafeToPosition(Vector3d targetPosition)
        {
            // Unlike FlyToPosition, the look target is kept and passed to the new state in two
            // arguments.
            _followTarget = null;
            _isInOverShoulderMode = false;

            Vector3d vectorToTarget = (targetPosition - _position).normalized;
            UnityEngine.Quaternion lookAtRotation = UnityEngine.Quaternion.LookRotation((Vector3)vectorToTarget, UnityEngine.Vector3.up);

            FlyLookCamera flyCamera = new FlyLookCamera(this, null, _lookTarget, targetPosition, lookAtRotation, _lookTarget);
            SetNextState(flyCamera);
        }


        [ExposedFunction]
        public void SetLocalPointLimitedLookAtCamera(SystemObject target)
        {
            // The target becomes both the follow and the look target before the state is queued.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            LocalPointLimitedLookAtCamera flyCamera = new LocalPointLimitedLookAtCamera(this, target);
            SetNextState(flyCamera);
        }


        [ExposedFunction]
        public void LookAtObject(SystemObject target)
        {
            // The look target is cleared and the target is only handed to the new state, whereas
            // LockOnToObject stores it as _lookTarget. The state type follows the current follow
            // and over-shoulder settings, and every branch queues a transition.
            _lookTarget = null;

            if (followTarget == null)
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, null, null, target);
                SetNextState(newCamera);
            }
            else if (_isInOverShoulderMode)
            {
                OverShoulderCamera newCamera = new OverShoulderCamera(this, _followTarget, target);
                SetNextState(newCamera);
            }
            else
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, _followTarget, null, target);
                SetNextState(newCamera);
            }
        }


        [ExposedFunction]
        public void FollowObject(SystemObject target)
        {
            // Sets the follow target with no look target. The target is passed both as the follow
            // target and as the state's last argument.
            _followTarget = target;
            _lookTarget = null;
            _isInOverShoulderMode = false;

            FlyLookCamera newCamera = new FlyLookCamera(this, _followTarget, null, _followTarget);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void LockOnToObject(SystemObject target)
        {
            // Stores the lock first. With a follow target in over-shoulder mode this becomes a
            // PovCamera, and GoToPovOfObject relies on that by calling GoOverShoulderOfObject
            // first.
            _lookTarget = target;

            if (followTarget == null)
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, null, _lookTarget, _lookTarget);
                SetNextState(newCamera);
            }
            else if (_isInOverShoulderMode)
            {
                PovCamera newCamera = new PovCamera(this, _followTarget, _lookTarget);
                SetNextState(newCamera);
            }
            else
            {
                FlyLookCamera newCamera = new FlyLookCamera(this, _followTarget, _lookTarget, _lookTarget);
                SetNextState(newCamera);
            }
        }


        [ExposedFunction]
        public void FlyToGodsEyeAboveObject(SystemObject target)
        {
            // Places the orbit offset straight up from the target by 1.5 system radii, so a system
            // radius of 1000 gives (0, 1500, 0).
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            OrbitCamera newCamera = new OrbitCamera(this, _followTarget, false, Vector3d.up * (target.systemRadius) * 1.5);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void FlyToGodsEyeAboveObjectAtDistance(SystemObject target, double distance)
        {
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            // flyToRadius falls back to objectRadius when it is 0, as in SetFlyTo. The offset is
            // straight up, radius times distance.
            double flyToRadius = target.flyToRadius == 0.0 ? target.objectRadius : target.flyToRadius;

            OrbitCamera newCamera = new OrbitCamera(this, _followTarget, false, Vector3d.up * flyToRadius * distance);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void GoOverShoulderOfObject(SystemObject target)
        {
            GoOverShoulderOfObjectAtDistance(target, 1.0);
        }


        [ExposedFunction]
        public void GoOverShoulderOfObjectAtDistance(SystemObject target, double distance)
        {
            // Both zoom values are set to distance, so the zoom starts there instead of easing in.
            // The orientation faces the object from the current position.
            _followTarget = target;
            _lookTarget = null;
            _isInOverShoulderMode = true;

            Vector3d targetPosition = target.worldPosition;
            Vector3d vectorToTarget = (targetPosition - _position).normalized;
            UnityEngine.Quaternion lookAtRotation = UnityEngine.Quaternion.LookRotation((Vector3)vectorToTarget, UnityEngine.Vector3.up);

            OverShoulderCamera transitionOffCamera = new OverShoulderCamera(this, _followTarget, lookAtRotation);
            transitionOffCamera.zoomController.targetZoomLevel = (float)distance;
            transitionOffCamera.zoomController.zoomLevel = (float)distance;
            SetNextState(transitionOffCamera);
        }


        [ExposedFunction]
        public void GoToPovOfObject(SystemObject shoulderTarget, SystemObject target)
        {
            // Two states are queued in a row. The second SetNextState finds the first still
            // pending, so both are disposed and the PovCamera transitions from a DummyCamera.
            GoOverShoulderOfObject(shoulderTarget);
            LockOnToObject(target);
        }


        [ExposedFunction]
        public void OrbitToObject(SystemObject target)
        {
            OrbitToObjectAtDistance(target, 3.0);
        }


        [ExposedFunction]
        public void OrbitToObjectAtDistance(SystemObject target, double distance)
        {
            // Keeps the current direction from the target and rescales it: a camera at (0, 0, −10)
            // with the target at the origin, radius 2 and distance 3 gives offset (0, 0, −6). When
            // the camera sits exactly on the target, −forward supplies a direction to normalize.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            double flyToRadius = target.flyToRadius == 0.0 ? target.objectRadius : target.flyToRadius;
            Vector3d positionOffsetFromTarget = position - target.worldPosition;

            if (positionOffsetFromTarget == Vector3d.zero)
            {
                positionOffsetFromTarget = -Vector3d.forward;
            }

            OrbitCamera newCamera = new OrbitCamera(this, _followTarget, false, positionOffsetFromTarget.normalized * flyToRadius * distance);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void OrbitToObjectAtOrientation(SystemObject target, Quaternion orientation, double distance)
        {
            // Places the camera along the orientation's back vector from the target, so the
            // orientation's forward points from the camera toward the target.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            double flyToRadius = target.flyToRadius == 0.0 ? target.objectRadius : target.flyToRadius;

            OrbitCamera newCamera = new OrbitCamera(this, _followTarget, false, (Vector3d)(orientation * UnityEngine.Vector3.back) * flyToRadius * distance);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void MatchedUpCameraToObject(SystemObject target)
        {
            MatchedUpCameraToObjectAtDistance(target, 3.0);
        }


        [ExposedFunction]
        public void MatchedUpCameraToObjectAtDistance(SystemObject target, double distance)
        {
            // Uses the same offset rule as OrbitToObjectAtDistance, with a MatchedUpCamera as the
            // state.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            double flyToRadius = target.flyToRadius == 0.0 ? target.objectRadius : target.flyToRadius;
            Vector3d positionOffsetFromTarget = position - target.worldPosition;

            if (positionOffsetFromTarget == Vector3d.zero)
            {
                positionOffsetFromTarget = -Vector3d.forward;
            }

            MatchedUpCamera newCamera = new MatchedUpCamera(this, _followTarget, false, positionOffsetFromTarget.normalized * flyToRadius * distance);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void OrbiterCameraToObject(SystemObject target)
        {
            OrbiterCameraToObjectAtDistance(target, 3.0);
        }


        [ExposedFunction]
        public void OrbiterCameraToObjectAtDistance(SystemObject target, double distance)
        {
            // Uses the same offset rule as OrbitToObjectAtDistance, with an OrbiterCamera as the
            // state.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            double flyToRadius = target.flyToRadius == 0.0 ? target.objectRadius : target.flyToRadius;
            Vector3d positionOffsetFromTarget = position - target.worldPosition;

            if (positionOffsetFromTarget == Vector3d.zero)
            {
                positionOffsetFromTarget = -Vector3d.forward;
            }

            OrbiterCamera newCamera = new OrbiterCamera(this, _followTarget, false, positionOffsetFromTarget.normalized * flyToRadius * distance);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void FreeOrbiterCameraToObjectAtDistance(SystemObject target, double distance)
        {
            // Uses the same offset rule as OrbitToObjectAtDistance, with a FreeOrbiterCamera as
            // the state.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            double flyToRadius = target.flyToRadius == 0.0 ? target.objectRadius : target.flyToRadius;
            Vector3d positionOffsetFromTarget = position - target.worldPosition;

            if (positionOffsetFromTarget == Vector3d.zero)
            {
                positionOffsetFromTarget = -Vector3d.forward;
            }

            FreeOrbiterCamera newCamera = new FreeOrbiterCamera(this, _followTarget, false, positionOffsetFromTarget.normalized * flyToRadius * distance);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void FlyOverObject(SystemObject target)
        {
            // Stops just outside the object, at 1.05 object radii along the approach line. The
            // look-at rotation is turned −90 degrees about its local right axis, so the view faces
            // perpendicular to the approach direction rather than into the body. The spheroid body
            // is stored so flyOverTarget can return it.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            _flyOverTarget = target.GetSpheroidBody();

            Vector3d targetPosition = target.worldPosition;
            Vector3d vectorToTarget = (targetPosition - _position).normalized;
            Vector3d offsetPosition = targetPosition - (vectorToTarget * target.objectRadius * 1.05);
            Quaternion lookAtRotation = Quaternion.LookRotation((Vector3)vectorToTarget, UnityEngine.Vector3.up) * Quaternion.AngleAxis(-90f, UnityEngine.Vector3.right);

            FlyOverCamera flyOverCamera = new FlyOverCamera(this, _followTarget, offsetPosition, lookAtRotation);
            SetNextState(flyOverCamera);
        }


        [ExposedFunction]
        public void TelescopeToObjectAtLatLon(SystemObject target, double lat, double lon)
        {
            // The target becomes both the follow and look target, and the latitude and longitude
            // go to the GroundObserverCamera.
            _followTarget = target;
            _lookTarget = target;
            _isInOverShoulderMode = false;

            GroundObserverCamera newCamera = new GroundObserverCamera(this, _followTarget, false, lat, lon);
            SetNextState(newCamera);
        }


        [ExposedFunction]
        public void SetContextCamera(Camera targetCamera)
        {
            // Queues a ContextCamera tied to the other camera. The follow and look targets are
            // left unchanged.
            ContextCamera contextCamera = new ContextCamera(this, targetCamera);
            SetNextState(contextCamera);
        }


        [ExposedFunction]
        public void SetCameraTrack(AnimationTrack animationTrack, Common.Time.ITimeSource timeSource)
        {
            // A null time source falls back to the global TimeManager. The TrackCamera is swapped
            // in immediately, with no transition.
            if (timeSource == null)
            {
                timeSource = TimeManager.Get();
            }

            TrackCamera trackCamera = new TrackCamera(this, animationTrack, timeSource);
            SetNextStateImmediately(trackCamera);
        }


        [ExposedFunction]
        public void StartSpinCamera(double angularVelocity)
        {
            // Requires a look target and otherwise does nothing. The look target also becomes the
            // follow target, and the spin keeps the current distance and the camera's current
            // right and forward axes.
            if (lookTarget != null)
            {
                _followTarget = _lookTarget;
                _isInOverShoulderMode = false;
                _flyOverTarget = null;

                SpinCamera spinCamera = new SpinCamera(this, _lookTarget);
                spinCamera.rightVector = (Vector3d)transform.right;
                spinCamera.forwardVector = (Vector3d)transform.forward;
                spinCamera.angularVelocity = angularVelocity;

                spinCamera.distance = (spinCamera.target.worldPosition - position).magnitude;

                SetNextStateImmediately(spinCamera);
            }
        }


        [ExposedFunction]
        public void StartEquatorialSpinCamera(double angularVelocity)
        {
            // Same as StartSpinCamera, except that the axes are not copied and useTargetFrame is
            // set.
            if (lookTarget != null)
            {
                _followTarget = _lookTarget;
                _isInOverShoulderMode = false;
                _flyOverTarget = null;

                SpinCamera spinCamera = new SpinCamera(this, _lookTarget);
                spinCamera.angularVelocity = angularVelocity;

                spinCamera.distance = (spinCamera.target.worldPosition - position).magnitude;
                spinCamera.useTargetFrame = true;

                SetNextStateImmediately(spinCamera);
            }
        }


        /// <summary>
        /// Writes "A", then the follow id, look id, over-shoulder flag and frame-drag id separated
        /// by commas, then the current state's own encoding and a closing "!". A missing object is
        /// written as "null". Decode reads the fields back in the same order, so the two methods
        /// must change together.
        /// </summary>
        public string Encode()
        {
            return
                //Append identifier that this is an encoded state.
                "A"
                + (followTarget == null ? "null" : followTarget.id) + ","
                + (lookTarget == null ? "null" : lookTarget.id) + ","
                + Common.BasicTypeEncoding.Encode(_isInOverShoulderMode) + ","
                + (frameDragObject == null ? "null" : frameDragObject.id) + ","
                + currentState.Encode() + "!";
        }


        /// <summary>
        /// Consumes one camera record from the front of the string and returns everything after its
        /// first "!", so several records can be decoded in sequence. The header character is
        /// dropped without checking it. After the four fields are restored, the next field selects
        /// the state decoder; codes other than a to d leave the current state unchanged.
        /// </summary>
        public string Decode(string encodedState)
        {
            //Break the encoding into lines.
            string mouthful = encodedState.Split("!".ToCharArray()[0])[0];
            // The input must contain "!". Without one, the Substring start runs past the end of
            // the string and throws ArgumentOutOfRangeException.
            string nextMouthful = encodedState.Substring(mouthful.Length + 1);

            //Get past header token first...
            mouthful = mouthful.Substring(1);

            // The string is split on every comma, but only the first four parts are read. The
            // running Substring calls strip those same four fields, so the state code is left at
            // the front.
            string[] target_1 = mouthful.Split(",".ToCharArray()[0]);
            string followTargetId = target_1[0];
            _followTarget = Application.Get().GetObjectById(followTargetId);
            mouthful = mouthful.Substring(target_1[0].Length + 1);

            string lookTargetId = target_1[1];
            _lookTarget = Application.Get().GetObjectById(lookTargetId);
            mouthful = mouthful.Substring(target_1[1].Length + 1);

            string isInOverShoulderMode = target_1[2];
            _isInOverShoulderMode = Common.BasicTypeEncoding.DecodeToBoolean(isInOverShoulderMode);
            mouthful = mouthful.Substring(target_1[2].Length + 1);

            string frameDragObjectId = target_1[3];
            _frameDragObject = Application.Get().GetObjectById(frameDragObjectId);
            mouthful = mouthful.Substring(target_1[3].Length + 1);

            Console.Log(_followTarget, false);
            Console.Log(_lookTarget, false);
            Console.Log(_frameDragObject, false);

            Console.Log(followTargetId, false);
            Console.Log(lookTargetId, false);
            Console.Log(isInOverShoulderMode, false);
            Console.Log(frameDragObjectId, false);

            Console.Log(mouthful, false);
            Console.Log(nextMouthful, false);

            /*
             Decode state until all encoding is removed.
            */
            string[] headerMouthful = mouthful.Split(",".ToCharArray(), 2);
            Console.Log(headerMouthful[0], false);
            // The split yields at most two parts: the state code, and the rest, which is handed
            // whole to that state's Decode. The letter selects the orbit, fly-look, over-shoulder
            // or point-of-view decoder.
            switch (headerMouthful[0])
            {
                case "a":
                    SetNextStateImmediately(OrbitCamera.Decode(headerMouthful[1], this));
                    break;

                case "b":
                    SetNextStateImmediately(FlyLookCamera.Decode(headerMouthful[1], this));
                    break;

                case "c":
                    SetNextStateImmediately(OverShoulderCamera.Decode(headerMouthful[1], this));
                    break;

                case "d":
                    SetNextStateImmediately(PovCamera.Decode(headerMouthful[1], this));
                    break;

                default:
                    break;
            }

            return nextMouthful;
        }


        public void Dispose()
        {
            // Calls after the first do nothing because of the disposed flag.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        bool disposed = false;


        protected void Dispose(bool disposing)
        {
            // The GameObject is destroyed even on the finalizer path, while managed cleanup runs
            // only when disposing. The left eye turns stereo off before anything else is released,
            // clearing the anaglyph flag first because the stereo setter will not switch off while
            // it is set; this removes and disposes the right-eye partner.
            if (!disposed)
            {
                _transform = null;
                GameObject.Destroy(gameObject);

                if (disposing)
                {

                    //Since we're shutting down, let the controlling left eye camera shut off the right eye camera:
                    if (isUsingStereoscopic && isLeftEye)
                    {
                        _isUsingAnaglyphic = false;
                        isUsingStereoscopic = false;
                    }

                    _settings = null;
                    if (_systemObject != null)
                    {
                        _systemObject.Dispose();
                    }
                    if (_systemObjectLabel != null)
                    {
                        _systemObjectLabel.Dispose();
                    }

                    _fieldOfViewControl = null;
                    _normalizedViewportControl = null;
                    if (cameraTransitionParameters != null)
                    {
                        cameraTransitionParameters.Dispose();
                    }
                    
                    if (_currentState != null)
                    {
                        _currentState.Dispose();
                    }
                    
                    if (_nextState != null)
                    {
                        _nextState.Dispose();
                    }
                    
                    if (_cameraTransition != null)
                    {
                        _cameraTransition.Dispose();
                    }

                    _followTarget = null;
                    _lookTarget = null;
                    _flyOverTarget = null;

                    _closestObject = null;
                    _closestStar = null;
                    _frameDragObject = null;
                    _centerViewObject = null;

                    _objectUnderMouse = null;
                    _visibleList = null;
                    
                    if (_systemObjectComparer != null)
                    {
                        _systemObjectComparer.Dispose();
                    }
                    
                    // Only the reference is dropped here. For a left eye the partner was already
                    // disposed above, and a right eye does not dispose its left partner.
                    _stereoscopicPartnerCamera = null;

                    _parallaxTransitionSpeedController = null;
                    _focusDistanceController = null;
                    _stereoscopicEyeDistanceController = null;
                    _stereoscopicFocusPointController = null;

                    playBackTimer = null;

                    if (spatialTrack != null)
                    {
                        spatialTrack.Dispose();
                    }
                    
                    if (orientationTrack != null)
                    {
                        orientationTrack.Dispose();
                    }
                    
                    if (timeTrack != null)
                    {
                        timeTrack.Dispose();
                    }
                    
                    if (animationTrack != null)
                    {
                        animationTrack.Dispose();
                    }
                }

                disposed = true;
            }
        }
    }
}
