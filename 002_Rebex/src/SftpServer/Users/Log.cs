using System;

namespace Rebex.SftpServer.Users
{
	/// <summary>
	/// Serilog's static log for the user classes, where an error can be logged and handed back to be
	/// thrown: <c>throw Log.Error(new X(...), template, values)</c>.
	/// </summary>
	internal static class Log
	{
		public static T Error<T>(T exception, string messageTemplate, params object[] propertyValues) where T : Exception
		{
			Serilog.Log.Error(exception, messageTemplate, propertyValues);
			return exception;
		}

		public static void Information(string messageTemplate, params object[] propertyValues) => Serilog.Log.Information(messageTemplate, propertyValues);

		public static void Debug(string messageTemplate, params object[] propertyValues) => Serilog.Log.Debug(messageTemplate, propertyValues);
	}
}
