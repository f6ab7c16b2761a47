/*
 * Weakly references a Document, with implicit conversions both ways; converting back yields null
 * once the target is collected or disposed, and isGood applies the same test.
 */
using Common;
using System;

namespace Explorer.Document
{
	public class WeakDocument : WeakReference, IWeakReference
	{
		public bool isGood
		{
			get
			{
				return base.IsAlive && base.Target != null && !((Document)base.Target).isDisposed;
			}
		}

		private WeakDocument(Document item) : base(item)
		{
		}

		public object GetRealReference()
		{
			// Goes through the implicit conversion, so it returns null for a dead or disposed
			// document.
			return (Document)this;
		}

		public static implicit operator Document(WeakDocument x)
		{
			if ((object)x != null && x.IsAlive && x.Target != null && !((Document)x.Target).isDisposed)
			{
				return (Document)x.Target;
			}
			return null;
		}

		public static implicit operator WeakDocument(Document x)
		{
			if (x != null)
			{
				return new WeakDocument(x);
			}
			return null;
		}
	}
}
