using System;
using UnityEngine;

namespace Explorer.Environment
{
  public class LabelCloudManager
  {
    private static LabelCloudManager instance = null;

    public static LabelCloudManager Get()
    {
      if (instance == null) {
        instance = new LabelCloudManager();
      }
      return instance;
    }
  }
}
