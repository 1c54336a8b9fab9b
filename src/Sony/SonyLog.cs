namespace Sony
{
	/// <summary>The publisher code's log: LogIt with the context prefix.</summary>
	public static class SonyLog
	{
		public static void Log(object context, string message)
		{
			LogIt.Log(context, message);
		}

		public static void Warning(object context, string message)
		{
			LogIt.Warn(context, message);
		}

		public static void Error(object context, string message)
		{
			LogIt.Error(context, message);
		}
	}
}
