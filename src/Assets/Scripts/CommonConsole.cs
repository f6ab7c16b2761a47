namespace Common
{
	// The log of code outside Explorer: forwards to Explorer.Console.
	public static class Console
	{
		public static void Log(string message, bool traceback)
		{
			Explorer.Console.Log(message, traceback);
		}
	}
}
