using System.Collections.Generic;

namespace Explorer.Camera
{
  /// <summary>
  /// This POCO is used to create camera-dependent states for classes that
  /// would otherwise need explicit knowledge of multiple cameras.
  /// </summary>
  /// <typeparam name="T">The type to make dependent.</typeparam>
  public class DependentState<T>
  {
    private readonly T defaultValue;
    private readonly Dictionary<Camera, T> valueMap;

    public DependentState(T defaultValue)
    {
      this.defaultValue = defaultValue;
      valueMap = new Dictionary<Camera, T>();

      // Seeds only the cameras known now. Cameras added later get defaultValue on their first
      // read.
      foreach (Camera camera in CameraManager.Get().cameraList)
      {
        valueMap[camera] = this.defaultValue;
      }
    }

    public T this[Camera camera]
    {
      get
      {
        // Reading inserts an entry, so HasInitializedForCamera is true for a camera after any
        // read.
        if (!valueMap.ContainsKey(camera))
        {
          valueMap[camera] = defaultValue;
        }

        return valueMap[camera];
      }

      set
      {
        valueMap[camera] = value;
      }
    }

    public bool HasInitializedForCamera(Camera camera)
    {
      return valueMap.ContainsKey(camera);
    }

    public void Reset(T value)
    {
      // Keys are copied first because the loop writes to the dictionary. Only existing cameras
      // take the new value; unseen ones still start at defaultValue.
      foreach (Camera camera in new List<Camera>(valueMap.Keys))
      {
        valueMap[camera] = value;
      }
    }
  }
}
