/*
 * Weak reference to a document Component that converts implicitly in both directions. Converting
 * back yields null once the target is collected or disposed. The constructor is private, so the
 * implicit operator is the only way to create one.
 */
using System;

namespace Explorer.Document
{
  public class WeakDocumentComponent : WeakReference, Common.IWeakReference
  {
    #region Constructor

    private WeakDocumentComponent(Explorer.Document.Component item)
      : base(item)
    {
    }

    #endregion

    #region Func

    public bool isGood
    {
      get
      {
        return (this.IsAlive && this.Target != null && !((Explorer.Document.Component)this.Target).isDisposed);
      }
    }

    #endregion

    #region COMMON
    
    public object GetRealReference()
    {
      // The cast goes through the implicit operator, so it returns the live component or null.
      return (Explorer.Document.Component)this;
    }
    
    public static implicit operator Explorer.Document.Component(WeakDocumentComponent x)
    {
      if (x != null && x.IsAlive && x.Target != null && !((Explorer.Document.Component)x.Target).isDisposed)
      {
        return (Explorer.Document.Component)x.Target;
      }

      return null;
    }

    public static implicit operator WeakDocumentComponent(Explorer.Document.Component x)
    {
      return x != null ? new WeakDocumentComponent(x) : null;
    }

    #endregion
  }
}
