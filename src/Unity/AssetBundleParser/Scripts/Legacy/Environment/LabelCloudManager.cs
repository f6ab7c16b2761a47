using System;
using System.Collections.Generic;
using UnityEngine;
using EcmaScript;

namespace Explorer.Environment
{
  /// <summary>
  /// Registry of label clouds keyed by id, created on the first Get.
  /// </summary>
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

    private Dictionary<string, LabelCloud> labelClouds = new Dictionary<string, LabelCloud>();

    // A label cloud of the meta database's entries, made once its file (url, best the database's own) is in;
    // its callbacks run the document's scripts. The database is asked for first, so that it reads before the cloud.
    [ExposedFunction]
    public LabelCloud CreateLabelCloud(string id, string url, string dbName, Explorer.Document.Document doc, bool canBeClicked)
    {
      Application.Get().GetDatabase(dbName);
      // An existing id is replaced. The earlier cloud is only dropped from this dictionary.
      labelClouds[id] = new LabelCloud(id, url, dbName, doc, canBeClicked);
      return labelClouds[id];
    }

    [ExposedFunction]
    public LabelCloud GetLabelCloudById(string id)
    {
      LabelCloud labelCloud;
      // An unknown id returns null; a null id throws ArgumentNullException.
      labelClouds.TryGetValue(id, out labelCloud);
      return labelCloud;
    }
  }
}
