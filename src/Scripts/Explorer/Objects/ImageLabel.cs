using System;
using Common;
using Common.Time;
using Common.Xml;
using Explorer.Camera;
using EcmaScript;
using UnityEngine;

namespace Explorer.Objects
{
	
	/// <summary>
	/// 2D textured quad that lies in the 3D scene but always faces the camera.
	/// </summary>		
	public class ImageLabel: AbstractObject
	{				
		/// <summary>
		/// Update this managually, that is, it is updated manually using ManualUpdate;
		/// </summary>
		[ExposedMember]
		public bool updateManuallyOnly = false;
				
		/// <summary>
		/// Gates both visibility and mouse-over detection.
		/// </summary>
		[ExposedMember]
		public bool isActive = true;
		
		private Rect screenRect = new Rect(0,0,0,0);
		
		public delegate void OnMouseOverDelegate(Camera.Camera explorerCamera);
		public OnMouseOverDelegate onMouseOverDelegate;
		
		private GameObject gameObject;
		private Transform transform;
				
		public GUITexture guiTexture;
		
		/// <summary>
		/// Screen space position of label. 0.0f=bottom-left, 1.0f=top-right.
		/// </summary>
		[ExposedMember]
		public Vector3 normalizedScreenPosition
		{
			// Stored on the transform. A z below 0 hides the label in ManualUpdate.
			get {return transform.localPosition;}
			set {transform.localPosition = value;}
		}

		private Vector2 _offset = Vector2.zero;
		private Vector2 _scale = new Vector2(1.0f, 1.0f);
		private Vector2 _pixelSize = Vector2.zero;
		
		private Rect inset
		{
			get {return guiTexture.pixelInset;}
			set {guiTexture.pixelInset = value;}
		}
		
		/// <summary>
		/// Offset specified in pixels in screen space on the center of the label. positive X is to the right, positive Y is up.
		/// </summary>
		public Vector2 offset
		{
			get {return _offset;}
			set {_offset = value; ResetInset();}
		}
		
		
		/// <summary>
		/// Scale of the label.
		/// </summary>
		public Vector2 scale
		{
			get {return _scale;}
			set {_scale = value; ResetInset();}
		}
		
		/// <summary>
		/// Pixel size of the label.
		/// </summary>
		public Vector2 pixelSize
		{
			get {return _pixelSize;}
			set {_pixelSize = value; ResetInset();}
		}

		public Color color
		{
			get {return guiTexture.color;}
			set {guiTexture.color = value;}
		}
		
		/// <summary>
		/// The texture.
		/// </summary>			
		public Texture texture
		{
			get {return guiTexture.texture;}
			set
			{
				guiTexture.texture = value;
				// Texture dimensions are used only while pixelSize is still zero, so an explicit
				// pixelSize set earlier is kept.
				if (pixelSize == Vector2.zero)
				{
					pixelSize = new Vector2(value.width, value.height);
				}
				ResetInset();
			}
		}
				
	
		public ImageLabel()
		{
			gameObject = new GameObject("image label");
			transform = gameObject.transform;
			transform.position = new Vector3(0,0,0);
			// With zero scale, the GUITexture's on-screen size comes from pixelInset alone.
			transform.localScale = new Vector3(0,0,0);
			gameObject.layer = 14; //NOTE: this is HUD layer
			
			guiTexture = gameObject.AddComponent<GUITexture>();
		}
				

		/************************************************************
		 * Update
		 ***********************************************************/
		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (!updateManuallyOnly)
			{
				ManualUpdate(explorerCamera);
			}		
		}

		public void ManualUpdate(Camera.Camera explorerCamera)
		{
			// Hidden when inactive, behind the camera (z < 0), at alpha 0.004 or below, or when
			// doRender is false.
			const float alphaFadeTrhreshold = 0.004f;
			if (isActive && transform.localPosition.z>=0.0f && guiTexture.color.a>alphaFadeTrhreshold && doRender)
			{
				guiTexture.enabled = true;
			}
			else
			{
				guiTexture.enabled = false;
			}
			
			// Mouse-over is checked whenever isActive is true, even when the texture is hidden.
			UpdateMouseOver(explorerCamera);
		}
		
  		private void UpdateMouseOver(Camera.Camera explorerCamera)
		{
            if (isActive)
			{
				// Make a rectangle that is equivalent to the GUI label rectangle, in pixels
				screenRect.width = inset.width;
				// Subtracting and re-adding the height leaves y = localPosition.y * v.height + v.y
				// + inset.y - 1.
				screenRect.height = inset.height;
				
				Rect v = explorerCamera.pixelViewport;
            screenRect.x = transform.localPosition.x * v.width + 2.0f;
            screenRect.x += v.x + inset.x;
				screenRect.y = transform.localPosition.y * v.height - 6.0f;
				screenRect.y -= screenRect.height;
				screenRect.y += v.y + inset.y;
				screenRect.y += screenRect.height + 5;
				// Input.mousePosition is in pixels with a bottom-left origin, the same space as
				// screenRect.
				if (screenRect.Contains(UnityEngine.Input.mousePosition))
				{
					CallOnMouseOverDelegate (explorerCamera);
				}
				
				
			}
		}
		
		private void CallOnMouseOverDelegate(Camera.Camera explorerCamera)
		{
			if (onMouseOverDelegate != null)
			{
				onMouseOverDelegate(explorerCamera);
			}
		}
		
		/************************************************************
		* Disposable
		************************************************************/		
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				transform = null;
				
				GameObject.Destroy(guiTexture);
				GameObject.Destroy(gameObject);
				
				
				if (disposing)
				{
                    onMouseOverDelegate = null;
				}
			}
			
			base.Dispose(disposing);
		}
		
		/************************************************************
		 * Helper functions
		 ***********************************************************/
		private void ResetInset()
		{
			float w = pixelSize.x * _scale.x;
			float h = pixelSize.y * _scale.y;
			// Centers the label on its position before applying the offset. A 64x32 label at scale
			// 1 with offset (10,0) gives inset (-22,-16,64,32).
			inset = new Rect(-w/2 + offset.x, -h/2 + offset.y, w, h);
		}

	}
}
