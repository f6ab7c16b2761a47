/*
 * Downloads a data texture from a URL and decodes its pixels into numbers, which a ValueDefinition
 * turns into text, a palette color or a 0–1 cursor position. The constructor queues the download,
 * and the callback stores the texture. isReady and downloadProgress track the URL in the
 * DownloadManager. Every decode derives the raw number from the green and blue channels in the
 * same way.
 */
using Common.Time;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Common;
using Explorer.Document;

namespace Explorer.Document.Content
{
	public class DataMap : System.IDisposable, IDownloadProgress
	{
		private Texture2D _dataTex;

		private string  dataTexUrl = string.Empty;
		protected bool disposed = false;

		public DataMap(string dataTexUrl)
		{
			this.dataTexUrl = dataTexUrl;
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Front,
											  DownloadPriority.Urgent,
											  dataTexUrl,
											  null,
											  DataMapDownloadFinished,
                                              null,
                                              3,
                                              false);
		}

		[ExposedMember]
		public Texture2D dataTex
		{
			get { return _dataTex; }
		}

		private void DataMapDownloadFinished(Download download, WWW webObject)
		{
            _dataTex = webObject.texture;
            // Clamp makes GetPixel return the edge pixel for coordinates outside the texture
            // instead of wrapping.
            _dataTex.wrapMode = TextureWrapMode.Clamp;
		}

		public Color CheckPixel(int x, int y)
		{
			return _dataTex.GetPixel(x,y);
		}
		
		public string GetValueFromColor(Color color, ValueDefinition vD)
		{
			// The raw value is (int)(g*255*255) + (int)(b*255), then scaled and offset: g 1.0 and
			// b 0.5 give 65025 + 127 = 65152.
			float newValue = ((int)(color.g * 255f * 255f) + (int)(color.b * 255f)) * vD.scalingFactor + vD.numOffset;
			string ret = newValue.ToString(vD.formatString) + " " + vD.units;
		 	return ret;
		}
		
		public Color GetColorFromColor(Color color, ValueDefinition vD)
		{
			// calculate color pixel value
		 	float newValue = ((int)(color.g * 255f * 255f) + (int)(color.b * 255f)) * vD.scalingFactor + vD.numOffset;
		 	int colorIndex = 0;
		 	
			// Picks the first bin i where the value is below bottom + (i+1)*interval, falling back
			// to the last color: bottom 0, interval 10 and four colors put 25 in colors[2] and 40
			// in colors[3].
			for (; colorIndex<vD.colors.Length-1; colorIndex++)
			{
				if(newValue < colorIndex * vD.interval + vD.interval + vD.bottom)
					break;
			}
			return vD.colors[colorIndex];
		}
		
		public Color GetAquariusColorFromColor(Color color, ValueDefinition vD)
		{
			// calculate color pixel value
		 	float newValue = ((int)(color.g * 255f * 255f) + (int)(color.b * 255f)) * vD.scalingFactor + vD.numOffset;
		 	
			int colorIndex;
			
			// An arctangent curve maps value 0 to 0, 35 to 125 and 70 to 250, and the result is
			// then scaled to the palette: with 11 colors, 125*10/255 ≈ 4.9 gives index 4.
			float cIndexF = (125.0f * (Mathf.Atan(0.5f * newValue - 17.5f) / Mathf.Atan(17.5f) + 1.0f));
			cIndexF = cIndexF * (vD.colors.Length-1) / 255.0f;
			colorIndex = (int)cIndexF;
			
			return vD.colors[colorIndex];
		}

		public float GetCursorPositionFromColor(Color color, ValueDefinition vD)
		{
			// calculate color pixel value
			float newValue = ((int)(color.g * 255f * 255f) + (int)(color.b * 255f)) * vD.scalingFactor + vD.numOffset;

			// Linear position within bottom..bottom+variation: bottom 0, variation 100 and value
			// 25 give 0.25.
			return Mathf.Clamp01((newValue - vD.bottom) / vD.variation);
		}
		
		public float GetAquariusCursorPositionFromColor(Color color, ValueDefinition vD)
		{
			// calculate color pixel value
			float newValue = ((int)(color.g * 255f * 255f) + (int)(color.b * 255f)) * vD.scalingFactor + vD.numOffset;

			float colorIndex = (125.0f * (Mathf.Atan(0.5f * newValue - 17.5f) / Mathf.Atan(17.5f) + 1.0f));
			
			return Mathf.Clamp01((colorIndex / 255.0f));
		}


		#region IDownloadProgress Members
		
		[ExposedMember]
		public bool isDownloadDone 
		{ 
			get { return isReady; } 
		}
		
		[ExposedMember]
		public bool isReady 
		{ 
			// True once the URL is neither queued nor downloading; it depends only on the
			// DownloadManager's state, not on dataTex.
			get { return !DownloadManager.Get().IsDownloadInQueue(dataTexUrl) && !DownloadManager.Get().IsDownloading(dataTexUrl); }
		}

		[ExposedMember]
		public float downloadProgress
		{
			get
			{
				if (DownloadManager.Get().IsDownloadInQueue(dataTexUrl))
					return 0.0f;
				if (DownloadManager.Get().IsDownloading(dataTexUrl))
					return DownloadManager.Get().GetDownloadProgress(dataTexUrl);
				return 1.0f;
			}
		}
		#endregion

		#region IDisposable Members
		
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		protected void Dispose(bool disposing)
		{
			// The disposed flag makes repeat calls do nothing.
			if(!disposed)
			{
				UnityEngine.Object.Destroy(_dataTex);
				
				disposed = true;
			}
		}

		public bool isDisposed
		{
			get { return disposed; }
		}
		#endregion
	}
}
