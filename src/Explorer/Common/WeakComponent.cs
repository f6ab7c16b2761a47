/*
 * Holds a Component weakly; the implicit conversions wrap any non-null Component and unwrap to
 * null once the target is collected or reports isDisposed.
 */
using System;

using Common;

namespace Explorer.Objects
{
	public class WeakComponent : WeakReference, IWeakReference
	{
		private WeakComponent(Component item) : base(item)
		{
		}
		
		public bool isGood { get { return IsAlive && Target as Component != null && !((Component)Target).isDisposed; } }

		public object GetRealReference()
		{
			// Goes through the implicit operator below, so this is null for a dead or disposed
			// target.
			return (Component)this;
		}

		public static implicit operator Component(WeakComponent x)
		{
			if (x != null && x.IsAlive && x.Target as Component != null && !((Component)x.Target).isDisposed)
			{
				return (Component)x.Target;
			}
			return null;
		}
		
		public static implicit operator WeakComponent(Component x)
		{
			return x != null ? new WeakComponent(x) : null;
		}
	}
} // end Explorer.Objects namespace
