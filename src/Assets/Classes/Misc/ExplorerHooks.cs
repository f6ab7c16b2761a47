/*
 * A static facade that hands script code frame timing, value factories and grouped wrappers over
 * Unity statics and Explorer singletons, each member marked with ExposedMember or ExposedFunction.
 * The factories return their structs as object, and the converters move vectors between the
 * double-precision Vector3d and Unity's float Vector3. The nested classes hold no state of their
 * own, so every read goes live to DeltaTimeManager, InputManager, DownloadManager, TimeUtil,
 * Explorer.Console, Application or Unity at the moment of the call. The Screen wrappers report
 * half the width in side-by-side stereo.
 */
using System;
using Common.Time;
using Explorer;
using Explorer.Camera;
using Explorer.Objects;
using Ranger;
using UnityEngine;
using Application = Explorer.Application;

namespace EcmaScript
{
    /// <summary>
    /// No fields live here, so the order of calls carries no state between members; each result
    /// reflects whatever the underlying singleton or Unity static holds at that instant.
    /// </summary>
    public static class ExplorerHooks
    {
        [ExposedMember]
        public static double dt
        {
            get
            {
                return DeltaTimeManager.dtAsDouble;
            }
        }

        [ExposedMember]
        public static float fps
        {
            get
            {
                return DeltaTimeManager.fps;
            }
        }

        /// <summary>
        /// Each Create function returns a freshly built struct boxed as object, so the script holds
        /// its own copy and changing it affects no other value.
        /// </summary>
        [ExposedFunction]
        public static object CreateColor(float r, float g, float b, float a)
        {
            return new UnityEngine.Color(r, g, b, a);
        }

        [ExposedFunction]
        public static object CreateRect(float x, float y, float width, float height)
        {
            return new UnityEngine.Rect(x, y, width, height);
        }

        [ExposedFunction]
        public static object CreateVector2(float x, float y)
        {
            return new UnityEngine.Vector2(x, y);
        }

        /// <summary>
        /// Unlike CreateVector3f, this builds the double-precision Vector3d, so scripts choose
        /// precision by picking the function.
        /// </summary>
        [ExposedFunction]
        public static object CreateVector3(double x, double y, double z)
        {
            return new Vector3d(x, y, z);
        }

        [ExposedFunction]
        public static object CreateVector3f(float x, float y, float z)
        {
            return new UnityEngine.Vector3(x, y, z);
        }

        /// <summary>
        /// Argument order differs between the two quaternion factories: this one takes x, y, z, w,
        /// while CreateRotationQuaternion takes w first, so callers must match each signature.
        /// </summary>
        [ExposedFunction]
        public static object CreateQuaternion(float x, float y, float z, float w)
        {
            return new UnityEngine.Quaternion(x, y, z, w);
        }

        [ExposedFunction]
        public static object CreateRotationQuaternion(float w, float x, float y, float z)
        {
            return new RotationQuaternion(w, x, y, z);
        }

        [ExposedFunction]
        public static object Vector3dToVector3f(Vector3d inValue)
        {
            // UnityEngine.Vector3 stores floats, so double components that need more precision
            // than a float keeps cannot all survive this conversion.
            return (UnityEngine.Vector3)inValue;
        }

        [ExposedFunction]
        public static object Vector3fToVector3d(UnityEngine.Vector3 inValue)
        {
            return (Vector3d)inValue;
        }
     
        [ExposedMember]
        public static class Console
        {
            [ExposedMember]
            public static bool isVisible
            {
                get
                {
                    return Explorer.Console.Get().isVisible;
                }
                set
                {
                    Explorer.Console.Get().isVisible = value;
                }
            }

            [ExposedFunction]
            public static void Write(string message)
            {
                // The second argument passed to Write is always false from scripts.
                Explorer.Console.Get().Write(message, false);
            }

            [Obsolete]
            [ExposedFunction]
            public static void ReportWarning(string message)
            {
                // ReportWarning and ReportError both forward to Explorer.Console.Log with the same
                // false argument, so a warning and an error are written the same way.
                Explorer.Console.Log(message, false);
            }

            [Obsolete]
            [ExposedFunction]
            public static void ReportError(string message)
            {
                Explorer.Console.Log(message, false);
            }
        }
        
        [ExposedMember]
        public static class Input
        {
            [ExposedMember]
            public static UnityEngine.Vector2 mousePosition
            {
                get
                {
                    // Unity measures the mouse from the bottom-left corner; subtracting y from
                    // Screen.height moves the origin to the top-left, so on a 1080-pixel-high
                    // screen a raw y of 1000 becomes 80.
                    return new UnityEngine.Vector2(UnityEngine.Input.mousePosition.x, UnityEngine.Screen.height - UnityEngine.Input.mousePosition.y);
                }
            }

