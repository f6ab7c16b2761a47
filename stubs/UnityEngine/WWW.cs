// Part of the Unity engine stand-in: WWW fetches file:// and http:// URLs in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient _client = new HttpClient();

		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		readonly Task _task;
		byte[] _bytes;
		long _received, _length = -1;
		string _error;
		AssetBundle _assetBundle;
		AudioClip _audioClip;

		public WWW(string url)
		{
			this.url = url;
			_task = Task.Run(Fetch);
		}

		public string url { get; private set; }

		async Task Fetch()
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring(7));
					if (!File.Exists(path))
					{
						_error = "Couldn't open file " + path;
						return;
					}
					_bytes = await File.ReadAllBytesAsync(path, _cancel.Token);
					return;
				}
				using (HttpResponseMessage response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
				{
					_length = response.Content.Headers.ContentLength ?? -1;
					MemoryStream body = new MemoryStream();
					using (Stream s = await response.Content.ReadAsStreamAsync(_cancel.Token))
					{
						byte[] buffer = new byte[65536];
						int n;
						while ((n = await s.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
						{
							body.Write(buffer, 0, n);
							Interlocked.Add(ref _received, n);
						}
					}
					_bytes = body.ToArray();
					if (!response.IsSuccessStatusCode)
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				_error = e is OperationCanceledException ? "Aborted" : e.GetBaseException().Message;
			}
		}

		public bool isDone { get { return _task.IsCompleted; } }

		public float progress
		{
			get
			{
				if (isDone)
					return 1f;
				long length = Interlocked.Read(ref _length);
				return length > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref _received) / length) : 0f;
			}
		}

		// As Unity's, null while downloading or when it succeeded.
		public string error { get { return isDone ? _error : null; } }

		// Empty until the download is done.
		public byte[] bytes { get { return isDone && _bytes != null ? _bytes : new byte[0]; } }

		public string text
		{
			get
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(bytes), System.Text.Encoding.UTF8, true))
					return reader.ReadToEnd();
			}
		}

		// A new texture each time, as Unity's; data that is not an image gives a blank 8x8 one.
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(8, 8);
				LoadImageIntoTexture(t);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		/// <summary>
		/// Unity's WWW builds the bundle from the downloaded data; this stub never reads the data
		/// and returns one cached, empty bundle named after the URL.
		/// </summary>
		public AssetBundle assetBundle { get { return _assetBundle ?? (_assetBundle = new AssetBundle { name = url }); } }
		public AudioClip audioClip { get { return _audioClip ?? (_audioClip = new AudioClip { name = url, www = this }); } }
		/// <summary>
		/// Unlike Unity, this stub ignores threeD, stream and audioType, so every call returns the
		/// same cached clip as audioClip.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return audioClip; }

		public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s); }

		public void Dispose() { _cancel.Cancel(); }
	}
}
