/*
 * Adds each instance to the application's abstractObjects array when it is constructed, removes it
 * on the first disposing Dispose, and compares instances by reference.
 */
using System;

namespace Explorer.Objects
{
  public class AbstractObject : Object, IEquatable<AbstractObject>
  {
    public AbstractObject()
    {
      ArrayUtil<AbstractObject>.Add(ref Application.Get().abstractObjects, this);
    }

    public bool Equals(AbstractObject other)
    {
      return (object)this == (object)other;
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposed && disposing)
      {
        ArrayUtil<AbstractObject>.Remove(ref Application.Get().abstractObjects, this);
      }
      base.Dispose(disposing);
    }
  }
}
