/*
 * Draws one straight GL line segment between the world positions of two system objects on every
 * post-render pass, in the chosen color. Drawing happens only while both objects are set and
 * doRender is true. The endpoints are held as WeakSystemObject references and cleared on dispose.
 */
using System;
using Common;
using Common.Xml;
using EcmaScript;
using UnityEngine;

namespace Explorer.Objects
{
	
	/// <summary>
	/// line drawn between two objects
	/// </summary>	
	public class DottedLineBetweenObjects: AbstractObject
	{				
		/************************************************************
		 * Lambda:  Object we are relative to
		 ***********************************************************/		
		private WeakSystemObject _systemObjectA;
	
		/// <summary>
		/// The getter and setter convert through casts between SystemObject and WeakSystemObject.
		/// </summary>
		public SystemObject systemObjectA {
			get { return (SystemObject)_systemObjectA; }
			set { _systemObjectA = (WeakSystemObject)value; }
		}
		
		private WeakSystemObject _systemObjectB;
	
		public SystemObject systemObjectB {
			get { return (SystemObject)_systemObjectB; }
			set { _systemObjectB = (WeakSystemObject)value; }
		}
		
		/************************************************************
		 * Appearance Properties
		 ***********************************************************/
		public Color color = Color.white;

		/************************************************************
		* Rendering
		************************************************************/
		public override void PostRenderUpdate(Camera.Camera explorerCamera)
		{
			// A null endpoint skips the draw instead of throwing.
			if(systemObjectA != null && systemObjectB != null && doRender)
			{
				// The positions are read fresh each frame, so the line follows both objects as
				// they move.
				GL.Begin(GL.LINES);
				GL.Color(color);				
				GL.Vertex(systemObjectA.transform.position);
				GL.Vertex(systemObjectB.transform.position);	
				GL.End();				
			}
		}	
	
		/************************************************************
		* Disposable
		************************************************************/		
		protected override void Dispose(bool disposing)
		{
			// References are cleared only on an explicit dispose, not on the finalizer path.
			if (!disposed && disposing)
			{
				systemObjectA = null;
				systemObjectB = null;
			}
			
			base.Dispose(disposing);
		}
	}
}
