using EcmaScript;

namespace Explorer
{
	// Tools that wait for the user to pick an object; every label shows while one waits.
	public class ToolsManager
	{
		private static ToolsManager instance = null;

		[ExposedMember]
		public bool isWaitingForSelection = false;

		private ToolsManager()
		{
		}

		public static ToolsManager Get()
		{
			if (instance == null)
			{
				instance = new ToolsManager();
			}
			return instance;
		}

		// An object was selected (SelectionManager.Select): the waiting tool has its selection.
		public void ActOnObjectSelection()
		{
			isWaitingForSelection = false;
		}
	}
}
