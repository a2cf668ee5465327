namespace PocketEarth
{
	/// <summary>
	/// Every member has an empty body, so calls are accepted and do nothing.
	/// </summary>
	public class Logger
	{
		// turn off logging for release version
		private Logger() { }

		public static void Log(string format, params object[] args) { }
		public static void Close() { }
	}
}
