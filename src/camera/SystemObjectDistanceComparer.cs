/*
 * Orders weak object references by each object's realDistance for one camera, nearest first.
 * References that are no longer good sort ahead of every live one and compare equal to each other.
 */
using System;
using System.Collections.Generic;

using Explorer.Objects;

namespace Explorer.Camera
{
  /// <summary>
  /// A class that can compare two distances between system bodies and the
  /// main camera.
  /// </summary>
  public class SystemObjectDistanceComparer : IDisposable, IComparer<WeakSystemObject>
  {
    private Camera explorerCamera;

    private bool disposed = false;

    public SystemObjectDistanceComparer(Camera explorerCamera)
    {
      this.explorerCamera = explorerCamera;
    }

    public int Compare(WeakSystemObject aref, WeakSystemObject bref)
    {
      // Dead references compare before live ones, so a sort gathers them at the start.
      if (!aref.isGood)
      {
        if (!bref.isGood)
        {
          return 0;
        }
        else
        {
          return -1;
        }
      }
      else if (!bref.isGood)
      {
        return 1;
      }

      SystemObject a = (SystemObject) aref;
      SystemObject b = (SystemObject) bref;

      // Reads realDistance for the camera given at construction; after Dispose that camera is
      // null.
      if (a.realDistance[explorerCamera] < b.realDistance[explorerCamera])
      {
        return -1;
      }
      else if (a.realDistance[explorerCamera] == b.realDistance[explorerCamera])
      {
        return 0;
      }
      else
      {
        return 1;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          explorerCamera = null;
        }
        disposed = true;
      }
    }
  }
}
