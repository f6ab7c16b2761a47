/*
 * Base class for components that belong to a document. It gives each component an id, keeps its
 * parent Document in a WeakDocument field, and wraps the per-frame Update so that one exception
 * disables the component permanently. Disposal drops the parent link and sets the flag that weak
 * references check.
 */
using Common;
using System;
using EcmaScript;

namespace Explorer.Document
{
  [Serializable]
  public abstract class Component : IDisposable, IIdentifiable, IDisposeStatus, IUpdatable, IReadyable, IHasWeakReference
  {
    #region Var

    protected WeakDocument _parentDocument = null;
    
    bool _hasException = false;
    #endregion

    #region Constructor

    protected Component(string id, Document parentDocument)
    {
      // An empty id falls back to the object's hash code as text. A null id is not equal to
      // string.Empty, so it is stored as null.
      if (id == string.Empty)
      {
        this._id = this.GetHashCode().ToString();
      }
      else
      {
        this._id = id;
      }

      this._parentDocument = parentDocument;
    }

    public object GetWeakReference()
    {
      // The cast goes through WeakDocumentComponent's implicit operator, so each call builds a new
      // weak wrapper around this component.
      return (WeakDocumentComponent)this;
    }

    #endregion

    #region Func
    [ExposedMember]
    public Document parentDocument
    {
      get { return _parentDocument; }
    }
    
    protected string _id = string.Empty;
    [ExposedMember]
    public string id
    {
      get { return _id; }
    }
    
    [ExposedMember]
    public virtual bool isReady
    {
      get { return true; }
    }

    public void TrappedUpdate()
    {
      try
      {
        // After the first exception this check skips Update on every later call, and nothing
        // resets the flag.
        if (_hasException == false)
        {
          Update();
        }
      }
      catch( Exception e )
      {
        Console.Get().Write( "Failed to update document component " + id + ", deactivating it: " + e.ToString(), false );
        _hasException = true;
      }
    }
    
    public virtual void Update()
    {
    }
    
    #endregion

    #region Dispose pattern

    protected bool disposed = false;
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    protected virtual void Dispose(bool disposing)
    {
      // The flag turns repeat calls into no-ops. Only the disposing path clears the parent link.
      if( !this.disposed )
      {
        if( disposing )
        {
          _parentDocument = null ;
        }

        this.disposed = true;
      }
    }
    
    public bool isDisposed
    {
      get { return disposed; }
    }

    #endregion
  }
}
