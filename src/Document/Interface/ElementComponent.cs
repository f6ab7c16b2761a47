/*
 * Holds a component's back reference to its owning element. It uses the standard dispose pattern,
 * which clears that reference once on an explicit Dispose and marks the component disposed.
 */
using System;

namespace Explorer.Document.Interface
{
	// A part of an element (content, size, rect, container).
	public abstract class ElementComponent : IDisposable
	{
		private Element _parentElement;
		protected bool disposed = false;

		protected ElementComponent(Element parentElement)
		{
			_parentElement = parentElement;
		}

		public Element parentElement
		{
			get { return _parentElement; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					_parentElement = null;
				}
				disposed = true;
			}
		}
	}
}
