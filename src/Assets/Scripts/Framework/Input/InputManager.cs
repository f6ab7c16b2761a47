/*
 * Collects keyboard and mouse state once per frame into fields that other code and scripts read,
 * through a lazily created singleton. Update clears and re-reads the flight keys, then computes
 * mouse movement, then the scroll value, then the three button states. Because the buttons are
 * read last, the custom mouse-movement path sees the button states from the previous Update. The
 * speed multipliers scale the user settings by 0.01 while left shift is held.
 */
using UnityEngine;

using EcmaScript;

namespace Explorer {
  public class InputManager {
    [ExposedMember]
    public bool useCustomMouseMovement = false;
    [ExposedMember]
    public bool UCMMOOLMBD = true;
    [ExposedMember]
    public bool isFreeMotionAlwaysOn = false;

    [ExposedMember]
    public float zoomSpeed = 0.0f;
    /// <summary>
    /// A one-shot addition to zoomSpeed: UpdateMouseScroll adds it and then resets it to zero.
    /// </summary>
    [ExposedMember]
    public float forcedZoomSpeed = 0.0f;
    [ExposedMember]
    public bool forceAllowZooming = false;
    [ExposedMember]
    public bool forwardKey = false;
    [ExposedMember]
    public bool backwardKey = false;
    [ExposedMember]
    public bool leftStrafeKey = false;
    [ExposedMember]
    public bool rightStrafeKey = false;
    [ExposedMember]
    public bool upStrafeKey = false;
    [ExposedMember]
    public bool downStrafeKey = false;
    [ExposedMember]
    public bool rollCounterClockwiseKey = false;
    [ExposedMember]
    public bool rollClockwiseKey = false;
    [ExposedMember]
    public bool speedUpKey = false;
    [ExposedMember]
    public bool speedDownKey = false;
    [ExposedMember]
    public bool brakeKey = false;
    [ExposedMember]
    public bool freeSpinKey = false;
    [ExposedMember]
    public bool freeMotionKey = false;
    [ExposedMember]
    public bool freeScrollKey = false;

    //internal
    public bool _textInputReturnKeyHeld = false;
    
    [ExposedMember]
    public float flySpeedSetting = 1.0f;
    [ExposedMember]
    public float lookSpeedSetting = 0.75f;
    [ExposedMember]
    public float keyLookSpeedSetting = 0.3f;
    [ExposedMember]
    public float scrollSpeedSetting = 0.75f;

    public float flySpeedMultiplier {
      get {
        // Holding left shift slows movement a hundredfold, so a setting of 1.0 becomes 0.01.
        return flySpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f);
      }
    }
  
