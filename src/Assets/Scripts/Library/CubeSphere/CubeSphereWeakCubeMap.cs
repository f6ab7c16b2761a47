/*
 * Wraps a CubeMap in a weak reference; the implicit conversions let callers pass it as a CubeMap
 * and get null once the target is collected or disposed.
 */
namespace CubeSphere {



    public class WeakCubeMap : System.WeakReference, Common.IWeakReference {

        private WeakCubeMap(CubeMap item)

          : base(item) {

          }



        public bool isGood {

            get {

                return IsAlive && Target != null && !((CubeMap)Target).isDisposed;

              }

          }



        public object GetRealReference() {

            // Goes through the implicit conversion, so this returns null whenever isGood would be
            // false.
            return (object)((CubeMap)this);

          }



        public static implicit operator CubeMap(WeakCubeMap x) {

            if(x != null && x.IsAlive && x.Target != null && !((CubeMap)x.Target).isDisposed)

                return (CubeMap)x.Target;

            return null;

          }



        public static implicit operator WeakCubeMap(CubeMap x) {

            return x != null ? new WeakCubeMap(x) : null;

          }

      }

}
