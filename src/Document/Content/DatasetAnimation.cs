/*
 * Plays an ordered list of document contents as animation frames, each looked up by id in the
 * parent document as IAnimatableContent. While playing, Update adds elapsed time (or one per call
 * when playFrameSynchronous is set), and once the total reaches frameInterval it asks
 * GoToNextFrame to remove the displayed frame and apply the next. A frame that is not ready yet is
 * not shown; instead its background download is started and the step is retried on later updates.
 * Parse builds the frame list from the child elements of an XML element, and download progress is
 * the average over all frames.
 */
using System;
using System.Collections.Generic;

using Common.Xml;
using UnityEngine;

using Common;
using Common.Time;

namespace Explorer.Document.Content
{
	/// <summary>
	/// object that sequencially applies a series of <see cref="Dataset"/> at a time interval
	/// </summary>
	public class DatasetAnimation : Content, IDownloadProgress
	{					
		/// <summary>
		/// Index into animatableContentIds of the frame treated as displayed; starts at 0 and wraps
		/// in both directions.
		/// </summary>
		int _currentFrameIndex;
		/// <summary>
		/// Frame ids in play order; AddFrame does no duplicate check, and ids are resolved on every
		/// access, so an id with no matching content resolves to null.
		/// </summary>
		private List<string> animatableContentIds;
		/// <summary>
		/// Reset to 0 only when a frame step succeeds, so while the next frame is not ready the
		/// total stays above the interval and the step is retried on every Update.
		/// </summary>
		private float animationTimer;
		/// <summary>
		/// When true, Update adds 1 per call instead of elapsed seconds, so frameInterval counts
		/// updates; with an interval of 3 the frame advances on every third call.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool playFrameSynchronous;

		/// <summary>
		/// Kept at zero or above by the setter and ModifyTimeInterval; at 0 the threshold in Update
		/// is met on every call.
		/// </summary>
		float _frameInterval = 0.5f;

		bool _isPlaying;

		public DatasetAnimation(string id, Document parentDocument) : base(id, parentDocument)
		{
			animatableContentIds = new List<string>();
		}

		[EcmaScript.ExposedMember]
		public int currentFrameIndex
		{
			get { return _currentFrameIndex; }
		}
		
		[EcmaScript.ExposedMember]
		public string currentFrameId
		{
			get
			{
				if (_currentFrameIndex >= 0 && _currentFrameIndex < animatableContentIds.Count)
				{
					return animatableContentIds[_currentFrameIndex];
				}
				return string.Empty;
			}
		}

		[EcmaScript.ExposedMember]
		public int numOfFrames
		{
			get { return animatableContentIds.Count; }
		}


		[EcmaScript.ExposedMember]
		public bool allFramesAreReady
		{
			get
			{
				// An empty list counts as ready, matching downloadProgress returning 1 for no
				// frames.
				if (animatableContentIds.Count == 0) return true;

				foreach (string animatableContentId in animatableContentIds)
				{
					IAnimatableContent animatableContent = parentDocument.GetAnimatableContentById(animatableContentId);
					// An id that resolves to nothing counts as not ready, so one unresolved id
					// keeps this false.
					if(animatableContent == null || !animatableContent.isReady) return false;
				}

				return true;
			}
		}

		[EcmaScript.ExposedMember]
		public string[] frameIds
		{
			// A new array each call, so changes made to it do not alter the frame list.
			get { return animatableContentIds.ToArray(); }
		}

		[EcmaScript.ExposedMember]
		public string firstFrameId
		{
			get 
			{
				if (animatableContentIds.Count > 0)
				{
					return animatableContentIds[0];
				}
				return string.Empty;
			}
		}