            [ExposedMember]
            public static bool leftMouseClicked
            {
                get
                {
                    // Reads slot 0 of InputManager's mouseButtonDown array rather than Unity's
                    // input directly.
                    return InputManager.Get().mouseButtonDown[0];
                }
            }
            
            /// <summary>
            /// Key names go straight to Unity's string-based input calls; GetKey is true on every
            /// frame the key stays down, while GetKeyDown and GetKeyUp are true only on the frame
            /// the state changes.
            /// </summary>
            [ExposedFunction]
            public static bool GetKeyHeld(string key)
            {
                return UnityEngine.Input.GetKey(key);
            }

            [ExposedFunction]
            public static bool GetKeyDown(string key)
            {
                return UnityEngine.Input.GetKeyDown(key);
            }

            [ExposedFunction]
            public static bool GetKeyUp(string key)
            {
                return UnityEngine.Input.GetKeyUp(key);
            }
        }
        
        [ExposedMember]
        public static class Screen
        {
            [ExposedMember]
            public static UnityEngine.Vector2 currentResolution
            {
                get
                {
                    // In stereoscopic mode without anaglyph each eye gets half the screen, so the
                    // width is halved with integer division, for example 1921 pixels gives 960;
                    // anaglyph stereo and mono keep the full width, and height is never halved.
                    if(Application.Get().mainCamera != null && Application.Get().mainCamera.isUsingStereoscopic && !Application.Get().mainCamera.isUsingAnaglyphic)
                        return new UnityEngine.Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height);
                    else
                        return new UnityEngine.Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
                }
            }

            [ExposedMember]
            public static float width
            {
                get
                {
                    // Repeats the stereo test from currentResolution so width and
                    // currentResolution.x always agree.
                    if(Application.Get().mainCamera != null && Application.Get().mainCamera.isUsingStereoscopic && !Application.Get().mainCamera.isUsingAnaglyphic)
                        return UnityEngine.Screen.width / 2;
                    else
                        return UnityEngine.Screen.width;
                }
            }

            [ExposedMember]
            public static float height
            {
                get
                {
                    return UnityEngine.Screen.height;
                }
            }

            [ExposedMember]
            public static bool fullScreen
            {
                get
                {
                    return UnityEngine.Screen.fullScreen;
                }
            }

            [ExposedMember]
            public static bool showCursor
            {
                get
                {
                    return UnityEngine.Screen.showCursor;
                }
                set
                {
                    UnityEngine.Screen.showCursor = value;
                }
            }
        }

        [ExposedMember]
        public static class Random
        {
            [ExposedMember]
            public static int seed
            {
                get
                {
                    return (int)UnityEngine.Random.seed;
                }
                set
                {
                    UnityEngine.Random.seed = value;
                }
            }

            [ExposedMember]
            public static double normalized
            {
                get
                {
                    // Unity's Random.value lies in the closed range from 0 to 1 and is only
                    // widened to double here, so it keeps float granularity.
                    return UnityEngine.Random.value;
                }
            }

            [ExposedMember]
            public static Vector3d insideUnitSphere
            {
                get
                {
                    return (Vector3d)UnityEngine.Random.insideUnitSphere;
                }
            }

            [ExposedMember]
            public static Vector3d onUnitCircle
            {
                get
                {
                    // Reads Unity's onUnitSphere, a random point on the surface of the radius-one
                    // sphere in three dimensions, not a point on a flat circle.
                    return (Vector3d)UnityEngine.Random.onUnitSphere;
                }
            }

            /// <summary>
            /// Accepts the bounds in either order and can return both ends. With a = 5 and b = 3,
            /// range is 2; value 0.2 gives 0.4, rounded to 0, so 3; value 0.5 gives 4; value 0.9
            /// gives 1.8, rounded to 2, so 5. Rounding gives each end only about half the share of
            /// an inner value.
            /// </summary>
            [ExposedFunction]
            public static int IntegerRange(int a, int b)
            {
                int minValue;
                int maxValue;
                if(a < b)
                {
                    minValue = a;
                    maxValue = b;
                }
                else
                {
                    minValue = b;
                    maxValue = a;
                }
                int range = maxValue - minValue;
                return minValue + UnityEngine.Mathf.RoundToInt(UnityEngine.Random.value * range);
            }