    public float lookSpeedMultiplier {
      get {
        return lookSpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f);
      }
    }

    public float keyLookSpeedMultiplier {
      get {
        return keyLookSpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f);
      }
    }

    public float scrollSpeedMultiplier {
      get {
        return scrollSpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f);
      }
    }

    [ExposedMember]
    public bool textInputReturnKeyHeld {
      get {
        return _textInputReturnKeyHeld;
      }
    }

    [ExposedMember]
    public float freeDamping = 0.5f;
    [ExposedMember]
    public float freeBraking = 4.0f;

    #region Mouse movement
    private Vector3 _mousePosition = Vector3.zero;
    private Vector3 _mouseMovement = Vector3.zero;
    private Vector3 lastMouseMovement = Vector3.zero;
    private Vector3 lastPosition = Vector3.zero; // since unity only reports the deltas from last *frame*, we have to calculate deltas ourselves.

    public Vector3 mousePosition3 {
      get {
        return _mousePosition;
      }
    }

    public Vector3 mouseMovement3 {
      get {
        return _mouseMovement;
      }
    }

    [ExposedMember]
    public Vector2 mousePosition {
      get {
        return (Vector2)_mousePosition;
      }
    }

    [ExposedMember]
    public bool isMousePanning {
      get {
        // Movement of at least 0.1 units in either mode counts as panning.
        if (mouseMovement3.magnitude >= 0.1)
          return true;

        return false;
      }
    }

    [ExposedMember]
    public Vector2 invertedMousePosition {
      get {
        // Unity reports the mouse from the bottom-left, so this flips y into top-left GUI space; y
        // 100 on a 1080-pixel screen gives 980.
        return new Vector2(_mousePosition.x, Screen.height - _mousePosition.y);
      }
    }

    [ExposedMember]
    public Vector2 mouseMovement {
      get {
        return (Vector2)_mouseMovement;
      }
    }

    [ExposedMember]
    public float customMouseMovementAveragingWeight = 0.5f;
    /// <summary>
    /// True from a left press until some single frame moves the pointer by at least 3 pixels.
    /// </summary>
    private bool customMouseMovementUnderThreshold = false;
    #endregion

    #region Mouse scroll
    [ExposedMember]
    public bool isMouseScrolling {
      get {
        return (zoomSpeed != 0);
      }
    }
    #endregion

    #region Mouse buttons
    private bool[] _mouseButtonDown;
    private bool[] _mouseButtonHeld;
    private bool[] _mouseButtonUp;
    private Vector3[] _positionAtLastMouseButtonDown;

    /// <summary>
    /// Returns the internal array itself, indexed 0 left, 1 right and 2 middle; it is overwritten
    /// on each Update.
    /// </summary>
    public bool[] mouseButtonDown {
      get {
        return _mouseButtonDown;
      }
    }

    public bool[] mouseButtonHeld {
      get {
        return _mouseButtonHeld;
      }
    }

    public bool[] mouseButtonUp {
      get {
        return _mouseButtonUp;
      }
    }

    public Vector3[] positionAtLastMouseButtonDown {
      get {
        return _positionAtLastMouseButtonDown;
      }
    }

    // left
    [ExposedMember]
    public bool leftMouseDown
    {
      get {
        return _mouseButtonDown[0];
      }
    }

    [ExposedMember]
    public bool leftMouseHeld
    {
      get {
        return _mouseButtonHeld[0];
      }
    }
    
    [ExposedMember]
    public bool leftMouseUp
    {
      get {
        return _mouseButtonUp[0];
      }
    }

    // right
    [ExposedMember]
    public bool rightMouseDown
    {
      get {
        return _mouseButtonDown[1];
      }
    }
    

    [ExposedMember]
    public bool rightMouseHeld
    {
      get {
        return _mouseButtonHeld[1];
      }
    }

    [ExposedMember]
    public bool rightMouseUp
    {
      get {
        return _mouseButtonUp[1];
      }
    }
    #endregion

    private InputManager() {
      _mouseButtonDown = new bool[3];
      _mouseButtonHeld = new bool[3];
      _mouseButtonUp = new bool[3];
      _positionAtLastMouseButtonDown = new Vector3[3];
    }
    
    private static InputManager instance = null;
    public static InputManager Get() {
      if (instance == null) {
        instance = new InputManager();
      }
      return instance;
    }

    public void Update() {
      UpdateFlightKeys();
      UpdateMouseMovement();
      UpdateMouseScroll();
      UpdateMouseButtons();
    }

    private void UpdateFlightKeys() {
      // Every flag is reset each frame, so a flag is true only while its key is held in that
      // frame.
      forwardKey = false;
      backwardKey = false;
      leftStrafeKey = false;
      rightStrafeKey = false;
      upStrafeKey = false;
      downStrafeKey = false;
      rollCounterClockwiseKey = false;
      rollClockwiseKey = false;
      speedUpKey = false;
      speedDownKey = false;
      brakeKey = false;
      freeSpinKey = false;
      freeMotionKey = false;
      freeScrollKey = false;

      // While the console is visible, keys set no flight flags.
      if (!Console.Get().isVisible) {
        if (Input.GetKey("w") || Input.GetKey("up"))
          forwardKey = true;
        if (Input.GetKey("s") || Input.GetKey("down"))
          backwardKey = true;
        if (Input.GetKey("a") || Input.GetKey("left"))
          leftStrafeKey = true;
        if (Input.GetKey("d") || Input.GetKey("right"))
          rightStrafeKey = true;
        if (Input.GetKey("r"))
          upStrafeKey = true;
        if (Input.GetKey("f"))
          downStrafeKey = true;
        if (Input.GetKey("z"))
          rollCounterClockwiseKey = true;
        if (Input.GetKey("c"))
          rollClockwiseKey = true;
        if (Input.GetKey("t"))
          speedUpKey = true;
        if (Input.GetKey("g"))
          speedDownKey = true;
        if (Input.GetKey("space"))
          brakeKey = true;
        // Left ctrl sets the spin, motion and scroll flags together.
        if (Input.GetKey("left ctrl"))
          freeSpinKey = true;
        if (Input.GetKey("left ctrl"))
          freeMotionKey = true;
        if (Input.GetKey("left ctrl"))
          freeScrollKey = true;
      }
    }

    private void UpdateMouseMovement() {
      _mousePosition = Input.mousePosition;
      
      if (useCustomMouseMovement) {
        if (UCMMOOLMBD == false || _mouseButtonHeld[0] == true) {
          // Right after a press, the reference point jumps to the current position, which gives a
          // zero delta for that frame.
          if (_mouseButtonDown[0] == true) {
            lastPosition = Input.mousePosition;
            customMouseMovementUnderThreshold = true;
          }
          
          Vector3 mouseDelta = Input.mousePosition - lastPosition;
          // The threshold is compared against a single frame's delta, because lastPosition is
          // updated every frame. While the threshold is not met, _mouseMovement keeps its previous
          // value.
          if (mouseDelta.magnitude >= 3.0 || customMouseMovementUnderThreshold == false) {
            customMouseMovementUnderThreshold = false;
            // Blends the current and previous raw deltas: with weight 0.5, a delta of (4,0) and a
            // previous delta of (2,0) give (3,0).
            _mouseMovement = mouseDelta * (1.0f - customMouseMovementAveragingWeight) + lastMouseMovement * customMouseMovementAveragingWeight;

            lastMouseMovement = mouseDelta; // delta
          }
        }
        else {
          // Outside the tracking condition, movement reads as zero, but lastPosition below still
          // follows the pointer.
          _mouseMovement = Vector3.zero;
        }
        lastPosition = Input.mousePosition;
      }
      else {
        // Without custom movement, Unity's Mouse X and Mouse Y axes are used and z is left
        // unchanged.
        _mouseMovement.x = Input.GetAxis("Mouse X");
        _mouseMovement.y = Input.GetAxis("Mouse Y");
      }
    }

    private void UpdateMouseScroll() {
      // A nonzero hotControl means a GUI control owns the mouse, so the wheel is not used for
      // zooming.
      if (GUIUtility.hotControl == 0) {
        zoomSpeed = Input.GetAxis("Mouse ScrollWheel");
      }
      else {
        zoomSpeed = 0.0f;
      }

      zoomSpeed += forcedZoomSpeed;
      forcedZoomSpeed = 0.0f;
    }

    private void UpdateMouseButtons() {
      for (int i = 0; i < 3; i++) {
        _mouseButtonDown[i] = Input.GetMouseButtonDown(i);
        _mouseButtonHeld[i] = Input.GetMouseButton(i);
        _mouseButtonUp[i] = Input.GetMouseButtonUp(i);

        if (_mouseButtonDown[i]) {
          // Saves where each button went down, in the same bottom-left pixel space as
          // mousePosition3.
          _positionAtLastMouseButtonDown[i] = _mousePosition;
        }
      }
    }
  }
}
