using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A collection of convenient functions for working with arrays, which have
/// a fixed size but allow reinterpretation (i.e. you can remove an element
/// and reduce the number of items)
/// </summary>
/// <typeparam name="T"></typeparam>
public static class ArrayUtil<T>
{

  /// <summary>
  /// Creates an array of the given length through Array.CreateInstance.
  /// </summary>
  public static T[] Create(int length = 0)
  {
    return (T[])Array.CreateInstance(typeof(T), length);
  }
  
  public static T[] Copy(T[] source)
  {
    T[] dest = Create(source.Length);
    // Shallow copy, so reference elements are shared.
    Array.Copy(source, dest, source.Length);
    return dest;
  }

  public static T[,] Copy2d(T[,] source)
  {
    T[,] dest = (T[,])Array.CreateInstance(typeof(T), source.GetLength(0), source.GetLength(1));
    // Array.Copy treats same-rank arrays as flat row-major runs, so source.Length copies every
    // element.
    Array.Copy(source, dest, source.Length);
    return dest;
  }

  public static T[,,] Copy3d(T[,,] source)
  {
    T[,,] dest = (T[,,])Array.CreateInstance(typeof(T), source.GetLength(0), source.GetLength(1), source.GetLength(2));
    Array.Copy(source, dest, source.Length);
    return dest;
  }

  /// <summary>
  /// Checks if an array contains an object equal to the target.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="target"></param>
  /// <returns></returns>
  public static bool Contains(T[] arr, IEquatable<T> target)
  {
    foreach (T obj in arr)
    {
      if (target.Equals(obj))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Appends an item to an array, identified by reference.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="item"></param>
  public static void Add(ref T[] arr, T item)
  {
    // Resize allocates a new array, so other references to the old one do not see the item.
    Array.Resize(ref arr, arr.Length + 1);
    arr[arr.Length - 1] = item;
  }

  /// <summary>
  /// Appends an item to a sorted array, then sorts the array.
  /// Appends an item to an array, identified by reference.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="item"></param>
  public static void SortedAdd(ref T[] arr, T item)
  {
    Add(ref arr, item);
    // Array.Sort needs T to be comparable and throws otherwise.
    Array.Sort(arr);
  }

  /// <summary>
  /// Appends a whole collection of items to an array, identified by reference.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="items"></param>
  public static void AddRange(ref T[] arr, IEnumerable<T> items)
  {
    int len0 = 0, index = arr.Length;
    // items is enumerated twice, so it must yield the same sequence both times. Empty input leaves
    // arr untouched.
    foreach (T item in items)
    {
      len0++;
    }
    if (len0 < 1)
    {
      return;
    }
    Array.Resize(ref arr, index + len0);
    foreach (T item in items)
    {
      arr[index++] = item;
    }
  }

  /// <summary>
  /// Same as Add, but performs it operation on a dictionary entry.
  /// </summary>
  /// <param name="dict"></param>
  /// <param name="idx"></param>
  /// <param name="item"></param>
  public static void DictionaryAdd(Dictionary<string, T[]> dict, string idx, T item, Array[] trackingList = null)
  {
    // idx must already be in dict. Any trackingList slot holding the old array, matched by
    // reference, is pointed at the new one.
    T[] arr = dict[idx];
    int trackIndex = -1;
    if (trackingList != null)
    {
      trackIndex = Array.IndexOf(trackingList, (Array)arr);
    }
    Add(ref arr, item);
    dict[idx] = arr;
    if (trackIndex >= 0)
    {
      trackingList[trackIndex] = arr;
    }
  }

  /// <summary>
  /// Drops the first element in the array which is equal to the given item.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="item"></param>
  public static void Remove(ref T[] arr, IEquatable<T> item)
  {
    int index = Array.IndexOf(arr, item);
    if (index < 0)
    {
      return;
    }
    else if (index == arr.Length - 1)
    {
      // For the last element, shrinking avoids a full copy.
      Array.Resize(ref arr, arr.Length - 1);
      return;
    }
    RemoveAt(ref arr, index);
  }

  /// <summary>
  /// Drops the last element in the array.
  /// </summary>
  /// <param name="arr"></param>
  public static void RemoveLast(ref T[] arr)
  {
    // An empty array throws, because the new length would be -1.
    Array.Resize(ref arr, arr.Length - 1);
  }


  /// <summary>
  /// Drops the element at the specified index in the array.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="pos"></param>
  public static void RemoveAt(ref T[] arr, int pos)
  {
    if (pos < 0 || pos >= arr.Length)
    {
      throw new IndexOutOfRangeException("Index " + pos + " out of range");
    }
    var newArr = Array.CreateInstance(typeof(T), arr.Length - 1);
    Array.Copy(arr, newArr, pos);
    // With length 5 and pos 2, this copies items 0–1, then items 3–4 into slots 2–3.
    Array.Copy(arr, pos + 1, newArr, pos, newArr.Length - pos);
    arr = (T[])(object)newArr;
  }

  /// <summary>
  /// Drops all but the first few elements of an array.
  /// </summary>
  /// <param name="arr"></param>
  /// <param name="length"></param>
  public static void Truncate(ref T[] arr, int length)
  {
    // Never grows the array. A negative length throws.
    if (length > arr.Length)
    {
      return;
    }
    Array.Resize(ref arr, length);
  }

}
