/*
 * Blends a start and end value of several Unity types by a factor t, one component at a time, so
 * animation code can pick the overload that matches the property it animates. Every float-based
 * overload goes through Mathf.Lerp, which clamps t to 0..1, so TransitionFloat(10, 20, 1.5f) gives
 * 20.
 */
using UnityEngine;


using Common;



namespace Common.Animation {
    public static class TransitionFunctions {

      #region TRANSITIONS

        public static float TransitionFloat(float a, float b, float t) {

            return Mathf.Lerp(a, b, t);

          }



        public static double TransitionDouble(double a, double b, float t) {

            // t is widened to double and handed to DoubleUtil.Lerp, so any clamping here depends
            // on that helper and not on Mathf.
            return DoubleUtil.Lerp(a, b, (double)t);

          }



        public static Vector2 TransitionVector2(Vector2 a, Vector2 b, float t) {

            Vector2 result = Vector2.zero;
            result.x = Mathf.Lerp(a.x, b.x, t);
            result.y = Mathf.Lerp(a.y, b.y, t);
            return result;

          }



        public static Vector3 TransitionVector3(Vector3 a, Vector3 b, float t) {

            Vector3 result = Vector3.zero;
            result.x = Mathf.Lerp(a.x, b.x, t);
            result.y = Mathf.Lerp(a.y, b.y, t);
            result.z = Mathf.Lerp(a.z, b.z, t);
            return result;

          }



        public static Vector4 TransitionVector4(Vector4 a, Vector4 b, float t) {

            Vector4 result = Vector4.zero;
            result.x = Mathf.Lerp(a.x, b.x, t);
            result.y = Mathf.Lerp(a.y, b.y, t);
            result.z = Mathf.Lerp(a.z, b.z, t);
            result.w = Mathf.Lerp(a.w, b.w, t);
            return result;

          }



        public static Color TransitionColor(Color a, Color b, float t) {

            // Starting from Color.clear has no effect on the result, because all four channels,
            // alpha included, are overwritten below.
            Color result = Color.clear;
            result.r = Mathf.Lerp(a.r, b.r, t);
            result.g = Mathf.Lerp(a.g, b.g, t);
            result.b = Mathf.Lerp(a.b, b.b, t);
            result.a = Mathf.Lerp(a.a, b.a, t);
            return result;

          }



        public static Rect TransitionRect(Rect a, Rect b, float t) {

            // The zero rectangle is only a starting value that the initializer fully replaces;
            // lerping width 100 to 200 at t 0.25 gives 125.
            return new Rect(0f, 0f, 0f, 0f) {
              x = Mathf.Lerp(a.x, b.x, t),
              y = Mathf.Lerp(a.y, b.y, t),
              width = Mathf.Lerp(a.width, b.width, t),
              height = Mathf.Lerp(a.height, b.height, t)
            };

          }

      #endregion TRANSITIONS

      }

}
