/*
 * Two value types, one double and one float, hold a span from start to end with the same logic: a
 * length, index access to the bounds, a half-open membership test and a closed overlap test.
 * Neither type orders its bounds, so length is negative when end comes before start.
 */
using UnityEngine;

namespace Common.Time
{
  public struct TimeInterval
  {
    private double _start;
    private double _end;
    public double start
    {
      get
      {
        return _start;
      }
      
      set
      {
        _start = value;
      }
    }
    public double end
    {
      get
      {
        return _end;
      }
      
      set
      {
        _end = value;
      }
    }
    public double length
    {
      get
      {
        return _end - _start;
      }
    }

    /// <summary>
    /// Index 0 yields start and 1 yields end; any other index yields 0 rather than throwing.
    /// </summary>
    public double this[int i]
    {
      get
      {
        if (i == 0)
        {
          return _start;
        }
        else if (i == 1)
        {
          return _end;
        }

        return 0;
      }
    }

    public bool Contains(double t)
    {
      // Half-open: start is inside and end is not, so (0, 1) contains 0 but not 1.
      return (t >= this._start && t < this._end);
    }

    public static bool CheckOverlap(TimeInterval a, TimeInterval b)
    {
      // Endpoints count here, so (0, 1) and (1, 2) overlap even though Contains does not place 1
      // in the first. The last two clauses cover one interval enclosing the other.
      return (
        (b._start >= a._start && b._start <= a._end) ||
        (b._end >= a._start && b._end <= a._end) ||
        (b._start <= a._start && b._end >= a._end) ||
        (a._start <= b._start && a._end >= b._end)
        );
    }

    public override string ToString()
    {
      return "(" + _start + ", " + _end + ")";
    }
  }

  public struct TimeIntervalf
  {
    private float _start;
    private float _end;
    public float start
    {
      get
      {
        return _start;
      }
      
      set
      {
        _start = value;
      }
    }
    public float end
    {
      get
      {
        return _end;
      }
      
      set
      {
        _end = value;
      }
    }
    public float length
    {
      get
      {
        return _end - _start;
      }
    }

    public float this[int i]
    {
      get
      {
        if (i == 0)
        {
          return _start;
        }
        else if (i == 1)
        {
          return _end;
        }

        return 0;
      }
    }

    public bool Contains(float t)
    {
      return (t >= this._start && t < this._end);
    }

    public static bool CheckOverlap(TimeIntervalf a, TimeIntervalf b)
    {
      return (
        (b._start >= a._start && b._start <= a._end) ||
        (b._end >= a._start && b._end <= a._end) ||
        (b._start <= a._start && b._end >= a._end) ||
        (a._start <= b._start && a._end >= b._end)
        );
    }

    public override string ToString()
    {
      return "(" + _start + ", " + _end + ")";
    }
  }
}
