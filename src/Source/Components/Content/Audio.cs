/*
 * Wraps a Unity AudioClip and AudioSource as document content, built either from a clip passed in
 * or from a URL that is downloaded. For a URL, the file extension picks the AudioType and the
 * download callback creates the clip. Either way, InitializeAudio attaches a configured
 * AudioSource once a clip exists. Volume and pitch go through TransitionControllers whose current
 * values Update pushes to the source while it plays, and loop is held locally until a source
 * exists.
 */
using System;
using UnityEngine;
using EcmaScript;
using Common;
using Common.Animation;
using Common.Xml;
using Explorer.Document;
using Explorer.Document.Content;

namespace Explorer.Document.Content
{
	[Serializable]
	public class Audio : Content, IDownloadProgress
	{
		private string				_url = string.Empty;
		private AudioClip			_audioClip;
		private AudioSource			_audioSource;
		private AudioType			_audioType;
		private TransitionController<float> _volumeControl = new TransitionController<float>(1.0f, new TransitionController<float>.Interpolate(TransitionFunctions.TransitionFloat));
		private TransitionController<float> _pitchControl = new TransitionController<float>(1.0f, new TransitionController<float>.Interpolate(TransitionFunctions.TransitionFloat));
		private bool				_loop;
		
		public Audio(string id, Document parentDocument, AudioClip audioClip) : base(id, parentDocument)
		{
			_audioClip = audioClip;
			InitializeAudio();
		}
		
		public Audio(string id, Document parentDocument, string url) : base(id, parentDocument)
		{
			_url = url;
			// The extension match is case-insensitive: 'track.MP3' ends with .mp3 after ToLower
			// and becomes MPEG, as do .m4a and .mpg; anything else becomes UNKNOWN.
			if(this.url.ToLower().EndsWith(".wav"))
				_audioType = AudioType.WAV;
			else if(this.url.ToLower().EndsWith(".ogg"))
				_audioType = AudioType.OGGVORBIS;
			else if(this.url.ToLower().EndsWith(".aiff"))
				_audioType = AudioType.AIFF;
			else if(this.url.ToLower().EndsWith(".mp3") || this.url.ToLower().EndsWith(".m4a") || this.url.ToLower().EndsWith(".mpg"))
				_audioType = AudioType.MPEG;
			else
			{
				Console.Get().Write("Warning: Unhandled audio type from url '"+this.url+"'");
				_audioType = AudioType.UNKNOWN;
			}

			// The clip and AudioSource stay null until the download callback runs, so isReady,
			// isPlaying and the playback methods do nothing before then.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, 
											  DownloadPriority.High, 
											  _url, 
											  OnAudioDownloadStart, 
											  null, 
											  null, 
											  0, 
											  _audioType == AudioType.UNKNOWN);					
		}

		#region Exposed Properties
		[ExposedMember]
		public string url
		{
			get { return _url; }
		}
		
		public AudioClip audioClip
		{
			get { return _audioClip; }
		}
		
		public AudioSource audioSource
		{
			get { return _audioSource; }
		}

		[ExposedMember]
		public float volume
		{
			get { return _volumeControl.GetValue(); }
			set { _volumeControl.Set( value ); }
		}

		[ExposedMember]
		public TransitionController<float> volumeControl
		{
			get { return _volumeControl; }
		}
			
		[ExposedMember]
		public float pitch
		{
			get { return _pitchControl.GetValue(); }
			set { _pitchControl.Set( value ); }
		}

		[ExposedMember]
		public TransitionController<float> pitchControl
		{
			get { return _pitchControl; }
		}
		
		[ExposedMember]
		public override bool isReady
		{
			get
			{
				if(_audioClip==null)
					return false;

				return _audioClip.isReadyToPlay;
			}
		}

		[ExposedMember]
		public bool isDownloadDone
		{
			get { return isReady; }
		}

		[ExposedMember]
		public float downloadProgress
		{
			get
			{
				// An instance built from a clip has an empty url, so it reports 1 without asking
				// the DownloadManager.
				if (isReady)
					return 1.0f;
				if (_url != string.Empty)
					return DownloadManager.Get().GetDownloadProgress(_url);
				return 1.0f;
			}
		}

		[ExposedMember]
		public bool isPlaying
		{
			get
			{
				// isReady implies a clip, and InitializeAudio creates the source whenever a clip
				// is set, so _audioSource is non-null here.
				if(isReady)
					return _audioSource.isPlaying;
				return false;
			}
		}

		[ExposedMember]
		public bool loop
		{
			// Before the source exists the value lives in _loop, which InitializeAudio copies onto
			// the new source.
			get { return _audioSource != null ? _audioSource.loop : _loop;
			}
			set { 
				_loop = value;
				if(_audioSource != null)
					_audioSource.loop = value;
			}
		}
		#endregion

		#region Parse/Initialization Methods
		public static Audio Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			string url = XmlParser.ParseUrlAttribute("url", rootElem, string.Empty);

			// Both id and url are required; if either attribute is missing, null is returned and
			// no download is queued.
			if(id!=string.Empty && url!=string.Empty)
			{
				Audio audio = new Audio(id, document, url);
				return audio;
			} 
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
                // Unity objects are destroyed even on the finalizer path, while the transition
                // controllers are released only on explicit disposal.
                UnityEngine.Object.Destroy(_audioSource);
                UnityEngine.Object.Destroy(_audioClip);
				if(disposing)
				{
					_volumeControl = null;
					_pitchControl = null;
				}			
			}
			base.Dispose(disposing);
		}
		
		private void OnAudioDownloadStart(Download download, WWW webObject)
		{
			// For an unrecognised extension, the WWW object's own audioClip is used instead of
			// requesting a specific AudioType.
			if(_audioType == AudioType.UNKNOWN)
				_audioClip = webObject.audioClip;
			else
				_audioClip = webObject.GetAudioClip(false, false, _audioType);

			InitializeAudio();
		}

		private void InitializeAudio()
		{
			if(_audioClip!=null)
			{
				_audioSource = Application.Get().AddAudioSource();
				_audioSource.playOnAwake = false;
				_audioSource.minDistance = 1;
				_audioSource.maxDistance = 100f;
				_audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
				_audioSource.clip = _audioClip;		
				_audioSource.loop = _loop;
			}
		}
		#endregion
		
		#region Update Methods
		public override void Update()
		{
			// Transitions only advance while the clip plays, so a transition started while stopped
			// or paused waits until playback.
			if(isReady && isPlaying)
			{
				_volumeControl.Update();
				_pitchControl.Update();
				
				_audioSource.volume = _volumeControl.GetValue();
				_audioSource.pitch = _pitchControl.GetValue();
			}
		}
		#endregion

		#region Exposed Methods
		[ExposedFunction]
		public void Play()
		{
			if(isReady)
			{
				// Stopping first restarts an already playing clip from the beginning; the
				// following Update applies the current volume and pitch at once, since Update
				// skips sources that are not playing.
				Stop();
				audioSource.Play();
				Update();
			}
		}
		
		[ExposedFunction]
		public void Pause()
		{
			if(isReady)
			{
				if(_audioSource.isPlaying)
					_audioSource.Pause();
			}
		}

		[ExposedFunction]
		public void Stop()
		{
			if(isReady)
			{
				if(_audioSource.isPlaying)
					_audioSource.Stop();
			}
		}		
		#endregion
	}
}
