/*
 * Holds a SystemObject through a weak reference so holders do not keep it alive, and its
 * conversions yield null once the target is collected or disposed.
 */
using System;
using Common.Xml;
using Common;

namespace Explorer.Objects {
	public class WeakSystemObject : System.WeakReference, IWeakReference {
		private WeakSystemObject(SystemObject item) : base(item) {}
		public bool isGood {
			get {
				return (this.IsAlive && this.Target != null && !((SystemObject) this.Target).isDisposed);
			}
		}
		public object GetRealReference() {
			// Goes through the implicit conversion, so the result is the live target or null.
			return (SystemObject) this;
		}
		public static implicit operator SystemObject(WeakSystemObject x) {
			if (x != null && x.IsAlive && x.Target != null && !((SystemObject)x.Target).isDisposed) {
				return (SystemObject)x.Target;
			}
			return null;
		}
		public static implicit operator WeakSystemObject (SystemObject x) {
			return x != null ? new WeakSystemObject(x) : null;
		}
	}
}
