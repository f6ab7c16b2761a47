using UnityEngine;

public static class CameraUtil {
  
  /// <summary>
  /// Camera.nearClipPlane returns a distance that corresponds to the *top of the screen*, not
  /// the corners.  The corners will be farther away.  This function corrects the value for
  /// corners.
  /// </summary>
  /// <param name="camera"></param>
  /// <returns></returns>
  public static float ClipCornerCorrection(Camera camera)
  {
    // z of the normalized corner ray is the cosine of its angle to the view axis, always in (0,
    // 1]. Fov 90 with aspect 1 gives 1/√3, about 0.577. Dividing a distance along the axis by it
    // gives the distance to the corner.
    float fov = camera.fov * Mathf.Deg2Rad;
    float aspect = camera.aspect;
    float cornerCorrection = new Vector3(
      Mathf.Tan(fov * 0.5f) * aspect,
      Mathf.Tan(fov * 0.5f),
      1
      ).normalized.z;
    return cornerCorrection;
  }

  public static float ClipCornerCorrection(float fov, float aspectRatio)
  {
    // Same as above, with fov in degrees and an explicit aspect ratio.
    fov = fov * Mathf.Deg2Rad;
    float cornerCorrection = new Vector3(
      Mathf.Tan(fov * 0.5f) * aspectRatio,
      Mathf.Tan(fov * 0.5f),
      1
      ).normalized.z;
    return cornerCorrection;
  }
  
  /// <summary>
  /// Constructs a ratio by which to multiply a size in pixels to
  /// obtain a size in world units at a distance of 1 unit.
  /// </summary>
  /// <param name="camera"></param>
  /// <returns></returns>
  public static float PixelRatio(Camera camera)
  {
    //pixelHeight:tangent(fov/2) = pixelWidth:units -> height
    float height = Screen.height / Mathf.Tan(camera.fov/2 * Mathf.Deg2Rad) * .5f;
    float units = 1.0f;
    // height is pixels per world unit at distance 1, so the result is world units per pixel there.
    // 1000 px at fov 90 gives 500 and 0.002.
    return units/height;
  }

  public static float PixelRatio(float height, float fov)
  {
    //pixelHeight:tangent(fov/2) = pixelWidth:units -> height
    height = height / Mathf.Tan(fov/2 * Mathf.Deg2Rad) * .5f;
    float units = 1.0f;
    return units/height;
  }
  
  /// <summary>
  /// Pixel size to world size factor
  /// </summary>
  /// <param name="camera"></param>
  /// <param name="distance"></param>
  /// <returns></returns>
  public static float PixelToWorldFactor(Camera camera, float distance)
  {
    // Scales linearly with distance: at 10 units the example ratio 0.002 becomes 0.02, so 50
    // pixels span one unit.
    return distance * CameraUtil.PixelRatio(camera);
  }

  public static float PixelToWorldFactor(float height, float fov, float distance)
  {
    return distance * CameraUtil.PixelRatio(height, fov);
  }
  
  /// <summary>
  /// World size to pixel size factor
  /// </summary>
  /// <param name="camera"></param>
  /// <param name="distance"></param>
  /// <returns></returns>
  public static float WorldToPixelFactor(Camera camera, float distance)
  {
    // Reciprocal of PixelToWorldFactor. Distance 0 divides by zero and gives infinity.
    return 1.0f/(distance * PixelRatio(camera));
  }

  public static float WorldToPixelFactor(float height, float fov, float distance)
  {
    return 1.0f/(distance * PixelRatio(height, fov));
  }
  
  /// <summary>
  /// Pixel size to world size coversion factor
  /// </summary>
  /// <param name="camera"></param>
  /// <param name="size"></param>
  /// <returns></returns>
  public static float PixelSizeToWorldSize(Camera camera, float distance, float size)
  {
    return size * PixelToWorldFactor(camera, distance);
  }

  public static float PixelSizeToWorldSize(float height, float fov, float distance, float size)
  {
    return size * PixelToWorldFactor(height, fov, distance);
  }
  
  /// <summary>
  /// World size to pixel size conversion factor
  /// </summary>
  /// <param name="camera"></param>
  /// <param name="width"></param>
  /// <returns></returns>
  public static float WorldSizeToPixelSize(Camera camera, float distance, float width)
  {
    return width * WorldToPixelFactor(camera, distance);
  }
}
