/*
 * Draws one immediate-mode GL line per PostRenderUpdate, between pointA and pointB when drawLine
 * is set, or otherwise between the two system objects.
 */
using UnityEngine;

using Explorer;
using Explorer.Camera;

namespace Explorer.Objects
{
	/*
	 * Line between objects draws a line between two system objects.
	 */
	public class LineBetweenObjects : AbstractObject
	{
		private WeakSystemObject _systemObjectA;
		private WeakSystemObject _systemObjectB;
		public SystemObject pointA;
		public SystemObject pointB;

		public bool drawLine = false;

		public SystemObject systemObjectA
		{
			get { return _systemObjectA; }
			set { _systemObjectA = value; }
		}

		public SystemObject systemObjectB
		{
			get { return _systemObjectB; }
			set { _systemObjectB = value; }
		}

		public Color color = Color.white;

		public LineBetweenObjects()
		{
		}

		public override void PostRenderUpdate(Camera.Camera explorerCamera)
		{
			// The point pair wins whenever drawLine is set and both points exist, and it ignores
			// doRender.
			if (drawLine && pointA != null && pointB != null)
			{
				GL.Begin(GL.LINES);
				GL.Color(color);
				GL.Vertex(pointA.transform.position);
				GL.Vertex(pointB.transform.position);
				GL.End();
			}
			else if (systemObjectA != null && systemObjectB != null && doRender)
			{
				GL.Begin(GL.LINES);
				GL.Color(color);
				// Uses world positions, so the line follows the objects' transforms at render
				// time.
				GL.Vertex(systemObjectA.transform.position);
				GL.Vertex(systemObjectB.transform.position);
				GL.End();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Release managed resources.
					systemObjectA = null;
					systemObjectB = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