            [ExposedFunction]
            public static double DoubleRange(double a, double b)
            {
                double minValue;
                double maxValue;
                if(a < b)
                {
                    minValue = a;
                    maxValue = b;
                }
                else
                {
                    minValue = b;
                    maxValue = a;
                }
                // Both ends are reachable because Random.value can be exactly 0 or 1; when a
                // equals b the range is 0 and a is returned.
                double range = maxValue - minValue;
                return minValue + (UnityEngine.Random.value * range);
            }
        }

        [ExposedMember]
        public static class Time
        {
            [ExposedMember]
            public static double now
            {
                get
                {
                    // Gives the current time on the same J2000 double scale that DateTimeToJ2000,
                    // J2000ToDateTime and FormatTime use, so values pass between them directly.
                    return TimeUtil.GetNowAsJ2000();
                }
            }

            [ExposedMember]
            public static System.DateTime nowAsDateTime
            {
                get
                {
                    return TimeUtil.GetNowAsDateTime();
                }
            }
            
            [ExposedMember]
            public static System.DateTime j2000
            {
                get
                {
                    return TimeUtil.GetJ2000AsDateTime();
                }
            }

            [ExposedFunction]
            public static double DateTimeToJ2000(System.DateTime dateTime)
            {
                return TimeUtil.DateTimeToJ2000(dateTime);
            }

            [ExposedFunction]
            public static System.DateTime J2000ToDateTime(double j2000Seconds)
            {
                return TimeUtil.J2000ToDateTime(j2000Seconds);
            }

            [ExposedFunction]
            public static System.DateTime UtcToDateTime(string utcTimeStamp)
            {
                return TimeUtil.UtcToDateTime(utcTimeStamp);
            }

            [ExposedFunction]
            public static double UtcToJ2000(string utcTimeStamp)
            {
                return TimeUtil.UtcToJ2000(utcTimeStamp);
            }

            [ExposedFunction]
            public static string FormatTime(double j2000, string format)
            {
                return TimeUtil.J2000SecondsToFormattedString(j2000, format);
            }

            [ExposedFunction]
            public static string FormatTimeRate(double timeRate, int numOfComponents)
            {
                // The rate is narrowed to float before being split into components, so above
                // 16,777,216 seconds not every whole second can be represented and the printed
                // components may be rounded.
                return TimeUtil.ComponentsToString(TimeUtil.SecondsToComponents((float)timeRate), numOfComponents);
            }

            [ExposedFunction]
            public static int MonthToInt(string month)
            {
                return TimeUtil.MonthToInt(month);
            }
        }

        [ExposedMember]
        public static class Downloads
        {
            [ExposedMember]
            public static long totalBytesDownloaded
            {
                get
                {
                    // Each Downloads property calls DownloadManager.Get() afresh, so reading
                    // several of them in a row can mix figures from a manager whose totals change
                    // between reads.
                    return DownloadManager.Get().GetTotalBytesDownloaded();
                }
            }

            [ExposedMember]
            public static long totalBytesNotDownloaded
            {
                get
                {
                    return DownloadManager.Get().GetTotalNotDownloaded();
                }
            }

            [ExposedMember]
            public static float totalTimeDownloading
            {
                get
                {
                    return DownloadManager.Get().GetTotalTimeDownloading();
                }
            }

            [ExposedMember]
            public static float averageDownloadSpeed
            {
                get
                {
                    return DownloadManager.Get().GetAverageDownloadSpeed();
                }
            }

            [ExposedMember]
            public static int numOfActiveDownloads
            {
                get
                {
                    // Active and queued counts come from separate DownloadManager fields, so the
                    // number of pending downloads in all is the sum of the two.
                    return DownloadManager.Get().numOfDownloads;
                }
            }

            [ExposedMember]
            public static int numOfQueuedDownloads
            {
                get
                {
                    return DownloadManager.Get().numInQueue;
                }
            }
        }

        [ExposedMember]
        public static class CameraStates
        {
            /// <summary>
            /// Each CameraStates call builds a new state object and only passes the parent camera
            /// to its constructor; nothing here swaps the camera's current state.
            /// </summary>
            [ExposedFunction]
            public static FixedFrameCamera CreateFixedFrame(Explorer.Camera.Camera parentCamera, SystemObject frameParent)
            {
                return new FixedFrameCamera(parentCamera, frameParent);
            }

            [ExposedFunction]
            public static FlyLookCamera CreateFlyLook(Explorer.Camera.Camera parentCamera, SystemObject followTarget, SystemObject lookTarget)
            {
                return new FlyLookCamera(parentCamera, followTarget, lookTarget);
            }
        }
    }
}
