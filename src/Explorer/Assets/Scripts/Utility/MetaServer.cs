/*
 * Fetches files either by plain URL or by a content-addressed name containing "sha256z", keeping
 * verified copies of the content-addressed ones in an on-disk cache and passing everything else
 * straight to the DownloadManager. Manifests are fetched along the same path and parsed into a
 * static dictionary that maps relative paths to content names. get_manifest_file_natname reads
 * that dictionary afterwards, so lookups only return values once the matching get_manifest
 * download has finished.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public static class metaserver {

  static System.Random rngen = new System.Random();
  // the file stores asked for content-addressed names (sha256z...)
  [EcmaScript.ExposedMember]
  public static string[] file_providers = {  
    "http://filestore.example/file/"
  };

  //
  // on-disk cache
  //
  [EcmaScript.ExposedMember]
  public static string cachepath = userhomedir() + "/.explorer.cache/";
  
  /// <summary>
  /// Uses HOMEDRIVE plus HOMEPATH when both are set and otherwise HOME, then turns backslashes into
  /// forward slashes to match the "/" used when cache paths are joined.
  /// </summary>
  static string userhomedir() {
    var home = Environment.GetEnvironmentVariable("HOMEDRIVE");
    var path = Environment.GetEnvironmentVariable("HOMEPATH");
    if (home != null && path != null) {
      return Path.GetFullPath(Path.Combine(home, path)).Replace("\\", "/");
    }
    return Path.GetFullPath(Environment.GetEnvironmentVariable("HOME")).Replace("\\", "/");
  }

  public static void get_file(
    DownloadQueueLocation loc, 
    DownloadPriority prio,
    string uri, 
    DownloadStartDelegate start_fn,
    DownloadDoneDelegate done_fn0, 
    DownloadFailDelegate fail_fn)
  {
    if (uri == null) {
      if (fail_fn != null) fail_fn(null);
      return;
    }
    string url;
    string natname;

    {
      int off = uri.IndexOf("sha256z");
      if (off == -1) {
        // already a proper url
        url = uri;
        DownloadManager.Get().AddDownload(loc, prio, url, start_fn, done_fn0, fail_fn, 3, false);
        return;
      } else if (off == 0) { 
        string fp = file_providers[rngen.Next(file_providers.Length)];
        url = fp + uri;
        natname = uri;
      } else {
        url = uri;
        natname = uri.Substring(off);
      }
    }
    // A name containing ".." could point outside cachepath, so it is refused before any path is
    // built.
    if (natname.Contains("..")) {
      if (fail_fn != null) fail_fn(null);
      return;
    }
    string local_path = cachepath + natname;

    if (File.Exists(local_path)) {
      url = "file://" + local_path;
      DownloadManager.Get().AddDownload(loc, prio, url, start_fn, done_fn0, fail_fn, 3, false);
      return;
    } else {
      DownloadDoneDelegate saved_fn = delegate(Download download, WWW loader) {
        var data = loader.bytes;
        if (loader.error != null) {
          Explorer.Console.Log(loader.error + " " + natname);
          if (fail_fn != null) fail_fn(download);
        } else if (data.Length < 1) {
          Explorer.Console.Log("zero length file " + natname);
          if (fail_fn != null) fail_fn(download);
        } else if (!natname.StartsWith("sha256z" + Precise.DataBlob.ByteArrayToHexString(System.Security.Cryptography.SHA256.Create().ComputeHash(data)).ToLower())) {
          Explorer.Console.Log("content does not match its hash " + natname);
          if (fail_fn != null) fail_fn(download);
        } else {
          FileStream wf = null;
          try {
            // Writing to a temporary sibling and then moving it means local_path only appears once
            // the data is complete, so the File.Exists check never sees a half-written file.
            string tname = local_path + "_temp";
            Directory.CreateDirectory(cachepath);
            wf = File.OpenWrite(tname); 
            wf.Write(data, 0, data.Length);
            wf.Close(); wf = null;
            File.Delete(local_path);
            File.Move(tname, local_path);
            File.Delete(tname);
          } finally {
            if (wf != null)  wf.Close();
          }
          if (done_fn0 != null) {
            // On this path the Download argument is null, unlike a cache hit.
            done_fn0(null, loader);
          }
        }
      };

      Explorer.Console.Log("DOWNLOADING: " + url);
      DownloadManager.Get().AddDownload(loc, prio, url, start_fn, saved_fn, fail_fn, 3, false);
    }
  }

  public static void get_manifest (
    string natname,
    void_fn_void done_fn0, 
    void_fn_void fail_fn0)
  {

    // The key is added before the download starts, so a later call skips the fetch even while the
    // first is still in flight and gets done_fn0 at once, possibly before any entries exist.
    if (manifests.ContainsKey(natname)) {
      if (done_fn0 != null) {
        done_fn0();
      }
      return;
    }
    manifests.Add(natname, new Dictionary<string, string>());


    DownloadDoneDelegate done_fn = delegate(Download download, WWW loader) {
      if (loader.error != null) {
        Explorer.Console.Log(loader.error + " " + natname);
        manifests.Remove(natname);
        if (fail_fn0 != null) {
          fail_fn0();
        }
        return;
      }
      // Each non-empty line is split on commas; the first field is the relative path and the third
      // the content name.
      string[] lines = loader.text.Split(new char[] {'\n','\r'}, StringSplitOptions.RemoveEmptyEntries );
      int line_num = 0;
      foreach (var line in lines) {
        string [] tokens = line.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
        string rel_fpath = tokens[0];
        string sha_file_natname = tokens[2];

        try {
          // When a path appears twice the first entry wins; Add throws on the duplicate and the
          // exception is swallowed.
          manifests[natname].Add(rel_fpath, sha_file_natname);
        } catch (ArgumentException) {
          // just continue ...
        }
        line_num++;
      }
      if (done_fn0 != null) {
        done_fn0();
      }
    };
    DownloadFailDelegate fail_fn = delegate(Download failed_download) {
      // Removing the key on failure lets a later call try the manifest again.
      manifests.Remove(natname);
      if (fail_fn0 != null) fail_fn0();
    };

    get_file(DownloadQueueLocation.Front, DownloadPriority.High, natname, null, done_fn, fail_fn);

  }

  static Dictionary<string, Dictionary<string, string>> manifests = new Dictionary<string, Dictionary<string, string>>();
  public static string get_manifest_file_natname(string natname, string fname) {
    if (manifests.ContainsKey(natname) && manifests[natname].ContainsKey(fname)) {
      return manifests[natname][fname];
    } else {
      Explorer.Console.Log("not found in manifest " + natname + " " + fname);
      return null;
    }
  }
}
