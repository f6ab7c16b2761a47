using UnityEngine;

namespace Explorer.Document.Interface
{
	// The screen: root parent of windows, as large as the screen.
	public class ScreenElement : Element
	{
		private static ScreenElement instance = null;

		public static ScreenElement Get()
		{
			if (instance == null)
			{
				instance = new ScreenElement();
			}
			return instance;
		}

		private ScreenElement() : base("screen", null, null)
		{
		}

		public override float width
		{
			get { return Screen.width; }
		}

		public override float height
		{
			get { return Screen.height; }
		}
	}
}