		[EcmaScript.ExposedMember]
		public string lastFrameId
		{
			get
			{
				if (animatableContentIds.Count > 0)
				{
					return animatableContentIds[animatableContentIds.Count-1];
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The time interval in seconds to cycle the frames in the animation at
		/// </summary>
		[EcmaScript.ExposedMember]
		public float frameInterval
		{
			get { return _frameInterval; }
			set { _frameInterval = Mathf.Clamp(value, 0, float.PositiveInfinity); }
		}


		[EcmaScript.ExposedMember]
		public bool isPlaying
		{
			get { return _isPlaying; }
		}

		public static DatasetAnimation Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			if(id != string.Empty)
			{
				DatasetAnimation animation = new DatasetAnimation(id, document);

				animation.frameInterval = XmlParser.ParseFloatAttribute("interval", rootElem, animation.frameInterval);
				// Read after interval with the current value as default, so frameInterval wins
				// when both attributes are present.
				animation.frameInterval = XmlParser.ParseFloatAttribute("frameInterval", rootElem, animation.frameInterval);
				animation.playFrameSynchronous = XmlParser.ParseBoolAttribute("playFrameSynchronous", rootElem, animation.playFrameSynchronous);

				// Each child element becomes one frame in document order; a child without an id
				// adds an empty string as its frame id.
				foreach (XmlElement child in rootElem.children)
				{
					string datasetId = XmlParser.ParseStringAttribute("id", child, string.Empty);
					animation.AddFrame(datasetId);
				}

				return animation;
			}

			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// Stops playback so Update no longer steps frames.
				Pause();
			}
			
			base.Dispose(disposing);
		}

		[EcmaScript.ExposedFunction]
		public void RemoveAllReferencedDatasetsFromDocument()
		{
			// Takes each resolvable frame out of the document; the id list itself is left
			// unchanged.
			for (int i = 0; i < animatableContentIds.Count; i++)
			{
				string animatableContentId = animatableContentIds[i];
				IAnimatableContent animatableContent = parentDocument.GetAnimatableContentById(animatableContentId);

				if (animatableContent != null)
				{
					parentDocument.RemoveFromDocument(animatableContent);
				}
			}
		}

		[EcmaScript.ExposedFunction]
		public void AddFrame(string id)
		{
			animatableContentIds.Add(id);
		}

		[EcmaScript.ExposedFunction]
		public void ClearAllFrames()
		{
			if(animatableContentIds.Count > 0)
			{
				// The displayed frame is removed before the ids are cleared; Reset then returns
				// the index to 0 and stops playback.
				IAnimatableContent current = parentDocument.GetAnimatableContentById(animatableContentIds[_currentFrameIndex]);
				if (current != null)
				{
					current.Remove();
				}
			}
			animatableContentIds.Clear();
			Reset();
		}

		public override void Update()
		{
			if(_isPlaying)
			{
				animationTimer += playFrameSynchronous ? 1 : DeltaTimeManager.dt;

				if(animationTimer >= _frameInterval)
				{
					if (GoToNextFrame())
					{
						animationTimer = 0;
					}
				}
			}
		}

		[EcmaScript.ExposedFunction]
		public void Play()
		{
			_isPlaying = true;		
		}

		[EcmaScript.ExposedFunction]
		public void Pause()
		{
			_isPlaying = false;
		}

		[EcmaScript.ExposedFunction]
		public void Reset()
		{
			_currentFrameIndex = 0;
			_isPlaying = false;		
		}

		[EcmaScript.ExposedFunction]
		public bool GoToNextFrame()
		{
			if(animatableContentIds.Count > 0)
			{
				// Wraps at the end: with 4 frames and index 3, (3 + 1) % 4 gives 0.
				int nextFrameIndex = (_currentFrameIndex + 1) % animatableContentIds.Count;
				
				IAnimatableContent current = parentDocument.GetAnimatableContentById(animatableContentIds[_currentFrameIndex]);
				IAnimatableContent next = parentDocument.GetAnimatableContentById(animatableContentIds[nextFrameIndex]);
				
				if(next != null)
				{
					if(next.isReady)
					{
						if(current != null)
						{
							// The current frame is removed before the next is applied, so only one
							// frame is shown at a time.
							current.Remove();
						}
						
						next.Apply();
						_currentFrameIndex = nextFrameIndex;
	
						return true;
					}	
					else
					{
						// Starts the download and returns false without moving the index, so
						// Update retries this frame.
						next.ForceBackgroundDownload();
					}	
				}
			}

			return false;			
		}

		[EcmaScript.ExposedFunction]
		public bool GoToPreviousFrame()
		{
			if (animatableContentIds.Count > 0)
			{
				// Adding Count before the modulo keeps the result non-negative: with 4 frames and
				// index 0, (0 - 1 + 4) % 4 gives 3.
				int previousFrameIndex = (_currentFrameIndex - 1 + animatableContentIds.Count) % animatableContentIds.Count;

				IAnimatableContent current = parentDocument.GetAnimatableContentById(animatableContentIds[_currentFrameIndex]);
				IAnimatableContent previous = parentDocument.GetAnimatableContentById(animatableContentIds[previousFrameIndex]);

				if (previous != null)
				{
					if (previous.isReady)
					{
						if (current != null)
						{
							current.Remove();
						}

						previous.Apply();
						_currentFrameIndex = previousFrameIndex;

						return true;
					}
					else
					{
						previous.ForceBackgroundDownload();
					}
				}
			}

			return false;
		}
		
		[EcmaScript.ExposedFunction]
		public void ModifyTimeInterval(float timeIntervalChange)
		{
			// Same clamp as the setter: an interval of 0.5 changed by -0.8 becomes 0.
			_frameInterval = Mathf.Clamp(_frameInterval + timeIntervalChange, 0, float.PositiveInfinity);
		}
		
		#region IDownloadProgress implementation
		
		[EcmaScript.ExposedMember]
		public bool isDownloadDone
		{
			get { return allFramesAreReady; }
		}
		
		[EcmaScript.ExposedMember]
		public float downloadProgress
		{
			get
			{
				if (animatableContentIds.Count == 0) return 1.0f;

				int numFrames = animatableContentIds.Count;
				float sum = 0.0f;

				foreach (string contentId in animatableContentIds)
				{
					// Unresolved frames and frames without IDownloadProgress add 0 but still count
					// in the divisor: with four frames at 1, 1, 0.5 and unresolved, the result is
					// 2.5 / 4 = 0.625.
					IDownloadProgress pInterface = parentDocument.GetAnimatableContentById(contentId) as IDownloadProgress;
					if (pInterface != null) sum += pInterface.downloadProgress;
				}

				return sum / numFrames;
			}
		}
		
		#endregion
	}
}
